/*
 * Defines a seven-property string record for surveillance columns, an adapter that binds
 * surveillance records to list rows, and a holder for each row's views. GetView reuses rows
 * through the tagged SurveillanceViewHolder and paints every row with the fragment's RowColor. It
 * fills the text by passing each public property name and text to the fragment. Repeated redraws
 * of the same row are skipped while a PaintTask sleeps two seconds and then clears the isDrawing
 * and isFontSizeChanged flags that GetView checks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Renderscripts;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIACommonLIB.DataHolder;

namespace WELTEVIA.APP.ViewHolder.SurveillanceHolders
{
    /// <summary>
    /// Plain text holder with no logic; every property starts as null.
    /// </summary>
    public class clsSurveillanceHeaderHolder
    {
        public string ClientID { get; set; }
        public string Name { get; set; }
        public string CurrentBalance { get; set; }
        public string MarginLimit { get; set; }
        public string UtilizedMargin { get; set; }
        public string MTMLimit { get; set; }
        public string MTMPAndL { get; set; }

    }
    class SurveillanceAdapter : BaseAdapter<clsSurveillanceHolder>
    {
        /// <summary>
        /// Keeps the caller's list reference, so Count, the indexer and GetView read later changes.
        /// </summary>
        List<clsSurveillanceHolder> lstSurveillance;
        LayoutInflater l_Inflater;
        Android.Content.Context contex;
        SurveillanceFragment frgSurveillance;
        /// <summary>
        /// With objLastViewHolder, records the last position and holder that got a full bind.
        /// </summary>
        public int iRowPos = -1;
        SurveillanceViewHolder objLastViewHolder;
        /// <summary>
        /// Set true when a delay starts and cleared by PaintTask on its background thread; while
        /// true, repeat calls for the same row return early.
        /// </summary>
        public bool isDrawing = false;
        /// <summary>
        /// Public so the fragment can force the next GetView to bind in full; PaintTask clears it.
        /// </summary>
        public bool isFontSizeChanged = false;
        PaintTask objPaintTask;
        /// <summary>
        /// Reads the fragment's Activity, so the fragment must be attached when the adapter is
        /// built. The PaintTask made here is not started and exists so Dispose has a task to
        /// cancel.
        /// </summary>
        public SurveillanceAdapter( SurveillanceFragment cont, List<clsSurveillanceHolder> results)
        {
            lstSurveillance = results;
            contex = cont.Activity.BaseContext;
            frgSurveillance = cont;
            l_Inflater = LayoutInflater.From(contex);
            objPaintTask = new PaintTask(this);
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            SurveillanceViewHolder r_viewHolder = null;
            // A new row is inflated and its holder stored in Tag so a recycled row reuses it.
            if (convertView == null)
            {
                convertView = l_Inflater.Inflate(Resource.Layout.layout_surveillance_grid_row, parent, false);
                r_viewHolder = new SurveillanceViewHolder(convertView);
                convertView.Tag = r_viewHolder;
            }
            else
            {
                r_viewHolder = (convertView.Tag as SurveillanceViewHolder);
            }
            // With an empty list the row is returned unbound.
            if (lstSurveillance.Count == 0)
            {
                return convertView;
            }
            // When clsConstant.ISDBUG is true, every call binds in full.
            if (clsConstant.ISDBUG == false)
            {
                // A full bind runs when no delay is pending, the position or row view differs
                // from the last call, or the font size changed. Example: GetView(3) twice with the
                // same row within two seconds binds only on the first call, and the second returns
                // the row as last drawn.
                if (isDrawing == false || iRowPos != position || r_viewHolder != objLastViewHolder || isFontSizeChanged == true)
                {
                    iRowPos = position;
                    objLastViewHolder = r_viewHolder;
                    if (isDrawing == false)
                    {
                        isDrawing = true;
                        // The previous task cleared isDrawing as its final step, so each new delay
                        // gets its own task and at most one delay is pending at a time.
                        objPaintTask = new PaintTask(this);
                        objPaintTask.ExecuteOnExecutor();
                    }
                }
                else
                {
                    return convertView;
                }
            }
            // Every row gets the same RowColor from the fragment, kept in objColors.
            r_viewHolder.objColors = frgSurveillance.RowColor;
            convertView.SetBackgroundColor(r_viewHolder.objColors.BackColor);
            clsCommon.SetSurveillanceGridLine(r_viewHolder, frgSurveillance.GridLineDirection, false, frgSurveillance.GridLineColor);
            // Each public property of the record's runtime type is sent by name with its text. A
            // null value becomes an empty string, and a getter that throws skips only that
            // property.
            foreach (var prop in lstSurveillance[position].GetType().GetProperties())
            {
                string value = "";
                try
                {
                    value = Convert.ToString(prop.GetValue(lstSurveillance[position]));
                }
                catch (Exception)
                {
                    continue;
                }
                frgSurveillance.GetTextViewByColIndex(r_viewHolder, prop.Name, value, false);
            }

            return convertView;
        }
        /// <summary>
        /// Cancel errors are swallowed so base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                objPaintTask.Cancel(true);
            }
            catch (Exception)
            {

            }
            base.Dispose(disposing);

        }

        /// <summary>
        /// Returns null for a null list or a position at or past the end; negative positions are
        /// not checked.
        /// </summary>
        public override clsSurveillanceHolder this[int position]
        {
            get
            {
                if (lstSurveillance == null || position >= lstSurveillance.Count)
                {
                    return null;
                }
                return lstSurveillance[position];
            }
        }

        public override int Count
        {
            get { return lstSurveillance.Count; }
        }

        /// <summary>
        /// The id is the row position.
        /// </summary>
        public override long GetItemId(int position)
        {
            return Convert.ToInt64(position);
        }
        /// <summary>
        /// Does nothing on the UI thread and does not refresh the list, so rows skipped during the
        /// wait stay as last drawn.
        /// </summary>
        private class PaintTask : AsyncTaskExecutorService<Java.Lang.Object[], int, Java.Lang.Object>
        {
            SurveillanceAdapter adp;

            public PaintTask(SurveillanceAdapter adp1)
            {
                adp = adp1;
            }

            protected override void OnPreExecute()
            {
                base.OnPreExecute();
            }
            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                Java.Lang.Thread.Sleep(2000);
                adp.isDrawing = false;
                adp.isFontSizeChanged = false;
                return null;
            }
            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);
            }
        }



    }
    /// <summary>
    /// Caches the seven text views, seven line views and hView1 of one row, looked up once per
    /// inflated row.
    /// </summary>
    public class SurveillanceViewHolder : Java.Lang.Object
    {
        public TextView txtBhav0;
        public TextView txtBhav1;
        public TextView txtBhav2;
        public TextView txtBhav3;
        public TextView txtBhav4;
        public TextView txtBhav5;
        public TextView txtBhav6;
        public View vLine0;
        public View vLine1;
        public View vLine2;
        public View vLine3;
        public View vLine4;
        public View vLine5;
        public View vLine6;
        public View hView1;
        public clsBlink objColors;
        public SurveillanceViewHolder(View v) : base()
        {
            this.txtBhav0 = v.FindViewById<TextView>(Resource.Id.txtBhav0);
            this.txtBhav1 = v.FindViewById<TextView>(Resource.Id.txtBhav1);
            this.txtBhav2 = v.FindViewById<TextView>(Resource.Id.txtBhav2);
            this.txtBhav3 = v.FindViewById<TextView>(Resource.Id.txtBhav3);
            this.txtBhav4 = v.FindViewById<TextView>(Resource.Id.txtBhav4);
            this.txtBhav5 = v.FindViewById<TextView>(Resource.Id.txtBhav5);
            this.txtBhav6 = v.FindViewById<TextView>(Resource.Id.txtBhav6);
            this.vLine0 = v.FindViewById<View>(Resource.Id.vLine0);
            this.vLine1 = v.FindViewById<View>(Resource.Id.vLine1);
            this.vLine2 = v.FindViewById<View>(Resource.Id.vLine2);
            this.vLine3 = v.FindViewById<View>(Resource.Id.vLine3);
            this.vLine4 = v.FindViewById<View>(Resource.Id.vLine4);
            this.vLine5 = v.FindViewById<View>(Resource.Id.vLine5);
            this.vLine6 = v.FindViewById<View>(Resource.Id.vLine6);
            this.hView1 = v.FindViewById<View>(Resource.Id.hView1);
        }
    }

}

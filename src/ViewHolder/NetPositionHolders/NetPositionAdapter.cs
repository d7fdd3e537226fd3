using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.Activity;
using System.Reflection;
using WELTEVIA.APP.DataHolder;

namespace WELTEVIA.APP.ViewHolder.NetPositionHolders
{
    /// <summary>
    /// Adapter for Net Position list view
    /// Handler cell coloring based on value
    /// </summary>
    public class NetPositionAdapter : BaseAdapter<clsNetPositionHolder>
    {
        List<clsNetPositionHolder> lstNetPositions;
        LayoutInflater l_Inflater;
        Context contex;
        NetPositionFragment frgNetPosition;
        /// <summary>
        /// isDrawing stays true while a PaintTask's two-second window is open. The task clears it
        /// and isFontSizeChanged from its background thread.
        /// </summary>
        public bool isDrawing = false;
        public bool isFontSizeChanged = false;

        /// <summary>
        /// Holds the position last bound during the current window. It is -1 before any bind.
        /// </summary>
        public int iRowPos = -1;
        NetPositionViewHolder objLastViewHolder;
        PaintTask objPaintTask;

        /// <summary>
        /// Constrictor
        /// </summary>
        /// <param name="cont"></param>
        /// <param name="results"></param>
        public NetPositionAdapter(NetPositionFragment cont, List<clsNetPositionHolder> results)
        {
            lstNetPositions = results;
            contex = cont.Activity.BaseContext;
            frgNetPosition = cont;
            l_Inflater = LayoutInflater.From(contex);
            objPaintTask = new PaintTask(this);
        }

        /// <summary>
        /// Get view for cell based on position and loaded vaue to cell
        /// </summary>
        /// <param name="position"></param>
        /// <param name="convertView"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            NetPositionViewHolder holderNet = null;
            if (convertView == null)
            {
                convertView = l_Inflater.Inflate(Resource.Layout.xml_new_netposition_row, parent, false);
                holderNet = new NetPositionViewHolder(convertView);
                convertView.Tag = holderNet;
            }
            else
            {
                holderNet = (NetPositionViewHolder)convertView.Tag;
            }

            // With an empty list, the row is returned as inflated, with no data bound.
            if (lstNetPositions.Count == 0)
            {
                return convertView;
            }

            // When ISDBUG is set, every call binds the row and no PaintTask is started.
            if (!clsConstant.ISDBUG)
            {
                // Inside an open window, a repeat call for the same position with the row view
                // last bound to it returns the row unchanged unless the font size changed. A call
                // for a different position or another view is still bound.
                if ((!isDrawing || iRowPos != position || holderNet != objLastViewHolder) || isFontSizeChanged)
                {
                    iRowPos = position;
                    objLastViewHolder = holderNet;
                    if (!isDrawing)
                    {
                        isDrawing = true;
                        // The last PaintTask cleared isDrawing as its final step, so a new window
                        // always gets its own task and windows never overlap.
                        objPaintTask = new PaintTask(this);
                        objPaintTask.Execute();
                    }
                }
                else
                {
                    return convertView;
                }
            }

            holderNet.objColors = frgNetPosition.RowColor;
            convertView.SetBackgroundColor(holderNet.objColors.BackColor);

            clsCommon.SetNetPositionGridLine(holderNet, frgNetPosition.GridLineDirection, false, frgNetPosition.GridLineColor);

            // Every public property of the row object is passed by name, with its text, to the
            // fragment. A property whose getter throws is skipped, and the rest still bind.
            foreach (PropertyInfo prop in lstNetPositions[position].GetType().GetProperties())
            {
                string propText = "";
                try
                {
                    propText = Convert.ToString(prop.GetValue(lstNetPositions[position]));
                }
                catch (Exception)
                {
                    continue;
                }
                frgNetPosition.GetTextViewByColIndex(holderNet, prop.Name, propText, false);
            }
            return convertView;
        }

        protected override void Dispose(bool disposing)
        {
            // Cancel may throw a Java exception. It is ignored so base disposal always runs.
            try
            {
                objPaintTask.Cancel();
            }
            catch (Java.Lang.Exception) { }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Get item at position
        /// </summary>
        public override clsNetPositionHolder this[int position]
        {
            get
            {
                // Returns null when no list is set or the position is past the end.
                if (lstNetPositions == null || position >= lstNetPositions.Count)
                {
                    return null;
                }
                return lstNetPositions[position];
            }
        }

        /// <summary>
        /// Get count of list view item
        /// </summary>
        public override int Count
        {
            get
            {
                return lstNetPositions.Count;
            }
        }

        /// <summary>
        /// Get item id
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override long GetItemId(int position)
        {
            // The id is the position, so it does not follow an item when the list reorders.
            return Convert.ToInt64(position);
        }

        private class PaintTask : AsyncTaskExecutorService<Java.Lang.Void, Java.Lang.Void, Java.Lang.Boolean>
        {
            private NetPositionAdapter adp;

            public PaintTask(NetPositionAdapter adp1)
            {
                adp = adp1;
            }

            protected void OnPreExecute(Java.Lang.Void result)
            {
                base.OnPreExecute();
            }

            protected override Java.Lang.Boolean DoInBackground(params Java.Lang.Object[] @params)
            {
                // Holds the window open for 2000 ms before the flags reset.
                Java.Lang.Thread.Sleep(2000);
                adp.isDrawing = false;
                adp.isFontSizeChanged = false;
                return Java.Lang.Boolean.True;
            }

            protected void OnPostExecute(Java.Lang.Boolean @params)
            {
                base.OnPreExecute();
            }
        }
    }
}

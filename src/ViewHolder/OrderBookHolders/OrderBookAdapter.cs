/*
 * Binds order records to list rows, coloring each row by the order's status and side, and skips
 * repeated redraws of the same row for a short window. GetView reuses rows through a tagged
 * OrderBookViewHolder. It fills the text by passing each public property name and text to the
 * fragment, which picks the text view. A PaintTask created on demand sleeps two seconds and then
 * clears the isDrawing and isFontSizeChanged flags that GetView checks. The whole bind is wrapped
 * so that any error is written to the log and the row is still returned. OrderBookSort orders
 * records newest first by UpdateTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIACommonLIB.DataHolder;
using WELTEVIAGlobalObject;

using Java.Nio.Channels;

using Xamarin.Essentials;

namespace WELTEVIA.APP.ViewHolder.OrderBookHolders
{
    public class OrderBookAdapter : BaseAdapter<clsOrderEntryHolder>
    {
        
        /// <summary>
        /// Keeps the caller's list reference, so Count, the indexer and GetView read changes made
        /// by the caller.
        /// </summary>
        List<clsOrderEntryHolder> lstOrders;
        LayoutInflater l_Inflater;
        Android.Content.Context contex;
        OrderBookFragment frgOrderBook;
        /// <summary>
        /// With objLastViewHolder, records the last position and row holder that got a full bind,
        /// so a repeat call can be spotted.
        /// </summary>
        public int iRowPos = -1;
        OrderBookViewHolder objLastViewHolder;
        /// <summary>
        /// Set true by GetView when a delay starts and cleared by PaintTask about two seconds
        /// later; while true, repeat calls for the same row return early.
        /// </summary>
        public bool isDrawing = false;
        /// <summary>
        /// Public so the fragment can force the next GetView to bind in full; PaintTask clears it.
        /// </summary>
        public bool isFontSizeChanged = false;
        PaintTask objPaintTask;
        /// <summary>
        /// No PaintTask is made here. The first throttled GetView creates it.
        /// </summary>
        public OrderBookAdapter(OrderBookFragment cont, List<clsOrderEntryHolder> results)
        {
            lstOrders = results;
            // Reads the fragment's Activity, so the fragment must be attached when the adapter is
            // built or this line throws.
            contex = cont.Activity.BaseContext;
            frgOrderBook = cont;
            l_Inflater = LayoutInflater.From(contex);
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Any exception inside the bind goes to clsErrorWrite.WriteLogFiles, and the view is
            // returned as far as it got; it is null if inflation itself threw.
            try {
                OrderBookViewHolder r_viewHolder;
                if (convertView == null)
                {
                    // A new row is inflated and its holder stored in Tag so that a recycled row
                    // reuses it.
                    convertView = l_Inflater.Inflate(Resource.Layout.layout_orderbook_grid_row, parent, false);
                    r_viewHolder = new OrderBookViewHolder(convertView);
                    convertView.Tag = r_viewHolder;
                }
                else
                {
                    r_viewHolder = (convertView.Tag as OrderBookViewHolder);
                }
                // With an empty list the row is returned unbound, so no index is read.
                if (lstOrders.Count == 0)
                {
                    return convertView;
                }

                // When clsConstant.ISDBUG is true every call binds in full with no throttle.
                if (clsConstant.ISDBUG == false)
                {                    
                    // A full bind runs when no delay is pending, the position or row view
                    // changed, or the font size changed. A repeat call for the same position and
                    // row within the delay returns the row as last drawn.
                    if(isDrawing == false || iRowPos != position || r_viewHolder != objLastViewHolder || isFontSizeChanged == true)
                    {
                        iRowPos = position;
                        objLastViewHolder = r_viewHolder;
                        if(isDrawing == false)
                        {
                            Log.Info("WELTEVIA", "Created orderbook row grid ");
                            isDrawing = true;
                            // The previous delay cleared isDrawing as its final step, so each new
                            // delay gets its own task.
                            objPaintTask = new PaintTask(this);
                            objPaintTask.ExecuteOnExecutor();
                        }
                    }                
                    else
                    {
                        Log.Info("WELTEVIA", "Not Created orderbook row grid ");
                        return convertView;
                    }
                }

                // The background is chosen from status and side, e.g. status "Pending" with side
                // "Buy" gives BuyPending.
                r_viewHolder.objColors = GetRowBackGroundColor(lstOrders[position].Status, lstOrders[position].BuyOrSell);
                convertView.SetBackgroundColor(r_viewHolder.objColors.BackColor);
              
                clsCommon.SetOrderBookGridLine(r_viewHolder, frgOrderBook.GridLineDirection,false,frgOrderBook.GridLineColor);
                // Each public property of the record's runtime type is sent with its name as the
                // column key. A null value becomes an empty string, and a getter that throws skips
                // only that property after a log line.
                foreach (var prop in lstOrders[position].GetType().GetProperties())
                {
                    string value = "";
                    try
                    {
                        value = Convert.ToString(prop.GetValue(lstOrders[position]));
                    }
                    catch (Exception ex)
                    {
                        Log.Info("WELTEVIA", "orderbook continue " + position);
                        continue;
                    }

                    frgOrderBook.GetTextViewByColIndex(r_viewHolder, prop.Name, value);
                
                    value = null;
                }

              
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
            return convertView;
        }
        /// <summary>
        /// If no throttled bind ever ran, objPaintTask is still null and Cancel throws; the catch
        /// swallows that and any other error, so base.Dispose always runs.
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
        /// Matches status text exactly and case-sensitively. Example: ("Pending", "Sell") gives
        /// SellPending, but ("pending", "Buy") matches no case and falls to Executed. A null status
        /// also goes to the default.
        /// </summary>
        private clsBlink GetRowBackGroundColor(string status,string bos)
        {
            switch (status)
            {
                case "Executed":
                    return frgOrderBook.Executed;
                case "Cancelled":
                    return frgOrderBook.Cancelled;
                case "Submitted":
                    return frgOrderBook.Submitted;
                case "Rejected":
                    return frgOrderBook.Rejected;
                case "Pending":
                    // Any side other than exactly "Buy", including null, counts as sell.
                    if (bos == "Buy")
                    {
                        return frgOrderBook.BuyPending;
                    }
                    else
                        return frgOrderBook.SellPending;
                case "Placed":
                    return frgOrderBook.Placed;
                case "Updating":
                    return frgOrderBook.Updating;
                default:
                    return frgOrderBook.Executed;
            }
        }
        
      
        /// <summary>
        /// Returns null for a null list or a position at or past the end; a negative position is
        /// not checked and the list indexer throws.
        /// </summary>
        public override clsOrderEntryHolder this[int position]
        {
            get {
                if (lstOrders == null || position >= lstOrders.Count)
                {
                    return null;
                }
                return lstOrders[position]; }
        }

        public override int Count
        {
            get { return lstOrders.Count; }
        }

        /// <summary>
        /// The id is the row position, so ids change when the list is sorted.
        /// </summary>
        public override long GetItemId(int position)
        {
            return Convert.ToInt64(position);
        }
        /// <summary>
        /// Does nothing on the UI thread and does not refresh the list. A row skipped during the
        /// two-second wait keeps its last drawing until GetView runs for it again.
        /// </summary>
        private class PaintTask : AsyncTaskExecutorService<Java.Lang.Object[], int, Java.Lang.Object>
        {
            OrderBookAdapter adp;

            public PaintTask(OrderBookAdapter adp1)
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
    /// Sorts newest first when passed to a sort call on a list of order records.
    /// </summary>
    public class OrderBookSort : System.Collections.Generic.IComparer<clsOrderEntryHolder>
    {


        public int Compare(clsOrderEntryHolder x, clsOrderEntryHolder y)
        {         
            // Parsing follows the current culture. A null time or one that fails to parse becomes
            // DateTime.MinValue and sorts last, so the order stays consistent.
            DateTime.TryParse(y.UpdateTime, out DateTime yd);
            DateTime.TryParse(x.UpdateTime, out DateTime xd);
            // Reversed order: with x at 09:40 and y at 10:15, yd is later, the result is positive,
            // and x sorts after y.
            return yd.CompareTo(xd);
        }
    }


    /// <summary>
    /// Caches the twelve text views, twelve line views and hView1 of one order row, looked up once
    /// per inflated row; an id missing from the layout leaves its field null.
    /// </summary>
    public class OrderBookViewHolder : Java.Lang.Object
    {
        public TextView txtBhav0;
        public TextView txtBhav1;
        public TextView txtBhav2;
        public TextView txtBhav3;
        public TextView txtBhav4;
        public TextView txtBhav5;
        public TextView txtBhav6;
        public TextView txtBhav7;
        public TextView txtBhav8;
        public TextView txtBhav9;
        public TextView txtBhav10;
        public TextView txtBhav11;
        public View vLine0;
        public View vLine1;
        public View vLine2;
        public View vLine3;
        public View vLine4;
        public View vLine5;
        public View vLine6;
        public View vLine7;
        public View vLine8;
        public View vLine9;
        public View vLine10;
        public View vLine11;
        public View hView1;
        /// <summary>
        /// Replaced on every full bind with the status color chosen by GetRowBackGroundColor.
        /// </summary>
        public clsBlink objColors;
        public OrderBookViewHolder(View v) : base()
        {
            this.txtBhav0 = v.FindViewById<TextView>(Resource.Id.txtBhav0);
            this.txtBhav1 = v.FindViewById<TextView>(Resource.Id.txtBhav1);
            this.txtBhav2 = v.FindViewById<TextView>(Resource.Id.txtBhav2);
            this.txtBhav3 = v.FindViewById<TextView>(Resource.Id.txtBhav3);
            this.txtBhav4 = v.FindViewById<TextView>(Resource.Id.txtBhav4);
            this.txtBhav5 = v.FindViewById<TextView>(Resource.Id.txtBhav5);
            this.txtBhav6 = v.FindViewById<TextView>(Resource.Id.txtBhav6);
            this.txtBhav7 = v.FindViewById<TextView>(Resource.Id.txtBhav7);
            this.txtBhav8 = v.FindViewById<TextView>(Resource.Id.txtBhav8);
            this.txtBhav9 = v.FindViewById<TextView>(Resource.Id.txtBhav9);
            this.txtBhav10 = v.FindViewById<TextView>(Resource.Id.txtBhav10);
            this.txtBhav11 = v.FindViewById<TextView>(Resource.Id.txtBhav11);
            this.vLine0= v.FindViewById<View>(Resource.Id.vLine0);
            this.vLine1 = v.FindViewById<View>(Resource.Id.vLine1);
            this.vLine2 = v.FindViewById<View>(Resource.Id.vLine2);
            this.vLine3 = v.FindViewById<View>(Resource.Id.vLine3);
            this.vLine4 = v.FindViewById<View>(Resource.Id.vLine4);
            this.vLine5 = v.FindViewById<View>(Resource.Id.vLine5);
            this.vLine6 = v.FindViewById<View>(Resource.Id.vLine6);
            this.vLine7 = v.FindViewById<View>(Resource.Id.vLine7);
            this.vLine8 = v.FindViewById<View>(Resource.Id.vLine8);
            this.vLine9 = v.FindViewById<View>(Resource.Id.vLine9);
            this.vLine10 = v.FindViewById<View>(Resource.Id.vLine10);
            this.vLine11 = v.FindViewById<View>(Resource.Id.vLine11);
            this.hView1 = v.FindViewById<View>(Resource.Id.hView1);
        }
    }
}

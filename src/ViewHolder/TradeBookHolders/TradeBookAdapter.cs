/*
 * Feeds a list of clsTradeEntryHolder rows to a list view. A row is bound by reading every public
 * property through reflection and handing each name and its text to the fragment, which places it
 * in the matching column. PaintTask clears isDrawing and isFontSizeChanged two seconds after it
 * starts. While isDrawing is set, a repeated request for the row last bound returns the recycled
 * view unchanged, but other rows and font changes still bind.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIAGlobalObject;

namespace WELTEVIA.APP.ViewHolder.TradeBookHolders
{
    /// <summary>
    /// Binds trade book rows, coloured by side. It uses the same two-second throttle on full binds
    /// as the other grids.
    /// </summary>
    public class TradeBookAdapter : BaseAdapter<clsTradeEntryHolder>
    {
        List<clsTradeEntryHolder> lstTrades;
        LayoutInflater l_Inflater;
        TradeBookFragment frgTradeBook;
        /// <summary>
        /// Holds the position bound most recently; it is compared with the next request so repeats
        /// can be skipped while drawing.
        /// </summary>
        public int iRowPos = -1;
        public bool isDrawing = false;
        /// <summary>
        /// When true, GetView binds even inside the throttle window; PaintTask clears it.
        /// </summary>
        public bool isFontSizeChanged = false;
        PaintTask objPaintTask;

        public TradeBookAdapter(TradeBookFragment cont, List<clsTradeEntryHolder> results)
        {
            lstTrades = results;
            frgTradeBook = cont;
            l_Inflater = LayoutInflater.From(cont.Activity.BaseContext);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            try
            {
                TradeBookViewHolder r_viewHolder;
                if (convertView == null)
                {
                    convertView = l_Inflater.Inflate(Resource.Layout.layout_orderbook_grid_row, parent, false);
                    r_viewHolder = new TradeBookViewHolder(convertView);
                    convertView.Tag = r_viewHolder;
                }
                else
                {
                    r_viewHolder = (TradeBookViewHolder)convertView.Tag;
                }
                // With no rows there is nothing to bind, so the inflated view is returned blank.
                if (lstTrades.Count == 0)
                {
                    return convertView;
                }
                if (clsConstant.ISDBUG == false)
                {
                    // Example: with isDrawing set, positions 4, 5 and 6 all bind because each
                    // differs from the last. Asking for 6 again within two seconds returns early.
                    if (isDrawing == false || iRowPos != position || isFontSizeChanged == true)
                    {
                        iRowPos = position;
                        if (isDrawing == false)
                        {
                            isDrawing = true;
                            // A new task starts only when none is running, so only one delay is
                            // pending at a time.
                            if (objPaintTask == null || objPaintTask.IsCompleted)
                            {
                                objPaintTask = new PaintTask(this);
                                objPaintTask.ExecuteOnExecutor();
                            }
                        }
                    }
                    else
                    {
                        return convertView;
                    }
                }

                // Row colours come from the trade's side, and the grid lines are redrawn before
                // the cells are filled.
                r_viewHolder.objColors = frgTradeBook.GetRowColor(lstTrades[position].BuyOrSell);
                convertView.SetBackgroundColor(r_viewHolder.objColors.BackColor);
                clsCommon.SetTradeBookGridLine(r_viewHolder, frgTradeBook.GridLineDirection, false, frgTradeBook.GridLineColor);
                // Properties whose getter throws are skipped, and a null value becomes an empty
                // string through Convert.ToString.
                foreach (var prop in lstTrades[position].GetType().GetProperties())
                {
                    string value;
                    try
                    {
                        value = Convert.ToString(prop.GetValue(lstTrades[position]));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    frgTradeBook.GetTextViewByColIndex(r_viewHolder, prop.Name, value);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
            return convertView;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Cancels any pending delay. Errors are ignored so that base disposal still runs.
                objPaintTask?.Cancel(true);
            }
            catch (Exception)
            {
            }
            base.Dispose(disposing);
        }

        public override clsTradeEntryHolder this[int position]
        {
            get
            {
                if (lstTrades == null || position >= lstTrades.Count)
                {
                    return null;
                }
                return lstTrades[position];
            }
        }

        public override int Count
        {
            get { return lstTrades.Count; }
        }

        public override long GetItemId(int position)
        {
            // Ids are just positions, so they change when the list is re-sorted.
            return Convert.ToInt64(position);
        }

        /// <summary>
        /// Sleeps two seconds in the background, then lets GetView bind fully again.
        /// </summary>
        private class PaintTask : AsyncTaskExecutorService<Java.Lang.Object[], int, Java.Lang.Object>
        {
            TradeBookAdapter adp;

            public PaintTask(TradeBookAdapter adp1)
            {
                adp = adp1;
            }

            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                Java.Lang.Thread.Sleep(2000);
                adp.isDrawing = false;
                adp.isFontSizeChanged = false;
                return null;
            }
        }
    }

    /// <summary>
    /// Newest UpdateTime first, as the order book.
    /// </summary>
    public class TradeBookSort : IComparer<clsTradeEntryHolder>
    {
        public int Compare(clsTradeEntryHolder x, clsTradeEntryHolder y)
        {
            try
            {
                // Comparing y to x gives descending order. The UpdateTime text is parsed with the
                // current culture, and a parse failure makes the pair compare equal.
                return Convert.ToDateTime(y.UpdateTime).CompareTo(Convert.ToDateTime(x.UpdateTime));
            }
            catch (Exception)
            {
            }
            return 0;
        }
    }
}

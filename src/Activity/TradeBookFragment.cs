/*
 * Lists the trade book in a header plus a ListView whose columns come from tb.xml. OnViewCreated
 * loads the settings, binds the adapter to lstGridRowValues, fills it once and subscribes to the
 * trade and order events. Every event goes through RefreshTrades, which posts a full rebuild to
 * clsStatic.mHandler: copy the trade store, sort it, redraw the header, then notify the adapter.
 * GetTextViewByColIndex puts one value into the slot that cDictColumnIndex gives its column; for
 * the header it also sizes that column to its widest value and stores the width back in the map.
 * OnDestroy unsubscribes and nulls the adapter, so a rebuild that is already queued does nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIA.APP.ViewHolder.TradeBookHolders;
using WELTEVIAGlobalObject;

namespace WELTEVIA.APP.Activity
{
    /// <summary>
    /// The day's trades, newest first, in the columns of tb.xml. Rows follow new trades, the
    /// server's trade edits (through the order change they cause) and deletions.
    /// </summary>
    public class TradeBookFragment : Fragment
    {
        LinearLayout lstViewHeader;
        ListView lstViewRows;
        /// <summary>
        /// Backing list shared with the adapter; it is changed only inside the posted rebuild.
        /// </summary>
        List<clsTradeEntryHolder> lstGridRowValues = new List<clsTradeEntryHolder>();
        TradeBookAdapter objGridRowAdapter;

        public string GridLineDirection = "Both";
        public Color GridLineColor = Color.Black;
        public Color GridBackColor = Color.Wheat;
        /// <summary>
        /// Column name mapped to slot index, width and visibility, read from tb.xml; header drawing
        /// overwrites each width with a computed one.
        /// </summary>
        public ConcurrentDictionary<string, clsGridClumnHolder> cDictColumnIndex = new ConcurrentDictionary<string, clsGridClumnHolder>();
        /// <summary>
        /// A style resource id for text appearance, not a point size.
        /// </summary>
        public int FontSize = Resource.Style.Font10;
        /// <summary>
        /// Row colours read from the Buy and Sell children of the Scheme node; see GetRowColor.
        /// </summary>
        public clsBlink BuyRow { get; set; }
        public clsBlink SellRow { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_order_book, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            try
            {
                // Settings are loaded first, because the first refresh draws the header from
                // cDictColumnIndex and the colours.
                LoadSettings();
                lstViewHeader = view.FindViewById<LinearLayout>(Resource.Id.lstViewHeader);
                lstViewRows = view.FindViewById<ListView>(Resource.Id.lstViewRows);
                objGridRowAdapter = new TradeBookAdapter(this, lstGridRowValues);
                lstViewRows.Adapter = objGridRowAdapter;
                RefreshTrades();
                clsEventObjects.objEvent.OnTradeEntryChanged += ObjEvent_OnTradeEntryChanged;
                // A removal needs the same full rebuild as a change, so both events share one
                // handler, and the order number is ignored.
                clsEventObjects.objEvent.OnTradeEntryRemoved += ObjEvent_OnTradeEntryChanged;
                clsEventObjects.objEvent.OnOrderEntryChanged += ObjEvent_OnOrderEntryChanged;
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        public override void OnDestroy()
        {
            clsEventObjects.objEvent.OnTradeEntryChanged -= ObjEvent_OnTradeEntryChanged;
            clsEventObjects.objEvent.OnTradeEntryRemoved -= ObjEvent_OnTradeEntryChanged;
            clsEventObjects.objEvent.OnOrderEntryChanged -= ObjEvent_OnOrderEntryChanged;
            lstGridRowValues.Clear();
            // A null adapter is the signal the posted rebuild checks, so refreshes queued before
            // destruction return without touching views.
            objGridRowAdapter = null;
            base.OnDestroy();
        }

        private void ObjEvent_OnTradeEntryChanged(ulong orderNo)
        {
            RefreshTrades();
        }

        /// <summary>
        /// Order changes matter only for order numbers that already have a trade-book entry; any
        /// other order is ignored.
        /// </summary>
        private void ObjEvent_OnOrderEntryChanged(ulong orderNo)
        {
            if (clsStatic.cDictTradeBook.ContainsKey(orderNo))
            {
                RefreshTrades();
            }
        }

        private void RefreshTrades()
        {
            clsStatic.mHandler.Post(new Java.Lang.Runnable(() =>
            {
                try
                {
                    if (objGridRowAdapter == null)
                    {
                        return;
                    }
                    // Each event rebuilds the whole list from the store, so the work grows with
                    // the number of trades.
                    lstGridRowValues.Clear();
                    lstGridRowValues.AddRange(clsStatic.cDictTradeBook.Values);
                    lstGridRowValues.Sort(new TradeBookSort());
                    // The header is redrawn before the adapter is notified, so row drawing already
                    // sees the column widths that header sizing writes into cDictColumnIndex.
                    NotifyHeaderChanged();
                    objGridRowAdapter.isFontSizeChanged = true;
                    objGridRowAdapter.isDrawing = false;
                    objGridRowAdapter.iRowPos = -1;
                    objGridRowAdapter.NotifyDataSetChanged();
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            }));
        }

        /// <summary>
        /// Only the exact string "Buy" gets the buy colours; any other value, null included, gets
        /// SellRow.
        /// </summary>
        public clsBlink GetRowColor(string sBuyOrSell)
        {
            return sBuyOrSell == "Buy" ? BuyRow : SellRow;
        }

        public void LoadSettings()
        {
            try
            {
                // The map is cleared first, so if loading fails below it stays empty or partly
                // filled, and any missing column is then skipped by GetTextViewByColIndex.
                cDictColumnIndex.Clear();
                XmlDocument doc = new XmlDocument();
                // Read from the app's files directory; a missing file, element or attribute
                // throws, and the exception is logged while the fields keep their earlier values.
                doc.Load(System.IO.Path.Combine(Activity.FilesDir.AbsolutePath, "tb.xml"));
                XmlNode root = doc.GetElementsByTagName("TradeBook").Item(0);
                // The attribute holds an index, which GetFontIDByIndex clamps: 2 gives Font14, and
                // 9 gives Font22.
                FontSize = clsCommon.GetFontIDByIndex(Convert.ToInt32(root.Attributes["FontSize"].Value));
                XmlNode node = root.SelectSingleNode("Scheme");
                clsCommon.FillGridLineObject(node, ref GridLineDirection, ref GridLineColor, ref GridBackColor);
                BuyRow = clsCommon.GetBlinkObjectFromNode(node, "Buy");
                SellRow = clsCommon.GetBlinkObjectFromNode(node, "Sell");
                clsCommon.LoadXMLColumn(doc, ref cDictColumnIndex);
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        private void NotifyHeaderChanged()
        {
            TradeBookViewHolder objHolder;
            // The header row is inflated once and its holder cached in the layout's Tag; later
            // refreshes reuse it.
            if (lstViewHeader.Tag == null)
            {
                View view = LayoutInflater.From(Activity).Inflate(Resource.Layout.order_book_row, null, false);
                objHolder = new TradeBookViewHolder(view);
                view.SetBackgroundResource(Resource.Drawable.RowStyleBoldOpaque);
                clsCommon.SetTradeBookGridLine(objHolder, GridLineDirection, true, GridLineColor);
                lstViewHeader.AddView(view);
                lstViewHeader.Tag = objHolder;
            }
            else
            {
                objHolder = (TradeBookViewHolder)lstViewHeader.Tag;
            }
            // Each property name of the header holder serves both as the column key and as the
            // header text.
            foreach (PropertyInfo property in typeof(clsTradeEntryHeaderHolder).GetProperties())
            {
                GetTextViewByColIndex(objHolder, property.Name, property.Name, true);
            }
        }

        public void GetTextViewByColIndex(TradeBookViewHolder viewHolder, string colName, string val, bool isHeader = false)
        {
            try
            {
                // Columns absent from tb.xml are skipped, whether or not they have a value.
                if (!cDictColumnIndex.TryGetValue(colName.Trim(), out clsGridClumnHolder prop))
                {
                    return;
                }
                // Twelve text slots but only eleven separators: the separator before column i is
                // vLine(i-1), so column 0 has none. For example, Index 3 shows or hides vLine2
                // along with txtBhav3. An Index of 12 or more throws, and the exception is logged.
                TextView[] arrText = { viewHolder.txtBhav0, viewHolder.txtBhav1, viewHolder.txtBhav2, viewHolder.txtBhav3, viewHolder.txtBhav4, viewHolder.txtBhav5,
                    viewHolder.txtBhav6, viewHolder.txtBhav7, viewHolder.txtBhav8, viewHolder.txtBhav9, viewHolder.txtBhav10, viewHolder.txtBhav11 };
                View[] arrLine = { viewHolder.vLine0, viewHolder.vLine1, viewHolder.vLine2, viewHolder.vLine3, viewHolder.vLine4, viewHolder.vLine5,
                    viewHolder.vLine6, viewHolder.vLine7, viewHolder.vLine8, viewHolder.vLine9, viewHolder.vLine10 };
                TextView txt = arrText[prop.Index];
                ViewStates state = prop.Visible ? ViewStates.Visible : ViewStates.Gone;
                txt.Visibility = state;
                if (prop.Index > 0)
                {
                    arrLine[prop.Index - 1].Visibility = state;
                }
                if (!prop.Visible)
                {
                    return;
                }
                // The configured width applies to data cells; for the header, SetGridColumnWidth
                // replaces it below.
                txt.SetWidth(prop.Width);
                clsCommon.SetTextAlign(txt, val);
                if (isHeader)
                {
                    txt.SetTextAppearance(FontSize);
                    // Reads the same-named property of every trade through reflection and takes
                    // the longest string; DefaultIfEmpty(0) makes an empty book give 0 instead of
                    // making Max throw.
                    int iMaxLen = clsStatic.cDictTradeBook.Values.Select(c => Convert.ToString(typeof(clsTradeEntryHolder).GetProperty(colName).GetValue(c)).Length).DefaultIfEmpty(0).Max();
                    clsCommon.SetGridColumnWidth(colName, FontSize, iMaxLen, txt, cDictColumnIndex);
                }
                else
                {
                    // Data cells take the colours carried by their view holder.
                    clsCommon.SetRowStyle(txt, viewHolder.objColors, FontSize);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
    }
}

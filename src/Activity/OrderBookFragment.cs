/*
 * Shows the order book as a list of orders taken from clsStatic.cDictOrderBook, filtered by one
 * status letter and sorted, under a header row whose columns, column order, widths and font come
 * from ob.xml in the app's files folder. OnViewCreated loads those settings, builds the header and
 * fills the list through FilterOrder. Later order-change events refill the whole list, and
 * trade-removal events drop a single row. Most redraws are wrapped in Runnables and posted to
 * clsStatic.mHandler, so they run after the calling code returns. The column layout lives in
 * cDictColumnIndex, which the menu dialogs edit before redrawing and which the save action writes
 * back to the file; the context menu and the cancel-all option send cancel requests through the
 * shared TCP state.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Activity.Result;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.Core.View;
using AndroidX.ViewPager2.Adapter;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Fragment = AndroidX.Fragment.App.Fragment;
using Exception = System.Exception;
using Path = System.IO.Path;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIA.APP.ViewHolder.OrderBookHolders;
using WELTEVIA.APP.ViewHolder.MoveSymbolHolders;
using Google.Android.Material.Dialog;
using Java.Lang;
using System.Xml;
using System.IO;
using WELTEVIAStruct;
using System.Runtime.InteropServices;
using static WELTEVIA.APP.Classes.clsCommon;
using static WELTEVIAStruct.StructureDataType;
using static WELTEVIA.APP.Classes.clsEvents;
using WELTEVIAGlobalObject;
using static WELTEVIACommonLIB.clsLIBFunction;
using static WELTEVIACommonLIB.clsWeakRefereceCallback;
using Java.Interop;

namespace WELTEVIA.APP.Activity
{
    /// <summary>
    /// Implements IMenuProvider so the hosting activity builds and dispatches this fragment's
    /// options menu through OnCreateMenu, OnPrepareMenu and OnMenuItemSelected.
    /// </summary>
    public class OrderBookFragment : Fragment, IMenuProvider
    {
        /// <summary>
        /// After the first header build, its Tag holds the OrderBookViewHolder of the inflated
        /// header row, so later header refreshes reuse that row instead of adding another.
        /// </summary>
        LinearLayout lstViewHeader;

        ListView lstViewRows;
        /// <summary>
        /// The same list instance is handed to the adapter, so FilterOrder clears and refills it in
        /// place and the adapter sees the new rows after a data-set notification.
        /// </summary>
        List<clsOrderEntryHolder> lstGridRowValues;
        OrderBookAdapter objGridRowAdapter;

        /// <summary>
        /// Default only; LoadSettings replaces it, and the two colors below, from the Scheme node
        /// of ob.xml.
        /// </summary>
        public string GridLineDirection = "Both";
        public Color GridLineColor = Color.Black;
        public Color GridBackColor = Color.Wheat;

        /// <summary>
        /// Keyed by column name, which matches a property name of the order entry holder. Each
        /// entry's Index is the display slot (0 to 11 in the view-holder switch), Visible decides
        /// whether that slot is shown, and Width is applied to visible slots.
        /// </summary>
        public ConcurrentDictionary<string, clsGridClumnHolder> cDictColumnIndex = new ConcurrentDictionary<string, clsGridClumnHolder>();
        /// <summary>
        /// Holds a style resource id, not a point size; the XML stores an index that
        /// GetFontIDByIndex maps to this id, and GetGridFontSizeIndex maps back when saving.
        /// </summary>
        public int FontSize = Resource.Style.Font10;
        /// <summary>
        /// Order number of the row whose context menu was last opened; the modify and cancel
        /// actions act on this value.
        /// </summary>
        ulong iEditOrderNo = 0;

        /// <summary>
        /// 'A' shows every order. Any other letter is turned into a full status text by
        /// GetOrderAndTradeStatusFull and compared with each order's Status; the menu uses P, E, S,
        /// R and C for pending, executed, submitted, rejected and cancelled.
        /// </summary>
        public char FilterStatus = 'A';


        /// <summary>
        /// Each of these eight blink schemes is read in LoadSettings from the Scheme child element
        /// whose name matches the property.
        /// </summary>
        public clsBlink Executed { get; set; }
        public clsBlink Submitted { get; set; }
        public clsBlink Cancelled { get; set; }
        public clsBlink Rejected { get; set; }
        public clsBlink BuyPending { get; set; }
        public clsBlink SellPending { get; set; }
        public clsBlink Placed { get; set; }
        public clsBlink Updating { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_order_book, container, false); ;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            try
            {
                // Tied to this view's lifecycle, so each new view, restored or not, adds it again.
                this.RequireActivity().AddMenuProvider(
                    this, this.ViewLifecycleOwner, Lifecycle.State.Resumed
                );
                // Must run before the header and rows are built, because they read the column
                // dictionary, FontSize and grid-line settings that it fills.
                LoadSettings();

                lstViewHeader = view.FindViewById<LinearLayout>(Resource.Id.lstViewHeader); // get the reference of HeaderViewHolder
                // A null Tag makes the posted header build inflate and attach a new header row for
                // this view.
                lstViewHeader.Tag = null;
                NotifyHeaderChanged();

                lstViewRows = view.FindViewById<ListView>(Resource.Id.lstViewRows);  // get the reference of ListView
                lstGridRowValues = new List<clsOrderEntryHolder>();
                objGridRowAdapter = new OrderBookAdapter(this, lstGridRowValues);
                // isLoading is true because LoadSettings has already set FilterStatus to the saved
                // letter, and without it the equal-filter check would return before filling the
                // list. The refill is posted, so it runs after the adapter is assigned below.
                FilterOrder(FilterStatus, true);

                // Makes a long press on a row call OnCreateContextMenu with that row's position.
                RegisterForContextMenu(lstViewRows);
                lstViewRows.Adapter = objGridRowAdapter;

                NotifyGridRowChanged();
                // Both handlers are removed again in OnDestroy.
                clsEventObjects.objEvent.OnOrderEntryChanged += ObjEvent_OnOrderEntryChanged;
                clsEventObjects.objEvent.OnTradeEntryRemoved += objEvent_OnTradeEntryRemoved;
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        public override void OnDestroy()
        {
            // Clears the shared flag that records this order form as open.
            clsStatic.IsOrderFormOpened = false;
            clsEventObjects.objEvent.OnTradeEntryRemoved -= objEvent_OnTradeEntryRemoved;
            clsEventObjects.objEvent.OnOrderEntryChanged -= ObjEvent_OnOrderEntryChanged;
            // Emptying the list and dropping the adapter leaves any posted refill or redraw with
            // nothing left to show.
            lstGridRowValues.Clear();
            objGridRowAdapter = null;
            Android.Util.Log.Info("WELTEVIA", "***OnDestroy  OrderBook Fragment");
            base.OnDestroy();
        }
        /// <summary>
        /// Searches only the rows currently displayed; an order already hidden by the filter, or
        /// absent, changes nothing. Only the first matching row is removed.
        /// </summary>
        private void objEvent_OnTradeEntryRemoved(ulong orderNo)
        {
            clsOrderEntryHolder objRow = lstGridRowValues.Where(c => c.OrderNo == orderNo).FirstOrDefault();
            if (objRow != null)
            {
                lstGridRowValues.Remove(objRow);
                NotifyGridRowChanged();
            }
        }

        /// <summary>
        /// Any change to an order still present in the dictionary triggers a full refill and sort
        /// of the list under the current filter, not an update of one row; a change for an order no
        /// longer in the dictionary is ignored.
        /// </summary>
        private void ObjEvent_OnOrderEntryChanged(ulong orderNo)
        {
            try
            {
                if (clsStatic.cDictOrderBook.TryGetValue(orderNo, out clsOrderEntryHolder item))
                {
                    FilterOrder(FilterStatus, true);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Reads the first OrderBook element of ob.xml and stores its settings in this fragment and
        /// in clsStatic. Any missing file, element or attribute throws, is logged, and stops
        /// reading at that point; because the column dictionary is cleared first and filled last, a
        /// failure leaves it empty, and the header and rows then show no columns.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                cDictColumnIndex.Clear();

                XmlDocument objXmlDocument = new XmlDocument();
                objXmlDocument.Load(Path.Combine(Activity.FilesDir.AbsolutePath, "ob.xml"));

                XmlNode objNode = objXmlDocument.GetElementsByTagName("OrderBook").Item(0);
                // The attribute holds a size index, for example "1", which GetFontIDByIndex turns
                // into a style resource id.
                FontSize = clsCommon.GetFontIDByIndex(Convert.ToInt32(objNode.Attributes["FontSize"].Value));
                // Colors are stored as one packed 32-bit ARGB integer, which the Color(int)
                // constructor unpacks.
                clsStatic.BuyFormColor = new Color(Convert.ToInt32(objNode.Attributes["BuyFormColor"].Value));
                clsStatic.SellFormColor = new Color(Convert.ToInt32(objNode.Attributes["SellFormColor"].Value));

                clsStatic.IsOrderCofirmationRequired = Convert.ToBoolean(objNode.Attributes["OrderCofirmationRequired"].Value);
                clsStatic.DefaultOrderPrice = Convert.ToString(objNode.Attributes["DefaultOrderPrice"].Value);
                // Convert.ToChar accepts only a one-character string, such as "P".
                FilterStatus = Convert.ToChar(objNode.Attributes["FilterStatus"].Value);

                XmlNode objScheme = objNode.SelectSingleNode("Scheme");
                // The three grid-line fields are passed by ref so the helper can overwrite them
                // with values from the Scheme node.
                clsCommon.FillGridLineObject(objScheme, ref GridLineDirection, ref GridLineColor, ref GridBackColor);
                Executed = clsCommon.GetBlinkObjectFromNode(objScheme, "Executed");
                Submitted = clsCommon.GetBlinkObjectFromNode(objScheme, "Submitted");
                Cancelled = clsCommon.GetBlinkObjectFromNode(objScheme, "Cancelled");
                Rejected = clsCommon.GetBlinkObjectFromNode(objScheme, "Rejected");
                BuyPending = clsCommon.GetBlinkObjectFromNode(objScheme, "BuyPending");
                SellPending = clsCommon.GetBlinkObjectFromNode(objScheme, "SellPending");
                Placed = clsCommon.GetBlinkObjectFromNode(objScheme, "Placed");
                Updating = clsCommon.GetBlinkObjectFromNode(objScheme, "Updating");

                // Columns are read last, so every other setting above is already applied if this
                // step fails.
                clsCommon.LoadXMLColumn(objXmlDocument, ref cDictColumnIndex);
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Reloads ob.xml and rewrites only the font size, the filter letter and the column nodes;
        /// colors, the confirmation flag, the default price and the blink scheme keep whatever the
        /// file already holds. A message box reports the outcome in both the success and the
        /// failure case.
        /// </summary>
        private void SaveOrderBook()
        {
            string sMsg = "";
            try
            {
                XmlDocument objXmlDocument = new XmlDocument();
                objXmlDocument.Load(Path.Combine(Activity.FilesDir.AbsolutePath, "ob.xml"));

                XmlNode objNode = objXmlDocument.GetElementsByTagName("OrderBook").Item(0);
                objNode.Attributes["FontSize"].Value = clsCommon.GetGridFontSizeIndex(FontSize).ToString();
                objNode.Attributes["FilterStatus"].Value = FilterStatus.ToString();
                clsCommon.SaveXmlColumn(ref objXmlDocument, cDictColumnIndex);

                objXmlDocument.Save(Path.Combine(Activity.FilesDir.AbsolutePath, "ob.xml"));
                sMsg = "Information successfully saved.";
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
                sMsg = "An error occured to saving data.";
            }
            clsCommon.ShowOKMessageBox(Context, "Save", sMsg);
        }
        /// <summary>
        /// Posted to the shared handler. On the first run for a view it inflates order_book_row as
        /// the header, gives it the bold row background and grid lines, attaches it and caches its
        /// holder in the Tag. Every run then passes each property name of clsOrderEntryHeaderHolder
        /// as both the column name and the cell text with isHeader true, so the header labels are
        /// the property names and column widths are recomputed.
        /// </summary>
        private void NotifyHeaderChanged()
        {

            Runnable myRunnable = new Runnable(() =>
            {
                try
                {
                    OrderBookViewHolder objGridViewHolder;
                    if (lstViewHeader.Tag == null)
                    {
                        View vHeader = LayoutInflater.From(Activity).Inflate(Resource.Layout.order_book_row, null, false);
                        objGridViewHolder = new OrderBookViewHolder(vHeader);
                        vHeader.SetBackgroundResource(Resource.Drawable.RowStyleBoldOpaque);
                        clsCommon.SetOrderBookGridLine(objGridViewHolder, GridLineDirection, true, GridLineColor);

                        lstViewHeader.AddView(vHeader);
                        lstViewHeader.Tag = objGridViewHolder;
                    }
                    else
                    {
                        objGridViewHolder = (OrderBookViewHolder)lstViewHeader.Tag;
                    }

                    // Properties that have no entry in the column dictionary are skipped inside
                    // GetTextViewByColIndex.
                    foreach (PropertyInfo property in new clsOrderEntryHeaderHolder().GetType().GetProperties())
                    {
                        GetTextViewByColIndex(objGridViewHolder, property.Name, property.Name, true);
                    }
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            });

            clsStatic.mHandler.Post(myRunnable);
        }
        /// <summary>
        /// Sets the adapter's flag so it restyles rows on the next draw, then posts the data-set
        /// notification. An exception from the flag assignment, for example with no adapter, is
        /// discarded.
        /// </summary>
        private void NotifyGridRowChanged()
        {
            try
            {
                objGridRowAdapter.isFontSizeChanged = true;
            }
            catch (Exception ex)
            {
            }

            Runnable myRunnable = new Runnable(() =>
            {
                // Null once the fragment is destroyed before the posted redraw runs.
                objGridRowAdapter?.NotifyDataSetChanged();
            });

            clsStatic.mHandler.Post(myRunnable);
        }

        /// <summary>
        /// Looks the remembered order up again in the live dictionary, so an order that was
        /// removed, or that is no longer Pending since the menu opened, gets no dialog. The buy
        /// flag is true only when BuyOrSell is exactly "Buy".
        /// </summary>
        private void ShowModifyLimitBox()
        {
            if (clsStatic.cDictOrderBook.TryGetValue(iEditOrderNo, out clsOrderEntryHolder objOrder))
            {
                if (objOrder.Status == "Pending")
                {
                    OrderEntryDialog objDialog = new OrderEntryDialog(Context, objOrder.Symbol, objOrder.BuyOrSell == "Buy", true, objOrder);
                }
            }
        }
        /// <summary>
        /// Asks for confirmation and, on Yes, sends one cancellation request for iEditOrderNo, but
        /// only while the socket exists and is connected; otherwise it shows an error box. The
        /// prompt text holds the order number at build time, while the request reads the field when
        /// Yes is pressed.
        /// </summary>
        private void CancelLimit()
        {
            try
            {
                AlertDialog objDialog = clsCommon.GetAppCompactMessageBox(Context, "Order Cancellation", "Do you want to cancel order no. '" + iEditOrderNo.ToString() + "'?");
                objDialog.SetCanceledOnTouchOutside(true);
                objDialog.SetCancelable(true);
                objDialog.SetButton((int)DialogButtonType.Positive, "Yes", (s, e) =>
                {
                    try
                    {
                        StructureDataType.OrderCacelationReq objReq = new StructureDataType.OrderCacelationReq();
                        objReq.structMessageHeader.shMessageCode = (ushort)enumMessageCode.OrderCacelationUpdate;
                        // The header carries the struct's unmanaged byte length from
                        // Marshal.SizeOf, so the size always follows the struct layout.
                        objReq.structMessageHeader.shMessageSize = (ushort)Marshal.SizeOf(objReq);
                        objReq.ulOrderNo = iEditOrderNo;
                        if (clsLIBGlobalVar.objTcpState.wSocket != null && clsLIBGlobalVar.objTcpState.wSocket.Connected)
                        {
                            clsLIBGlobalVar.objTcpSocket.Send(objReq, clsLIBGlobalVar.objTcpState);
                        }
                        else
                        {
                            clsCommon.ShowOKMessageBox(Context, "Error Message", "Unable to save data. Server is disconnected.");
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        clsErrorWrite.WriteLogFiles(ex);
                    }
                });
                objDialog.SetButton((int)DialogButtonType.Negative, "No", (s, e) =>
                {
                    objDialog.Cancel();
                });
                objDialog.Show();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// On Yes, collects the numbers of every Pending order in the whole dictionary, not only
        /// the rows shown under the current filter, and sends them in one list message. With no
        /// pending orders nothing is sent.
        /// </summary>
        private void CancelLimitAll()
        {
            try
            {
                AlertDialog objDialog = clsCommon.GetAppCompactMessageBox(Context, "Order Cancellation", "Do you want to cancel all pending order(s)?");
                objDialog.SetCanceledOnTouchOutside(true);
                objDialog.SetCancelable(true);
                objDialog.SetButton((int)DialogButtonType.Positive, "Yes", (s, e) =>
                {
                    try
                    {
                        ulong[] orderArray = clsStatic.cDictOrderBook.Values.Where(o => o.Status == "Pending").Select(f => f.OrderNo).ToArray();
                        if (orderArray.Count() > 0)
                        {
                            clsStructOperation.SendDynamicListJson((ushort)enumMessageCode.CancelAllOrders, orderArray, clsLIBGlobalVar.objTcpState);
                        }
                    }
                    catch (Exception ex)
                    {
                        clsErrorWrite.WriteLogFiles(ex);
                    }
                });
                objDialog.SetButton((int)DialogButtonType.Negative, "No", (s, e) =>
                {
                    objDialog.Cancel();
                });
                objDialog.Show();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Only a Pending order gets a title and the two items; for any other order the menu stays
        /// empty. Both items share the ListView id and order 0, so OnContextItemSelected tells them
        /// apart by their text.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View vValue, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, vValue, menuInfo);
            ListView lstView = (ListView)vValue;
            AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
            // The cast relies on every adapter item being an order entry holder.
            clsOrderEntryHolder objOrder = (clsOrderEntryHolder)lstView.GetItemAtPosition(info.Position);
            if (objOrder.Status == "Pending")
            {
                menu.SetHeaderTitle("Order No. :: " + objOrder.OrderNo.ToString());
                // Remembered here because the selection callback receives only the menu item, not
                // the row.
                iEditOrderNo = objOrder.OrderNo;
                menu.Add(0, vValue.Id, 0, Resource.String.OrderModifyLimit);
                menu.Add(0, vValue.Id, 0, Resource.String.OrderCancelLimit);
            }
        }
        /// <summary>
        /// Compares the item's condensed title, which falls back to the normal title when none is
        /// set, with the two resource strings; any other item only reaches the base call.
        /// </summary>
        public override bool OnContextItemSelected(IMenuItem item)
        {
            if (item.TitleCondensedFormatted.ToString() == Resources.GetString(Resource.String.OrderModifyLimit))
            {
                ShowModifyLimitBox();
            }
            if (item.TitleCondensedFormatted.ToString() == Resources.GetString(Resource.String.OrderCancelLimit))
            {
                CancelLimit();
            }
            return base.OnContextItemSelected(item);
        }
        /// <summary>
        /// Checks the submenu item that matches the current filter letter; a letter outside the six
        /// known ones leaves no item checked.
        /// </summary>
        public void OnPrepareMenu(IMenu menu)
        {
            if (FilterStatus == 'A')
                menu.FindItem(Resource.Id.mSubMenuAll).SetChecked(true);
            else if (FilterStatus == 'P')
                menu.FindItem(Resource.Id.mSubMenuPending).SetChecked(true);
            else if (FilterStatus == 'E')
                menu.FindItem(Resource.Id.mSubMenuExecuted).SetChecked(true);
            else if (FilterStatus == 'S')
                menu.FindItem(Resource.Id.mSubMenuSubmited).SetChecked(true);
            else if (FilterStatus == 'R')
                menu.FindItem(Resource.Id.mSubMenuRejected).SetChecked(true);
            else if (FilterStatus == 'C')
                menu.FindItem(Resource.Id.mSubMenuCancelled).SetChecked(true);
        }

        public void OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            menuInflater.Inflate(Resource.Menu.fragment_order_book_option_menu, menu);
        }
        /// <summary>
        /// Every item is reported as handled by returning true, including ids this switch does not
        /// list.
        /// </summary>
        public bool OnMenuItemSelected(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    case Resource.Id.mFontSize:
                        ShowFontSizeDialog();
                        break;
                    case Resource.Id.mCancelAll:
                        CancelLimitAll();
                        break;
                    case Resource.Id.mMoveColumn:
                        ShowMoveColumnDialog();
                        break;
                    case Resource.Id.mAdd_Remove_Symbol:
                        ShowAddRemoveColumnDialog();
                        break;
                    case Resource.Id.mSaveOrderBook:
                        SaveOrderBook();
                        break;
                    case Resource.Id.mSubMenuAll:
                        // Without isLoading, choosing the filter already in force returns early
                        // and does not refill the list.
                        FilterOrder('A');
                        break;
                    case Resource.Id.mSubMenuPending:
                        FilterOrder('P');
                        break;
                    case Resource.Id.mSubMenuExecuted:
                        FilterOrder('E');
                        break;
                    case Resource.Id.mSubMenuSubmited:
                        FilterOrder('S');
                        break;
                    case Resource.Id.mSubMenuRejected:
                        FilterOrder('R');
                        break;
                    case Resource.Id.mSubMenuCancelled:
                        FilterOrder('C');
                        break;
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
            return true;
        }
        /// <summary>
        /// Shared between the column dialog and its callbacks; both arrays follow the dictionary
        /// ordered by Index, so a dialog row number indexes the same column in each.
        /// </summary>
        string[] columnList;
        bool[] checkedColumn;
        /// <summary>
        /// Lists every column, hidden ones included, with its current visibility as the initial
        /// check state.
        /// </summary>
        private void ShowAddRemoveColumnDialog()
        {
            try
            {
                columnList = new string[cDictColumnIndex.Count];
                checkedColumn = new bool[columnList.Length];

                int iCnt = 0;

                foreach (clsGridClumnHolder objItem in cDictColumnIndex.Values.OrderBy(c => c.Index))
                {
                    checkedColumn[iCnt] = objItem.Visible;
                    columnList[iCnt] = objItem.Name;
                    iCnt++;
                }

                MaterialAlertDialogBuilder builder = new MaterialAlertDialogBuilder(clsStatic.contextMDIActivity, Resource.Style.ThemeOverlay_App_MaterialAlertDialog);
                builder.SetTitle("Select Column");
                builder.SetMultiChoiceItems(columnList, checkedColumn, OnColumnCheckedClick);
                builder.SetPositiveButton("OK", OnColumnSelectedClick);
                builder.Show();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Only records the tick; nothing changes in the dictionary until OK is pressed.
        /// </summary>
        private void OnColumnCheckedClick(object sender, DialogMultiChoiceClickEventArgs e)
        {
            checkedColumn[e.Which] = e.IsChecked;
        }
        /// <summary>
        /// Copies each tick back to the column of the same name. AddOrUpdate's update delegate sets
        /// Visible on the value already stored, so the dictionary keeps the same holder objects.
        /// </summary>
        private void OnColumnSelectedClick(object sender, DialogClickEventArgs e)
        {
            IDialogInterface dialog = (IDialogInterface)sender;
            ListView lstView = ((AlertDialog)dialog).ListView;
            try
            {
                for (int i = 0; i < lstView.Count; i++)
                {
                    if (cDictColumnIndex.TryGetValue(columnList[i], out clsGridClumnHolder objCol))
                    {
                        objCol.Visible = checkedColumn[i];
                        cDictColumnIndex.AddOrUpdate(objCol.Name, objCol, (key, val) => { val.Visible = objCol.Visible; return val; });
                    }
                }

                // Stops the grid from losing every column: if all boxes were cleared, the OrderNo
                // column is made visible again, provided it exists.
                if (cDictColumnIndex.Values.Where(c => c.Visible == true).Count() == 0)
                {
                    if (cDictColumnIndex.TryGetValue("OrderNo", out clsGridClumnHolder objCol1))
                    {
                        objCol1.Visible = true;
                        cDictColumnIndex.AddOrUpdate(objCol1.Name, objCol1, (key, val) => { val.Visible = objCol1.Visible; return val; });
                    }
                }
                NotifyHeaderChanged();
                NotifyGridRowChanged();
                dialog.Dismiss();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Lists only visible columns in Index order and keeps arrColPos in the same order as the
        /// adapter. Up and Down swap adjacent names, and OK turns positions into indices. For
        /// example, with visible OrderNo(0), Symbol(2), Qty(5) and hidden Price(1), moving Qty up
        /// gives [OrderNo, Qty, Symbol], and OK sets the indices to 0, 1, 2 and Price to 3.
        /// </summary>
        private void ShowMoveColumnDialog()
        {
            try
            {
                List<MoveSymbolItem> adapterList = new List<MoveSymbolItem>();
                MoveSymbolAdapter objMoveSymbolAdapter = new MoveSymbolAdapter(Context, adapterList);

                var orderedColumnList = cDictColumnIndex.Values.Where(c => c.Visible == true).OrderBy(c => c.Index);
                var arrColPos = new string[orderedColumnList.Count()];
                int iCnt = 0;
                foreach (var objItem in orderedColumnList)
                {
                    if (objItem.Visible)
                    {
                        MoveSymbolItem objMoveItem = new MoveSymbolItem();
                        objMoveItem.Symbol = objItem.Name;
                        objMoveItem.IsChecked = false;
                        adapterList.Add(objMoveItem);
                        arrColPos[iCnt] = objMoveItem.Symbol;
                        iCnt++;
                    }
                }

                View vLayout = LayoutInflater.From(clsStatic.contextMDIActivity).Inflate(Resource.Layout.move_symbol, null, false);
                AlertDialog dgMoveSymbol = new MaterialAlertDialogBuilder(clsStatic.contextMDIActivity, Resource.Style.ThemeOverlay_App_MaterialAlertDialog).Create();
                dgMoveSymbol.SetTitle("Move Column");
                dgMoveSymbol.SetView(vLayout);
                dgMoveSymbol.SetContentView(Resource.Layout.move_symbol);
                ListView lstViewSymbol = vLayout.FindViewById<ListView>(Resource.Id.lstViewSymbol);
                lstViewSymbol.Adapter = objMoveSymbolAdapter;
                lstViewSymbol.ChoiceMode = ChoiceMode.Single;
                dgMoveSymbol.Show();

                vLayout.FindViewById<Button>(Resource.Id.btnMoveUp).Click += (s, e) =>
                {
                    try
                    {
                        // An empty string means no row is selected, so the button does nothing.
                        string sSymbol = objMoveSymbolAdapter.GetCheckedSymbol();
                        if (sSymbol != "")
                        {
                            int idx = Array.IndexOf(arrColPos, sSymbol);
                            // idx > 0 both leaves the first column in place and rejects a name not
                            // found (-1).
                            if (idx > 0)
                            {
                                string sSymBeforePos = arrColPos[idx - 1];

                                arrColPos[idx] = sSymBeforePos;
                                arrColPos[idx - 1] = sSymbol;

                                objMoveSymbolAdapter.MoveUp(sSymbol, sSymBeforePos, idx);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        clsErrorWrite.WriteLogFiles(ex);
                    }
                };
                vLayout.FindViewById<Button>(Resource.Id.btnMoveDown).Click += (s, e) =>
                {
                    try
                    {
                        string sSymbol = objMoveSymbolAdapter.GetCheckedSymbol();
                        if (sSymbol != "")
                        {
                            int idx = Array.IndexOf(arrColPos, sSymbol);
                            // The last column cannot move further down.
                            if (idx < (arrColPos.Length - 1))
                            {
                                string sSymAfterPos = arrColPos[idx + 1];

                                arrColPos[idx] = sSymAfterPos;
                                arrColPos[idx + 1] = sSymbol;

                                objMoveSymbolAdapter.MoveDown(sSymbol, sSymAfterPos, idx);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        clsErrorWrite.WriteLogFiles(ex);
                    }

                };

                vLayout.FindViewById<Button>(Resource.Id.btnMoveSymbolOK).Click += (s, e) =>
                {
                    try
                    {
                        // With zero or one visible column there is nothing to reorder, so the
                        // indices are left untouched; the dialog is closed either way.
                        if (arrColPos.Length > 1)
                        {
                            // Hidden columns are numbered after the visible ones, in the
                            // dictionary's enumeration order rather than by their old Index.
                            int iCntPvtPos = arrColPos.Length;
                            foreach (clsGridClumnHolder objItem in cDictColumnIndex.Values)
                            {
                                int idx = Array.IndexOf(arrColPos, objItem.Name);
                                if (idx >= 0)
                                {
                                    if (cDictColumnIndex.TryGetValue(arrColPos[idx], out clsGridClumnHolder objCol))
                                    {
                                        objCol.Index = idx;
                                        cDictColumnIndex.AddOrUpdate(objCol.Name, objCol, (key, val) => { val.Index = objCol.Index; return val; });
                                    }
                                }
                                else
                                {
                                    objItem.Index = iCntPvtPos;
                                    iCntPvtPos++;
                                }
                            }
                            NotifyHeaderChanged();
                            NotifyGridRowChanged();
                        }
                        dgMoveSymbol.Dismiss();
                    }
                    catch (Exception ex)
                    {
                        clsErrorWrite.WriteLogFiles(ex);
                    }
                };
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Stores the letter at once and posts the refill, which reads FilterStatus when it runs,
        /// so two quick calls both refill with the latest letter. The refill clears the shared
        /// list, adds matching orders from the dictionary, sorts them with OrderBookSort and
        /// redraws the header and rows.
        /// </summary>
        private void FilterOrder(char ch, bool isLoading = false)
        {
            if (FilterStatus == ch && !isLoading)
            {
                return;
            }
            FilterStatus = ch;
            Runnable myRunnable = new Runnable(() =>
            {
                try
                {
                    lstGridRowValues.Clear();
                    foreach (clsOrderEntryHolder objRow in clsStatic.cDictOrderBook.Values)
                    {
                        if (FilterStatus == 'A')
                        {
                            lstGridRowValues.Add(objRow); ;
                        }
                        else
                        {
                            if (objRow.Status == GetOrderAndTradeStatusFull(FilterStatus))
                            {
                                lstGridRowValues.Add(objRow); ;
                            }
                        }
                    }
                    lstGridRowValues.Sort(new OrderBookSort()); ;
                    NotifyHeaderChanged();
                    NotifyGridRowChanged();
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            });

            clsStatic.mHandler.Post(myRunnable);
        }
        /// <summary>
        /// Six named sizes, with the current size preselected by its index.
        /// </summary>
        private void ShowFontSizeDialog()
        {
            try
            {
                string[] arrItem = { "Tiny", "Small", "Mediam", "Large", "X-Large", "Huge" };

                MaterialAlertDialogBuilder builder = new MaterialAlertDialogBuilder(clsStatic.contextMDIActivity, Resource.Style.ThemeOverlay_App_MaterialAlertDialog);
                builder.SetTitle("Font Size");
                builder.SetSingleChoiceItems(arrItem, clsCommon.GetGridFontSizeIndex(FontSize), OnFontSelected);
                builder.Show();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Choosing the size already in use returns early and leaves the dialog open. Otherwise it
        /// stores the new style id, resets the adapter's drawing state and row position to -1,
        /// redraws, and closes the dialog, whose sender is the AppCompat AlertDialog the Material
        /// builder created.
        /// </summary>
        private void OnFontSelected(object sender, DialogClickEventArgs e)
        {
            try
            {
                if (clsCommon.GetGridFontSizeIndex(FontSize) == e.Which)
                {
                    return;
                }
                FontSize = clsCommon.GetFontIDByIndex(e.Which);
                objGridRowAdapter.isDrawing = false;
                objGridRowAdapter.iRowPos = -1;
                NotifyHeaderChanged();
                NotifyGridRowChanged(); ;
                ((AndroidX.AppCompat.App.AlertDialog)sender).Cancel();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Finds the column by its trimmed name and returns if it has none. The overload below sets
        /// the slot's visibility and width, and for a visible column this method sets alignment and
        /// text from val. A header cell also gets the font style and a width based on the longest
        /// value text in all orders; a row cell gets the row style and the holder's colors.
        /// </summary>
        public void GetTextViewByColIndex(OrderBookViewHolder viewHolder, string colName, string val, bool isHeader = false)
        {
            clsGridClumnHolder prop = null;
            try
            {
                if (!cDictColumnIndex.TryGetValue(colName.Trim(), out prop))
                {
                    return;
                }
                TextView tView = GetTextViewByColIndex(viewHolder, prop, colName);

                if (prop.Visible)
                {
                    clsCommon.SetTextAlign(tView, val);
                    if (isHeader)
                    {
                        tView.SetTextAppearance(FontSize);
                        var iLength = 0;
                        try
                        {
                            // Reads the column's property by reflection from every order. With no
                            // orders, Max throws, or a missing property gives a null reference;
                            // either error is discarded and the width is computed from a length of
                            // 0.
                            iLength = clsStatic.cDictOrderBook.Values.Max(c => Convert.ToString(c.GetType().GetProperty(colName).GetValue(c, null)).Length);
                        }
                        catch (Exception ex)
                        {
                        }
                        clsCommon.SetGridColumnWidth(colName, FontSize, iLength, tView, cDictColumnIndex);
                    }
                    else
                    {
                        clsCommon.SetRowStyle(tView, viewHolder.objColors, FontSize);
                    }
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Maps the column's Index to text view txtBhavN and to divider vLine(N-1), the line to its
        /// left; slot 0 has no divider. A visible column shows both and gets its stored width, and
        /// a hidden one sets both to Gone so it leaves no gap.
        /// </summary>
        public TextView GetTextViewByColIndex(OrderBookViewHolder viewHolder, clsGridClumnHolder prop, string colName)
        {
            if (prop == null)
                return null;

            int idx = prop.Index;
            TextView tView = null;
            View vLine = null;
            switch (idx)
            {
                case 0:
                    tView = viewHolder.txtBhav0;
                    break;
                case 1:
                    tView = viewHolder.txtBhav1;
                    vLine = viewHolder.vLine0;
                    break;
                case 2:
                    tView = viewHolder.txtBhav2;
                    vLine = viewHolder.vLine1;
                    break;
                case 3:
                    tView = viewHolder.txtBhav3;
                    vLine = viewHolder.vLine2;
                    break;
                case 4:
                    tView = viewHolder.txtBhav4;
                    vLine = viewHolder.vLine3;
                    break;
                case 5:
                    tView = viewHolder.txtBhav5;
                    vLine = viewHolder.vLine4;
                    break;
                case 6:
                    tView = viewHolder.txtBhav6;
                    vLine = viewHolder.vLine5;
                    break;
                case 7:
                    tView = viewHolder.txtBhav7;
                    vLine = viewHolder.vLine6;
                    break;
                case 8:
                    tView = viewHolder.txtBhav8;
                    vLine = viewHolder.vLine7;
                    break;
                case 9:
                    tView = viewHolder.txtBhav9;
                    vLine = viewHolder.vLine8;
                    break;
                case 10:
                    tView = viewHolder.txtBhav10;
                    vLine = viewHolder.vLine9;
                    break;
                case 11:
                    tView = viewHolder.txtBhav11;
                    vLine = viewHolder.vLine10;
                    break;
            }

            if (prop.Visible)
            {
                if (vLine != null)
                    vLine.Visibility = ViewStates.Visible;
                tView.Visibility = ViewStates.Visible;
                tView.SetWidth(prop.Width);
            }
            else
            {
                if (vLine != null)
                    vLine.Visibility = ViewStates.Gone;
                tView.Visibility = ViewStates.Gone;
            }

            return tView;
        }
    }
}

/*
 * Builds and runs a buy or sell order form on the dialog_order_entry layout. The constructor reads
 * the symbol's limits, takes the current bid and ask, and fills the fields: from the passed order
 * when modifying, otherwise one lot at the side's rate. It then wires the controls, subscribes to
 * rate broadcasts and calls Show. Broadcasts for this symbol update dBid and dAsk on
 * clsStatic.mHandler, and for a new market order they also rewrite the price. The place button
 * validates quantity and price, optionally asks for confirmation, and then SendOrder writes an
 * OrderEntry or EditOrderEntry structure to the shared TCP socket. The Cancel button, the Dismiss
 * override and a completed send all go through ReleaseObject, which unsubscribes and closes the
 * dialog once.
 */
using System;
using System.Runtime.InteropServices;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIACommonLIB.DataHolder;
using WELTEVIAGlobalObject;
using WELTEVIAStruct;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace WELTEVIA.APP.Activity
{
    /// <summary>
    /// Order form for a new order (from the market watch bid/ask) or for modifying a pending order
    /// (from the order book). The constructor shows it; every close lowers IsOrderFormOpened.
    /// </summary>
    public class OrderEntryDialog : AppCompatDialog
    {
        Context ctx;
        string sSymbol;
        /// <summary>
        /// isOpen turns true only at the end of a constructor that did not throw, and ReleaseObject
        /// lowers it; rate updates posted after closing test it and do nothing.
        /// </summary>
        bool isBuy, isModify, isOpen;
        /// <summary>
        /// 'L' means limit and 'M' means market; SetOrderType keeps this value and both radio
        /// buttons in step.
        /// </summary>
        char cOrderType = 'L';
        /// <summary>
        /// These hold the latest rates for sSymbol, first from clsLiveRateOperation and then from
        /// each broadcast; a buy uses the ask and a sell uses the bid.
        /// </summary>
        double dBid, dAsk;
        /// <summary>
        /// This is the pending order being modified; it is read only when isModify is true.
        /// </summary>
        clsOrderEntryHolder objOrder;
        /// <summary>
        /// MaxLotSize bounds the quantity and IncDec is the price step used for snapping and
        /// validation.
        /// </summary>
        clsSpotSymbolHolder objSymbol;
        TextView lblOrderRate, lblOrderValue;
        RadioButton rbOrderLimit, rbOrderMarket;
        EditText txtOrderQty, txtOrderPrice, txtOrderRemark;

        public OrderEntryDialog(Context ctx, string symbol, bool isBuy, bool isModify, clsOrderEntryHolder order) : base(ctx, Resource.Style.ThemeOverlay_App_MaterialAlertDialog_Rounded)
        {
            // An exception anywhere in setup lands in the catch, which lowers IsOrderFormOpened
            // and logs it, so Show is never reached.
            try
            {
                this.ctx = ctx;
                sSymbol = symbol;
                this.isBuy = isBuy;
                this.isModify = isModify;
                objOrder = order;
                objSymbol = clsStatic.cDictSpotSymbol[symbol];

                SetContentView(Resource.Layout.dialog_order_entry);
                SetCancelable(true);
                SetTitle(isModify ? "Modify Order" : "Order Entry");
                FindViewById<View>(Resource.Id.layOrderEntry).SetBackgroundColor(isBuy ? clsStatic.BuyFormColor : clsStatic.SellFormColor);
                lblOrderRate = FindViewById<TextView>(Resource.Id.lblOrderRate);
                lblOrderValue = FindViewById<TextView>(Resource.Id.lblOrderValue);
                rbOrderLimit = FindViewById<RadioButton>(Resource.Id.rbOrderLimit);
                rbOrderMarket = FindViewById<RadioButton>(Resource.Id.rbOrderMarket);
                txtOrderQty = FindViewById<EditText>(Resource.Id.txtOrderQty);
                txtOrderPrice = FindViewById<EditText>(Resource.Id.txtOrderPrice);
                txtOrderRemark = FindViewById<EditText>(Resource.Id.txtOrderRemark);
                Button btnOrderPlace = FindViewById<Button>(Resource.Id.btnOrderPlace);

                string sSide = isBuy ? "Buy" : "Sell";
                FindViewById<TextView>(Resource.Id.lblOrderTitle).Text = isModify ? "Modify Order No. " + order.OrderNo + " (" + sSide + " " + symbol + ")" : sSide + " " + symbol;
                FindViewById<TextView>(Resource.Id.lblOrderLotInfo).Text = "Max Lot : " + objSymbol.MaxLotSize + "    Price Step : " + objSymbol.IncDec;
                btnOrderPlace.Text = isModify ? "Modify" : sSide;

                // The rates are seeded before the fields are filled because both the default limit
                // price and a market price come from GetRatePrice.
                clsLiveRateOperation.GetLivePriceBySymbol(symbol, out dBid, out dAsk);
                if (isModify)
                {
                    txtOrderQty.Text = order.Qty.ToString();
                    txtOrderPrice.Text = order.Price.ToString();
                    txtOrderRemark.Text = order.Remark;
                    // For a market order, SetOrderType replaces the loaded price with the current
                    // rate and disables the price box. With both radios disabled, a modify can
                    // change only quantity, remark and (for limit) price.
                    SetOrderType(order.OrderType == "Market" ? 'M' : 'L');
                    rbOrderLimit.Enabled = false;
                    rbOrderMarket.Enabled = false;
                }
                else
                {
                    txtOrderQty.Text = "1";
                    // If the rate is not positive, the price is left empty. Otherwise the rate is
                    // snapped to the step: an ask of 101.37 with IncDec 0.05 gives 101.35.
                    txtOrderPrice.Text = GetRatePrice() > 0 ? RoundToStep(GetRatePrice()).ToString() : "";
                    SetOrderType(clsStatic.DefaultOrderPrice == "Market" ? 'M' : 'L');
                }

                // The handlers are attached after the initial SetOrderType, so the setup writes
                // raise no handler calls.
                rbOrderLimit.CheckedChange += (s, e) => SetOrderType(e.IsChecked ? 'L' : 'M');
                rbOrderMarket.CheckedChange += (s, e) => SetOrderType(e.IsChecked ? 'M' : 'L');
                txtOrderQty.TextChanged += (s, e) => ShowOrderValue();
                txtOrderPrice.TextChanged += (s, e) => ShowOrderValue();
                btnOrderPlace.Click += BtnOrderPlace_Click;
                FindViewById<Button>(Resource.Id.btnOrderCancel).Click += (s, e) => ReleaseObject();
                // This subscribes to the shared event object; ReleaseObject removes the handler
                // when the form closes.
                clsEventObjects.objEvent.OnBroadCastReceived += ObjEvent_OnBroadCastReceived;

                ShowRate();
                ShowOrderValue();
                isOpen = true;
                Show();
            }
            catch (Exception ex)
            {
                clsStatic.IsOrderFormOpened = false;
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Returns the price for this side: the ask for a buy and the bid for a sell.
        /// </summary>
        private double GetRatePrice()
        {
            return isBuy ? dAsk : dBid;
        }

        /// <summary>
        /// Snaps the price to the nearest multiple of IncDec and rounds to 6 decimals to strip
        /// floating-point residue; a step of 0 or less returns the price unchanged. For example,
        /// 2.347 with step 0.01 gives 234.7, which rounds to 235 and yields 2.35.
        /// </summary>
        private double RoundToStep(double dPrice)
        {
            return objSymbol.IncDec > 0 ? Math.Round(Math.Round(dPrice / objSymbol.IncDec) * objSymbol.IncDec, 6) : dPrice;
        }

        /// <summary>
        /// Keeps cOrderType, the radios and the price box consistent. Limit enables the price box;
        /// market disables it, clears its error and fills it with the current rate.
        /// </summary>
        private void SetOrderType(char cType)
        {
            cOrderType = cType;
            // Checked is written only when it differs. Unchecking one radio and checking the other
            // both resolve to the same type and then stop, instead of re-raising CheckedChange in
            // a loop.
            if (rbOrderLimit.Checked != (cType == 'L'))
            {
                rbOrderLimit.Checked = cType == 'L';
            }
            if (rbOrderMarket.Checked != (cType == 'M'))
            {
                rbOrderMarket.Checked = cType == 'M';
            }
            txtOrderPrice.Enabled = cType == 'L';
            if (cType == 'M')
            {
                txtOrderPrice.Error = null;
                txtOrderPrice.Text = GetRatePrice().ToString();
            }
            // This call is explicit because TextChanged does not fire when switching to limit
            // leaves the text unchanged.
            ShowOrderValue();
        }

        private void ShowRate()
        {
            lblOrderRate.Text = "Bid : " + dBid + "    Ask : " + dAsk;
        }

        /// <summary>
        /// The value shows 0 when there is no lot description or when either box fails to parse,
        /// such as an empty price box.
        /// </summary>
        private void ShowOrderValue()
        {
            clsLotDescription objLot = clsNetPositionManager.GetLotDescriptionBySymbol(sSymbol);
            double dValue = 0;
            if (objLot != null && int.TryParse(txtOrderQty.Text, out int iQty) && double.TryParse(txtOrderPrice.Text, out double dPrice))
            {
                dValue = clsNetPositionManager.CalculateLotValue(iQty, dPrice, objLot);
            }
            lblOrderValue.Text = "Order Value : " + clsNetPositionManager.PriceFormat(dValue);
        }

        /// <summary>
        /// Broadcasts for other symbols are dropped at once, and widgets are touched only inside
        /// the runnable posted to clsStatic.mHandler.
        /// </summary>
        private void ObjEvent_OnBroadCastReceived(clsLiveRateHolder objLiveRate)
        {
            if (objLiveRate.SymbolID != objSymbol.SymbolID)
            {
                return;
            }
            clsStatic.mHandler.Post(new Java.Lang.Runnable(() =>
            {
                try
                {
                    // The dialog may have been closed between the post and the run.
                    if (!isOpen)
                    {
                        return;
                    }
                    dBid = Convert.ToDouble(objLiveRate.BidPrice);
                    dAsk = Convert.ToDouble(objLiveRate.AskPrice);
                    ShowRate();
                    // Only a new market order follows the rate; a typed limit price and any modify
                    // keep their price.
                    if (cOrderType == 'M' && !isModify)
                    {
                        txtOrderPrice.Text = GetRatePrice().ToString();
                    }
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            }));
        }

        private void BtnOrderPlace_Click(object sender, EventArgs e)
        {
            try
            {
                txtOrderQty.Error = null;
                txtOrderPrice.Error = null;
                // The quantity must parse as an integer between 1 and MaxLotSize. For example,
                // with MaxLotSize 10, the entries 0, 11 and 2.5 are all rejected.
                if (!int.TryParse(txtOrderQty.Text, out int iQty) || iQty < 1 || iQty > objSymbol.MaxLotSize)
                {
                    txtOrderQty.Error = "Quantity must be 1 to " + objSymbol.MaxLotSize + " lot(s).";
                    return;
                }
                // A market order sends the current rate for its side; for a limit order, the typed
                // price replaces it below.
                double dPrice = GetRatePrice();
                if (cOrderType == 'L')
                {
                    if (!double.TryParse(txtOrderPrice.Text, out dPrice) || dPrice <= 0)
                    {
                        txtOrderPrice.Error = "Invalid price.";
                        return;
                    }
                    // Prices off the step grid are rejected by comparing each price with its
                    // snapped value. With step 0.05, 101.35 passes but 101.37 fails, because it
                    // snaps to 101.35.
                    if (Math.Abs(RoundToStep(dPrice) - dPrice) > 0.000001)
                    {
                        txtOrderPrice.Error = "Price must be in steps of " + objSymbol.IncDec + ".";
                        return;
                    }
                }
                string sRemark = txtOrderRemark.Text ?? "";
                if (!clsStatic.IsOrderCofirmationRequired)
                {
                    SendOrder(iQty, dPrice, sRemark);
                    return;
                }
                string sMessage = isModify ? "Modify order no. '" + objOrder.OrderNo + "' to " + iQty + " lot(s) @ " + dPrice + "?"
                    : (isBuy ? "Buy " : "Sell ") + iQty + " lot(s) " + sSymbol + " @ " + (cOrderType == 'M' ? "Market" : dPrice.ToString()) + "\n" + lblOrderValue.Text + "\nDo you want to place this order?";
                AlertDialog objConfirm = clsCommon.GetAppCompactMessageBox(ctx, "Order Confirmation", sMessage);
                // The Yes handler captures the validated values, so edits made while the
                // confirmation is open do not change what is sent.
                objConfirm.SetButton((int)DialogButtonType.Positive, "Yes", (s, ev) => SendOrder(iQty, dPrice, sRemark));
                objConfirm.SetButton((int)DialogButtonType.Negative, "No", (s, ev) => objConfirm.Cancel());
                objConfirm.Show();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Returns early with an error box when the socket is null or disconnected, leaving the
        /// form open. Otherwise it fills the fixed-layout message, with the header code first and
        /// the size from Marshal.SizeOf, sends it and closes the form.
        /// </summary>
        private void SendOrder(int iQty, double dPrice, string sRemark)
        {
            try
            {
                if (clsLIBGlobalVar.objTcpState.wSocket == null || !clsLIBGlobalVar.objTcpState.wSocket.Connected)
                {
                    clsCommon.ShowOKMessageBox(ctx, "Error Message", "Unable to save data. Server is disconnected.");
                    return;
                }
                if (isModify)
                {
                    StructureDataType.EditOrderEntry objEdit = new StructureDataType.EditOrderEntry();
                    objEdit.structMessageHeader.shMessageCode = (ushort)enumMessageCode.EditOrderEntry;
                    // The header size is taken from the marshalled struct so that it matches the
                    // bytes of that layout.
                    objEdit.structMessageHeader.shMessageSize = (ushort)Marshal.SizeOf(objEdit);
                    objEdit.ulOrderNo = objOrder.OrderNo;
                    objEdit.iUserID = clsStatic.iUserID;
                    objEdit.iQty = iQty;
                    // The price is narrowed to float for the wire structure.
                    objEdit.fPrice = (float)dPrice;
                    objEdit.cOrderType = cOrderType;
                    objEdit.sRemark = sRemark;
                    clsLIBGlobalVar.objTcpSocket.Send(objEdit, clsLIBGlobalVar.objTcpState);
                }
                else
                {
                    StructureDataType.OrderEntry objEntry = new StructureDataType.OrderEntry();
                    objEntry.structMessageHeader.shMessageCode = (ushort)enumMessageCode.OrderEntry;
                    objEntry.structMessageHeader.shMessageSize = (ushort)Marshal.SizeOf(objEntry);
                    objEntry.iUserID = clsStatic.iUserID;
                    objEntry.iSymbolID = objSymbol.SymbolID;
                    objEntry.iQty = iQty;
                    objEntry.fPrice = (float)dPrice;
                    objEntry.cOrderType = cOrderType;
                    objEntry.cBuyOrSell = isBuy ? 'B' : 'S';
                    objEntry.sRemark = sRemark;
                    clsLIBGlobalVar.objTcpSocket.Send(objEntry, clsLIBGlobalVar.objTcpState);
                    // Only new orders raise OrderPlaced; edits do not.
                    clsEventObjects.objEvent.RaiseOrderPlaced(objEntry);
                }
                // The form closes only after a send that did not throw; an exception is logged and
                // leaves the form open.
                ReleaseObject();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Routes dismissal through ReleaseObject, which calls base.Dismiss at most once.
        /// </summary>
        public override void Dismiss()
        {
            ReleaseObject();
        }

        /// <summary>
        /// Stops the rate updates and closes the form if it is still open.
        /// </summary>
        public void ReleaseObject()
        {
            // Unsubscribing runs on every call, so a repeated call only repeats the removal.
            clsEventObjects.objEvent.OnBroadCastReceived -= ObjEvent_OnBroadCastReceived;
            // Because the Cancel button, a completed send and Dismiss can all reach this method,
            // isOpen limits the close to the first call.
            if (isOpen)
            {
                isOpen = false;
                clsStatic.IsOrderFormOpened = false;
                base.Dismiss();
            }
        }
    }
}

/*
 * Shows a dialog that describes one symbol. The constructor snapshots the sorted symbol names,
 * settles the shared current symbol, wires the name label, the close button and the server's
 * symbol-info event, and fills the fields before showing itself. ShowSymbolInfo fills every field
 * from the spot symbol store, the lot description, the brokerage calculation and the
 * trading-session store. It runs once at construction, again after each pick in the chooser, and
 * again from a handler post whenever the event names the current symbol. The isOpen flag ties
 * Dismiss to that posted refresh, so a dismissed dialog is neither refreshed nor dismissed a
 * second time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.Dialog;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIA.APP.DataOperation;
using WELTEVIAGlobalObject;

namespace WELTEVIA.APP.Activity
{
    /// <summary>
    /// Shows one symbol's trading details from the stores. The symbol is the one shown last, else
    /// the first by name; tapping its name picks another. Refreshed while open when the server
    /// changes the symbol's information.
    /// </summary>
    public class SymbolInfoDialog : AppCompatDialog
    {
        /// <summary>
        /// Static, so every instance shares it and a new dialog opens on the symbol picked last
        /// time; it is null only when the symbol store is empty.
        /// </summary>
        static string sLastSymbol;
        Context ctx;
        bool isOpen;
        /// <summary>
        /// Sorted snapshot of the store's keys taken once per dialog, so symbols added while the
        /// dialog is open do not appear in the chooser until a new dialog is created.
        /// </summary>
        string[] arrSymbols;

        public SymbolInfoDialog(Context ctx) : base(ctx, Resource.Style.ThemeOverlay_App_MaterialAlertDialog_Rounded)
        {
            try
            {
                this.ctx = ctx;
                arrSymbols = clsStatic.cDictSpotSymbol.Keys.OrderBy(c => c).ToArray();
                // Falls back when nothing was picked yet or the remembered symbol has left the
                // store; an empty store leaves it null, and ShowSymbolInfo then writes only the
                // header label.
                if (sLastSymbol == null || !clsStatic.cDictSpotSymbol.ContainsKey(sLastSymbol))
                {
                    sLastSymbol = arrSymbols.FirstOrDefault();
                }
                SetContentView(Resource.Layout.dialog_symbol_info);
                SetTitle("Symbol Info");
                FindViewById<TextView>(Resource.Id.txtInfoSymbol).Click += (s, e) => ShowSymbolChooser();
                FindViewById<Button>(Resource.Id.btnInfoClose).Click += (s, e) => Dismiss();
                // Must be paired with the removal in Dismiss, or the event source would keep
                // calling this dialog after it has closed.
                clsEventObjects.objEvent.OnNotifySymbolInfoChanged += ObjEvent_OnNotifySymbolInfoChanged;
                ShowSymbolInfo();
                // Set only after the first fill; Dismiss and the posted refresh both read it.
                isOpen = true;
                Show();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        private void ShowSymbolChooser()
        {
            MaterialAlertDialogBuilder builder = new MaterialAlertDialogBuilder(ctx, Resource.Style.ThemeOverlay_App_MaterialAlertDialog);
            builder.SetTitle("Select Symbol");
            // The preselected index comes from IndexOf, which gives -1 when the current symbol is
            // null or missing, so no row is checked.
            builder.SetSingleChoiceItems(arrSymbols, Array.IndexOf(arrSymbols, sLastSymbol), (s, e) =>
            {
                // e.Which indexes the same array that was handed to the builder, so it maps
                // straight back to a symbol name; writing the static field makes the choice stick
                // for later dialogs.
                sLastSymbol = arrSymbols[e.Which];
                ShowSymbolInfo();
                ((IDialogInterface)s).Cancel();
            });
            builder.Show();
        }

        /// <summary>
        /// The name is compared at once, but the view work is posted to clsStatic.mHandler and
        /// checks isOpen when it runs, because the dialog may have been dismissed between the post
        /// and the run.
        /// </summary>
        private void ObjEvent_OnNotifySymbolInfoChanged(string sSymbol)
        {
            if (sSymbol == sLastSymbol)
            {
                clsStatic.mHandler.Post(new Java.Lang.Runnable(() =>
                {
                    if (isOpen)
                    {
                        ShowSymbolInfo();
                    }
                }));
            }
        }

        private void ShowSymbolInfo()
        {
            try
            {
                // The label is written before the lookup, so it changes even when the symbol is
                // missing; the trailing down-pointing triangle marks it as tappable.
                FindViewById<TextView>(Resource.Id.txtInfoSymbol).Text = "Symbol : " + sLastSymbol + "  \u25BE";
                if (sLastSymbol == null || !clsStatic.cDictSpotSymbol.TryGetValue(sLastSymbol, out clsSpotSymbolHolder objSymbol))
                {
                    return;
                }
                FindViewById<TextView>(Resource.Id.txtInfoDesc).Text = "Description : " + objSymbol.Desc;
                FindViewById<TextView>(Resource.Id.txtInfoExpire).Text = "Value Date / Expiry : " + clsCommon.GetSpotSymbolValueDateOrExpireDate(sLastSymbol);
                FindViewById<TextView>(Resource.Id.txtInfoMaxLot).Text = "Max Lot : " + objSymbol.MaxLotSize;
                FindViewById<TextView>(Resource.Id.txtInfoStep).Text = "Price Step : " + objSymbol.IncDec;
                // An EffectiveMargin of 'P' shows the percentage, for example "Margin : 5 %"; any
                // other character shows the per-lot amount, for example "Margin : 1000 / Lot".
                FindViewById<TextView>(Resource.Id.txtInfoMargin).Text = "Margin : " + (objSymbol.EffectiveMargin == 'P' ? objSymbol.MarginPercent + " %" : objSymbol.MarginLot + " / Lot");

                clsLotDescription objLot = clsNetPositionManager.GetLotDescriptionBySymbol(sLastSymbol);
                // With no lot description the field shows "-", not an empty value.
                FindViewById<TextView>(Resource.Id.txtInfoLot).Text = "Lot : " + (objLot == null ? "-" : objLot.LotSize + " " + objLot.LotSizeUnit + ", price per " + objLot.PriceQuo + " " + objLot.PriceQuoUnit);

                clsBrokerageCalc.GetBrokerageDisplay(objSymbol, out double dBuy, out double dSell, out string sType);
                // An empty brokerage type stands for "nothing to show" and prints "-"; otherwise
                // both rates are printed with the type in brackets.
                FindViewById<TextView>(Resource.Id.txtInfoBrokerage).Text = "Brokerage : " + (sType == "" ? "-" : "Buy " + dBuy + ", Sell " + dSell + " (" + sType + ")");

                // Session rows are filtered to this symbol and sorted by the numeric Day, which is
                // cast to DayOfWeek, so 0 prints as Sunday and 1 as Monday; a session that has not
                // started prints "Closed", and the others print 24-hour start and end times.
                List<clsSymbolTradingSessionBinder> lstSession = clsStatic.cDictSymbolTradingSession.Values.Where(c => c.Symbol == sLastSymbol).OrderBy(c => c.Day)
                    .Select(c => new clsSymbolTradingSessionBinder() { Day = ((DayOfWeek)c.Day).ToString(), Value = c.IsStarted ? c.StartTime.ToString("HH:mm:ss") + " - " + c.EndTime.ToString("HH:mm:ss") : "Closed" }).ToList();
                // Each session goes on its own line after the heading; with no sessions only the
                // heading remains.
                FindViewById<TextView>(Resource.Id.txtInfoSessions).Text = "Trading Sessions :" + string.Concat(lstSession.Select(c => "\n" + c.Day + "  " + c.Value));
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// The handler is removed on every call, even a repeat one; removing a handler that is
        /// already gone does nothing in C#. The isOpen guard makes base.Dismiss run at most once.
        /// </summary>
        public override void Dismiss()
        {
            clsEventObjects.objEvent.OnNotifySymbolInfoChanged -= ObjEvent_OnNotifySymbolInfoChanged;
            if (isOpen)
            {
                isOpen = false;
                base.Dismiss();
            }
        }
    }
}

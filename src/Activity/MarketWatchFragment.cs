/*
 * Shows a live price watch list. Symbols named in ws.xml under the app's files directory are kept
 * only when clsStatic.cDictSpotSymbol holds them, and each gets a zeroed clsLiveRateHolder row.
 * Two parallel lists, lstMarketWatchSymbol and lstGridRowValues, must stay in the same order,
 * because an incoming rate is matched to its row by the symbol's index in the name list.
 * Broadcast, enable and disable events are hooked in OnResume and unhooked in OnPause, and every
 * view update is posted to clsStatic.mHandler. The menu lets the user add or remove symbols,
 * reorder them, save the order back to ws.xml, open symbol info, and flip a trading switch kept in
 * clsStatic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.ViewHolder.MarketWatchHolders;
using WELTEVIA.APP.ViewHolder.MoveSymbolHolders;
using WELTEVIACommonLIB.DataHolder;
using Google.Android.Material.Dialog;
using Java.Lang;
using Android.Util;
using AndroidX.AppCompat.Widget;
using Android.Text;
using System.IO;

namespace WELTEVIA.APP.Activity
{
    /// <summary>
    /// Acts as its own menu provider; OnViewCreated registers it with the host activity instead of
    /// relying on the fragment's options-menu callbacks.
    /// </summary>
    public class MarketWatchFragment : AndroidX.Fragment.App.Fragment, AndroidX.Core.View.IMenuProvider
    {
        private ListView lstViewMarketWatch;
        /// <summary>
        /// Adapter over lstGridRowValues; it also holds an order-entry dialog that
        /// OnSaveInstanceState releases, and a task that CancelTask stops when the fragment pauses
        /// or the order is rebuilt.
        /// </summary>
        private MarketWatchAdapter objListAdaptor;
        /// <summary>
        /// Symbol names in display order; name i belongs to row i of lstGridRowValues, so every
        /// add, remove or reorder updates both lists together.
        /// </summary>
        private List<string> lstMarketWatchSymbol;
        private List<clsLiveRateHolder> lstGridRowValues;
        /// <summary>
        /// Set in OnPause and cleared in OnResume; broadcasts that arrive while it is true are
        /// dropped without touching the list.
        /// </summary>
        private bool isPause;
        /// <summary>
        /// Parallel to symbolList: element i says whether symbolList[i] is on the watch list; both
        /// arrays are rebuilt each time the add/remove dialog opens.
        /// </summary>
        private bool[] checkedSymbol;
        private string[] symbolList;

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
            Log.Info("WELTEVIA", "in OnCreate market frag");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            View vew = inflater.Inflate(Resource.Layout.marketwatchfragtool, container, false);
            Log.Info("WELTEVIA", "in OnCreateView market frag");
            return vew;
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            try
            {
                Log.Info("WELTEVIA", "in OnActivityCreated market frag  1");
                // A restored view is built like a new one: the saved adapter carries no rows and
                // the symbol lists belong to this fragment, so the workspace is loaded again and
                // the menu provider, tied to this view, is added again.
                lstGridRowValues = LoadWorkSpace();

                objListAdaptor = new MarketWatchAdapter(Context, lstGridRowValues);
                // With ViewLifecycleOwner and State.Resumed the menu is shown only while the view
                // is resumed and is removed when the view is destroyed, so a recreated view does
                // not stack a second copy.
                RequireActivity().AddMenuProvider(this, ViewLifecycleOwner, AndroidX.Lifecycle.Lifecycle.State.Resumed);

                lstViewMarketWatch = view.FindViewById<ListView>(Resource.Id.MarketWatchList);
                lstViewMarketWatch.Adapter = objListAdaptor;
                lstViewMarketWatch.ItemClick += LstMarketWatch_ItemClick;
                lstViewMarketWatch.ScrollStateChanged += LstViewMarketWatch_ScrollStateChanged;
            }
            catch (System.Exception ex) { WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex); }

        }

        public override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            // An open order-entry dialog is released, disposed and dropped before the adapter is
            // written into the bundle, so the saved adapter carries no dialog.
            if (objListAdaptor.objOrderEntryDialog != null)
            {
                objListAdaptor.objOrderEntryDialog.ReleaseObject();
                objListAdaptor.objOrderEntryDialog.Dispose();
                objListAdaptor.objOrderEntryDialog = null;
            }
            outState.PutSerializable("MarketWatchRowAdp", objListAdaptor);
            base.OnSaveInstanceState(outState);
        }

        public override void OnPause()
        {
            // The flag is set before the handlers are detached, so a broadcast already under way
            // returns early instead of posting a row update.
            isPause = true;
            clsEventObjects.objEvent.OnBroadCastReceived -= ObjEvents_OnBroadCastReceived;
            clsEventObjects.objEvent.OnDisableApplication -= ObjEvents_OnDisableApplication;
            clsEventObjects.objEvent.OnEnableApplication -= ObjEvents_OnEnableApplication;

            objListAdaptor.CancelTask();
            Log.Info("WELTEVIA", "***OnPause Market Fragment");
            base.OnPause();
        }

        public override void OnResume()
        {
            isPause = false;
            clsEventObjects.objEvent.OnDisableApplication += ObjEvents_OnDisableApplication;
            clsEventObjects.objEvent.OnEnableApplication += ObjEvents_OnEnableApplication;
            clsEventObjects.objEvent.OnBroadCastReceived += ObjEvents_OnBroadCastReceived;
            // Raised only after all three handlers are attached; the reorder dialog's Ok button
            // makes the same call once it has reattached the broadcast handler.
            clsEventObjects.objEvent.RaiseReadPoint(0);

            Log.Info("WELTEVIA", "***OnResume  Market Fragment");
            base.OnResume();
        }

        public override void OnStart()
        {
            Log.Info("WELTEVIA", "***OnStart  Market Fragment");
            base.OnStart();
        }

        public override void OnStop()
        {
            Log.Info("WELTEVIA", "***OnStop  Market Fragment");
            base.OnStop();
        }

        public override void OnDestroy()
        {
            // Null-conditional because lstMarketWatchSymbol is set only once LoadWorkSpace has
            // run.
            lstMarketWatchSymbol?.Clear();
            objListAdaptor = null;
            Log.Info("WELTEVIA", "***OnDestroy  Market Fragment");
            base.OnDestroy();
        }
        void AndroidX.Core.View.IMenuProvider.OnCreateMenu(IMenu menu, MenuInflater menuInflater)
        {
            menuInflater.Inflate(Resource.Menu.marketwatchmenu, menu);
            // The trading switch lives in the menu item's action view and starts from
            // clsStatic.isTradingSwitchON, so the control matches the shared flag each time the
            // menu is built.
            var actionView = menu.FindItem(Resource.Id.action_tradeswitch).ActionView;
            var swTradingSwitch = actionView.FindViewById<SwitchCompat>(Resource.Id.swTradingSwitch);
            swTradingSwitch.Checked = clsStatic.isTradingSwitchON;
            swTradingSwitch.CheckedChange += ActionView_CheckedChange;
        }

        bool AndroidX.Core.View.IMenuProvider.OnMenuItemSelected(IMenuItem item)
        {
            OnOptionsItemSelected1(item);
            // Returns true for every item, so the click counts as handled even when its id matches
            // none of the cases below.
            return true;
        }

        public void OnOptionsItemSelected1(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_addsymbol:
                    ShowAddRemoveSymbolDialog();
                    break;

                case Resource.Id.action_trademove:

                    ShowMoveSymbolDialog();
                    break;
                case Resource.Id.action_tradesave:
                    SaveWorkSpace();
                    break;
                case Resource.Id.action_symbolinfo:
                    new SymbolInfoDialog(this.Context);
                    break;
            }
        }

        private void ActionView_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Writes the shared flag first, then asks for a full redraw of the list.
            clsStatic.isTradingSwitchON = e.IsChecked;
            NotifyGridRowChanged();
        }

        private void LstViewMarketWatch_ScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Posts NotifyDataSetChanged to clsStatic.mHandler, so it runs on that handler's thread
        /// whichever thread raised the event; a failure is logged rather than thrown.
        /// </summary>
        private void NotifyGridRowChanged()
        {
            Java.Lang.Runnable vRunnable = new Java.Lang.Runnable(() =>
            {
                try { objListAdaptor.NotifyDataSetChanged(); } catch (System.Exception ex) { WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex); }
            });
            WELTEVIA.APP.Classes.clsStatic.mHandler.Post(vRunnable);
        }

        private void ObjEvents_OnBroadCastReceived(clsLiveRateHolder objLiveRate)
        {
            if (isPause) return;
            try
            {
                // The row is found by the symbol's position in lstMarketWatchSymbol; a symbol not
                // on the watch list gives -1 and is ignored.
                int iIndex = lstMarketWatchSymbol.IndexOf(objLiveRate.Symbol);
                if (iIndex >= 0)
                {
                    // iIndex and objLiveRate are captured by the lambda, so the row update runs
                    // later on the handler thread.
                    Java.Lang.Runnable vRunnable = new Java.Lang.Runnable(() =>
                    {
                        try
                        {
                            // GetChildAt counts only the visible children: with
                            // FirstVisiblePosition 5, row 7 is child 2. For a row scrolled out of
                            // view the index is out of range, GetChildAt returns null, and
                            // UpdateView receives that null cell.
                            var cell = lstViewMarketWatch.GetChildAt(iIndex - lstViewMarketWatch.FirstVisiblePosition);
                            objListAdaptor.UpdateView(iIndex, cell, ref objLiveRate);
                        }
                        catch (System.Exception ex) { WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex); }
                    });
                    WELTEVIA.APP.Classes.clsStatic.mHandler.Post(vRunnable);
                }
            }
            catch (System.Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        private void LstMarketWatch_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
        }

        private void ObjEvents_OnEnableApplication()
        {
            // Enabling and disabling the application both lead only to a full redraw of the list.
            NotifyGridRowChanged();
        }

        private void ObjEvents_OnDisableApplication()
        {
            NotifyGridRowChanged();
        }

        /// <summary>
        /// Builds both lists in file order from the Symbol elements. For example, Name values A, X
        /// and B, where X is not a spot symbol, give rows A and B. A Symbol element without a Name
        /// attribute throws, and the whole load then falls back to empty lists.
        /// </summary>
        private List<clsLiveRateHolder> LoadWorkSpace()
        {
            try
            {
                XmlDocument itemsXmlDoc = new XmlDocument();
                // A null resolver keeps the parser from fetching external entities or DTDs named
                // in the file.
                itemsXmlDoc.XmlResolver = null;
                itemsXmlDoc.Load(Path.Combine(Activity.FilesDir.AbsolutePath, "ws.xml"));

                List<clsLiveRateHolder> lstSymbolValues = new List<clsLiveRateHolder>();
                lstMarketWatchSymbol = new List<string>();
                // The Index attribute written by SaveWorkSpace is not read; the order comes only
                // from the element order in the file.
                XmlNodeList symbols = itemsXmlDoc.GetElementsByTagName("Symbol");
                Log.Info("WELTEVIA", symbols.Count.ToString());
                for (var i = 0; i < symbols.Count; i++)
                {
                    string symbol = symbols.Item(i).Attributes["Name"].Value;
                    if (clsStatic.cDictSpotSymbol.ContainsKey(symbol))
                    {
                        lstSymbolValues.Add(GetBalankSymbol(symbol));
                        lstMarketWatchSymbol.Add(symbol);
                    }
                }
                // Called with true once the list is loaded; OnSymbolSelectedClick calls it with
                // false on the old list and with true on the edited one.
                clsSymbolRegistration.CheckAndUpdateRegistration(lstMarketWatchSymbol, true);
                return lstSymbolValues;
            }
            catch (System.Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
            // A missing or unreadable file gives an empty watch list, which the user can fill and
            // save anew.
            lstMarketWatchSymbol = new List<string>();
            return new List<clsLiveRateHolder>();
        }

        /// <summary>
        /// Overwrites ws.xml with a Symbols root holding one Symbol element per watched name, in
        /// display order, and shows the outcome in a dialog whether the save worked or failed. An
        /// empty watch list saves an empty Symbols element.
        /// </summary>
        private void SaveWorkSpace()
        {
            string sMessage = "";
            try
            {
                XmlDocument itemsXmlDoc = new XmlDocument();
                itemsXmlDoc.XmlResolver = null;
                // The document is built from the watch list alone, so a missing or broken ws.xml
                // is replaced by a new file.
                itemsXmlDoc.RemoveAll();
                XmlElement objSymbols = itemsXmlDoc.CreateElement("Symbols");
                if (lstMarketWatchSymbol.Count > 0)
                {
                    for (int i = 0; i < lstMarketWatchSymbol.Count; i++)
                    {
                        XmlElement newItemsXmlNode = itemsXmlDoc.CreateElement("Symbol");
                        XmlAttribute symbolName = itemsXmlDoc.CreateAttribute("Name");
                        symbolName.Value = lstMarketWatchSymbol[i];
                        newItemsXmlNode.Attributes.Append(symbolName);
                        XmlAttribute indexName = itemsXmlDoc.CreateAttribute("Index");
                        // Zero-based position in the list, so the third symbol is written with
                        // Index 2.
                        indexName.Value = i.ToString();
                        newItemsXmlNode.Attributes.Append(indexName);
                        objSymbols.AppendChild(newItemsXmlNode);
                    }
                }
                itemsXmlDoc.AppendChild(objSymbols);
                itemsXmlDoc.Save(Path.Combine(Activity.FilesDir.AbsolutePath, "ws.xml"));
                sMessage = "Information successfully saved.";
            }
            catch (System.Exception ex)
            {
                sMessage = "An error occured to saving data.";
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
            clsCommon.ShowOKMessageBox(Context, "Save", sMessage);
        }

        /// <summary>
        /// Placeholder row with time 00:00:00 and every price field "0", shown until a rate for the
        /// symbol arrives; the ID and the date come from clsCommon lookups by name.
        /// </summary>
        private clsLiveRateHolder GetBalankSymbol(string sSymbol)
        {
            return new clsLiveRateHolder()
            {
                Symbol = sSymbol,
                SymbolID = clsCommon.GetSpotSymbolID(sSymbol),
                ExpireDate = clsCommon.GetSpotSymbolValueDateOrExpireDate(sSymbol),
                Time = "00:00:00",
                BidPrice = "0",
                AskPrice = "0",
                LastPrice = "0",
                High = "0",
                Low = "0",
                Open = "0",
                PdClose = "0",
            };
        }

        /// <summary>
        /// Appends a placeholder row for each name in order and posts a redraw; its only caller
        /// clears lstGridRowValues first, so rows and names line up one to one.
        /// </summary>
        private void AddDefaultSymbol()
        {
            try
            {
                for (int i = 0; i < lstMarketWatchSymbol.Count; i++)
                {
                    lstGridRowValues.Add(GetBalankSymbol(lstMarketWatchSymbol[i]));
                }
            }
            catch (System.Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
            NotifyGridRowChanged();

        }

        private void ShowAddRemoveSymbolDialog()
        {
            try
            {
                // Both arrays are sized to the dictionary's key count and filled in sorted key
                // order, so dialog position i is symbolList[i] with its check in checkedSymbol[i].
                symbolList = new string[clsStatic.cDictSpotSymbol.Keys.Count];
                checkedSymbol = new bool[symbolList.Length];
                var i = 0;
                foreach (string sSymmbol in from c in clsStatic.cDictSpotSymbol.Keys.OrderBy(c => c) select c)
                {
                    if (lstMarketWatchSymbol.Contains(sSymmbol))
                    {
                        checkedSymbol[i] = true;
                    }
                    else
                    {
                        checkedSymbol[i] = false;
                    }
                    symbolList[i] = sSymmbol;
                    i++;
                }

                MaterialAlertDialogBuilder builder = new MaterialAlertDialogBuilder(clsStatic.contextMDIActivity, Resource.Style.MaterialDialogTheme);
                builder.SetTitle("Select Symbol");
                // checkedSymbol supplies the initial ticks, and OnSymbolCheckedClick keeps it in
                // step as the user changes them.
                builder.SetMultiChoiceItems(symbolList, checkedSymbol, OnSymbolCheckedClick);
                builder.SetPositiveButton("OK", OnSymbolSelectedClick);
                builder.Show();
            }
            catch (System.Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        private void OnSymbolCheckedClick(object sender, DialogMultiChoiceClickEventArgs e)
        {
            checkedSymbol[e.Which] = e.IsChecked;
        }

        /// <summary>
        /// New symbols are appended to the end, and unticked ones are removed from both lists at
        /// the same index. Example: the watch list is [B, D] and A and D are ticked from A, B, C,
        /// D. A is added, giving [B, D, A]; then B is removed at index 0, giving [D, A]; C and D
        /// are unchanged.
        /// </summary>
        private void OnSymbolSelectedClick(object sender, DialogClickEventArgs e)
        {
            try
            {
                var dg = (IDialogInterface)sender;
                var listView = ((AndroidX.AppCompat.App.AlertDialog)dg).ListView;
                // The registration call with false gets the list as it stood before any edit.
                clsSymbolRegistration.CheckAndUpdateRegistration(lstMarketWatchSymbol, false);
                // listView.Count is the dialog's list length, which equals symbolList.Length.
                // Indexes i therefore line up with checkedSymbol and symbolList.
                for (int i = 0; i < listView.Count; i++)
                {
                    int index = lstMarketWatchSymbol.IndexOf(symbolList[i]);
                    if (checkedSymbol[i] == true && index < 0)
                    {
                        // Add
                        lstGridRowValues.Add(GetBalankSymbol(symbolList[i]));
                        lstMarketWatchSymbol.Add(symbolList[i]);
                    }
                    else if (checkedSymbol[i] == false && index >= 0)
                    {
                        // Remove
                        lstMarketWatchSymbol.RemoveAt(index);
                        // Removing at one index from both lists keeps names and rows aligned.
                        lstGridRowValues.RemoveAt(index);
                    }
                }
                clsSymbolRegistration.CheckAndUpdateRegistration(lstMarketWatchSymbol, true);
                NotifyGridRowChanged();
                dg.Dismiss();
            }
            catch (System.Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// symArrr is a working copy of the order. The Up and Down buttons swap entries in it and
        /// in the dialog's adapter, and nothing reaches the watch list until Ok is pressed.
        /// </summary>
        private void ShowMoveSymbolDialog()
        {
            try
            {
                List<MoveSymbolItem> lstSymbolItem = new List<MoveSymbolItem>();
                MoveSymbolAdapter objMoveSymbolAdapter = new MoveSymbolAdapter(Context, lstSymbolItem);
                string[] symArrr = new string[lstMarketWatchSymbol.Count];
                for (int i = 0; i < lstMarketWatchSymbol.Count; i++)
                {
                    MoveSymbolItem objMoveSymbolItem = new MoveSymbolItem();
                    objMoveSymbolItem.Symbol = lstMarketWatchSymbol[i];
                    objMoveSymbolItem.IsChecked = false;
                    lstSymbolItem.Add(objMoveSymbolItem);
                    symArrr[i] = objMoveSymbolItem.Symbol;
                }
                var view = LayoutInflater.From(clsStatic.contextMDIActivity).Inflate(Resource.Layout.movesymboldialogue, null);
                var builder = new MaterialAlertDialogBuilder(clsStatic.contextMDIActivity, Resource.Style.MaterialDialogTheme);
                var dgMoveSymbol = builder.Create();
                dgMoveSymbol.SetTitle("Move Symbol");
                dgMoveSymbol.SetView(view);
                dgMoveSymbol.SetContentView(Resource.Layout.movesymboldialogue);
                var listMovingSymbols = view.FindViewById<ListView>(Resource.Id.listMovingSymbols);
                listMovingSymbols.Adapter = objMoveSymbolAdapter;
                listMovingSymbols.ChoiceMode = ChoiceMode.Single;
                dgMoveSymbol.Show();

                view.FindViewById<Button>(Resource.Id.btnMoveUp).Click += (sender, ev) =>
                {
                    string sCheckedSymbol = objMoveSymbolAdapter.GetCheckedSymbol();
                    if (sCheckedSymbol != "")
                    {
                        int index = Array.IndexOf(symArrr, sCheckedSymbol);
                        // index > 0 leaves the top symbol in place; a symbol not found gives -1
                        // and is skipped as well.
                        if (index > 0)
                        {
                            string sTempSymbol = symArrr[index - 1];
                            symArrr[index] = sTempSymbol;
                            symArrr[index - 1] = sCheckedSymbol;
                            objMoveSymbolAdapter.MoveUp(sCheckedSymbol, sTempSymbol, index);
                        }
                    }
                };

                view.FindViewById<Button>(Resource.Id.btnMoveOk).Click += (sender, ev) =>
                {
                    // The broadcast handler is detached and the adapter's task cancelled while the
                    // rows are rebuilt, so no rate update lands while lstGridRowValues is cleared
                    // and refilled.
                    clsEventObjects.objEvent.OnBroadCastReceived -= ObjEvents_OnBroadCastReceived;
                    objListAdaptor.CancelTask();

                    // The copy keeps the same count, because symArrr was sized from
                    // lstMarketWatchSymbol when the dialog opened.
                    for (int i = 0; i < symArrr.Length; i++)
                    {
                        lstMarketWatchSymbol[i] = symArrr[i];
                    }
                    // Old rows are dropped rather than reordered, so every row starts again from a
                    // zeroed placeholder until new rates arrive.
                    lstGridRowValues.Clear();
                    AddDefaultSymbol();
                    dgMoveSymbol.Dismiss();
                    clsEventObjects.objEvent.OnBroadCastReceived += ObjEvents_OnBroadCastReceived;
                    clsEventObjects.objEvent.RaiseReadPoint(0);
                };

                view.FindViewById<Button>(Resource.Id.btnMoveDown).Click += (sender, ev) =>
                {
                    string sCheckedSymbol = objMoveSymbolAdapter.GetCheckedSymbol();
                    if (sCheckedSymbol != "")
                    {
                        int index = Array.IndexOf(symArrr, sCheckedSymbol);
                        // The bound stops the last symbol from moving past the end.
                        if (index < symArrr.Length - 1)
                        {
                            string sTempSymbol = symArrr[index + 1];
                            symArrr[index] = sTempSymbol;
                            symArrr[index + 1] = sCheckedSymbol;
                            objMoveSymbolAdapter.MoveDown(sCheckedSymbol, sTempSymbol, index);
                        }
                    }
                };
            }
            catch (System.Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
    }
}

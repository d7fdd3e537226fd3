/*
 * Shows net positions as a grid: a header row built once in a LinearLayout, and a ListView whose
 * adapter is bound to lstGridRowValues. Rows come from one of two static dictionaries, today's or
 * all days', chosen by ViewTodayOnly. LoadSettings reads np.xml to set the font, the view flag,
 * the grid scheme and the column map cDictColumnIndex. That map's Index, Visible and Width decide
 * which of sixteen text-view slots each column uses and how it is shown. Menu dialogs edit the map
 * and the font, and NotifyHeaderChanged and NotifyGridRowChanged repaint through
 * clsStatic.mHandler. Symbol registration follows the rows: each added row registers its symbol,
 * and the whole list is unregistered before it is cleared.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIA.APP.ViewHolder.MoveSymbolHolders;
using WELTEVIA.APP.ViewHolder.NetPositionHolders;
using Google.Android.Material.Dialog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace WELTEVIA.APP.Activity
{
    /// <summary>
    /// The public fields hold the grid's settings. LoadSettings restores all of them from np.xml,
    /// and SaveNetPosition writes back only the font, the view flag and the column map.
    /// </summary>
    public class NetPositionFragment : Fragment, IMenuProvider
    {

        private LinearLayout lstViewHeader;
        private ListView lstViewRows;
        /// <summary>
        /// Rows currently shown, one per symbol, taken from the values of whichever static
        /// dictionary matches ViewTodayOnly.
        /// </summary>
        private List<clsNetPositionHolder> lstGridRowValues;
        /// <summary>
        /// Built over the same list instance, so changes to lstGridRowValues reach the screen once
        /// NotifyDataSetChanged runs in NotifyGridRowChanged.
        /// </summary>
        private NetPositionAdapter objGridRowAdapter;

        /// <summary>
        /// These three defaults stay in effect only until LoadSettings passes them by ref to
        /// clsCommon.FillGridLineObject.
        /// </summary>
        public string GridLineDirection = "Both";
        public Color GridLineColor = Color.Black;
        public Color GridBackColor = Color.Wheat;
        /// <summary>
        /// Keyed by column name, which is the same as the row and header property name. Index picks
        /// the slot, 0 to 15, in GetTextViewByColIndex; Visible and Width control display.
        /// LoadSettings clears it and refills it.
        /// </summary>
        public ConcurrentDictionary<string, clsGridClumnHolder> cDictColumnIndex = new ConcurrentDictionary<string, clsGridClumnHolder>();
        /// <summary>
        /// Holds a style resource id, not a point size; GetGridFontSizeIndex and GetFontIDByIndex
        /// convert between this id and the dialog's position.
        /// </summary>
        public int FontSize = Resource.Style.TextAppearance_AppCompat_Small;
        /// <summary>
        /// Chooses today's or all days' dictionary; stays true if loading fails before the
        /// ViewTodayOnly attribute is read.
        /// </summary>
        private bool ViewTodayOnly = true;
        /// <summary>
        /// Read from the Scheme node of np.xml.
        /// </summary>
        public clsBlink RowColor;

        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            // Use this to return your custom view for this Fragment
            return inflater.Inflate(Resource.Layout.netposition_layout, container, false);
        }

        /// <summary>
        /// Order matters: settings load first so the view flag, font and columns are set before the
        /// header and the first fill. The header layout is found before NotifyHeaderChanged, whose
        /// posted work reads lstViewHeader. The list is created before the adapter that wraps it.
        /// </summary>
        public override void OnViewCreated(View view, Bundle? savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            try
            {
                // The provider is tied to ViewLifecycleOwner, so the menu is removed with the view
                // and shown only while the view is resumed; each new view, restored or not, adds it.
                RequireActivity().AddMenuProvider(this, ViewLifecycleOwner, Lifecycle.State.Resumed);
                LoadSettings();
                lstViewHeader = view.FindViewById<LinearLayout>(Resource.Id.lstViewHeader);
                // The first posted header call sees an empty Tag, builds the header view and
                // stores its holder in Tag; the later call at the end of this method reuses it.
                NotifyHeaderChanged();
                lstGridRowValues = new List<clsNetPositionHolder>();
                lstViewRows = view.FindViewById<ListView>(Resource.Id.lstViewRows);
                objGridRowAdapter = new NetPositionAdapter(this, lstGridRowValues);

                // isLoading is true so the early return in FilterPosition is skipped and the first
                // fill always runs, even though ViewTodayOnly already matches.
                FilterPosition(ViewTodayOnly,true);

                RegisterForContextMenu(lstViewRows);
                lstViewRows.Adapter = objGridRowAdapter;
                NotifyHeaderChanged();

                // Subscribed last, after the list and adapter exist, and removed in OnDestroy; an
                // exception in an earlier step skips the subscription.
                clsEventObjects.objEvent.OnNetPositionChanged += objEvent_OnNetPositionChanged;

            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// The lifecycle overrides from here to OnStop only write a line to Android's log and call
        /// the base.
        /// </summary>
        public override void OnPause()
        {
            Android.Util.Log.Info("WELTEVIA", "***OnPause netposition Fragment");
            base.OnPause();
        }

        public override void OnResume()
        {
            Android.Util.Log.Info("WELTEVIA", "***OnResume  netposition Fragment");
            base.OnResume();
        }
        public override void OnStart()
        {
            Android.Util.Log.Info("WELTEVIA", "***OnStart  netposition Fragment");
            base.OnStart();
        }
        public override void OnStop()
        {
            Android.Util.Log.Info("WELTEVIA", "***OnStop  netposition Fragment");
            base.OnStop();
        }
       
        /// <summary>
        /// UnRegisterSymbol reads lstGridRowValues, so it must run before Clear; reversing them
        /// would unregister nothing. base.OnDestroy sits outside the try, so it runs even when a
        /// step here throws, for example when the list was never created.
        /// </summary>
        public override void OnDestroy()
        {
            try
            {
                UnRegisterSymbol();
                clsEventObjects.objEvent.OnNetPositionChanged -= objEvent_OnNetPositionChanged;
                lstGridRowValues.Clear();
                objGridRowAdapter = null;
                Android.Util.Log.Info("WELTEVIA", "***OnDestroy  NetPostion Fragment");
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
            base.OnDestroy();
        }
        /// <summary>
        /// Looks the symbol up only in the dictionary of the current view and ignores symbols
        /// absent from it. A new symbol is appended, registered, and the header is refreshed too,
        /// because column widths depend on the longest row value. For a symbol already shown, only
        /// the rows are redrawn.
        /// </summary>
        private void objEvent_OnNetPositionChanged(string? sSymbol)
        {
            try
            {
                clsNetPositionHolder objNetPositionChange=null;
                if (ViewTodayOnly)
                {
                    if (!clsStatic.cDictNetPositionToday.TryGetValue(sSymbol, out objNetPositionChange))
                    {
                        return;
                    }
                }
                else
                {
                    if (!clsStatic.cDictNetPositionAll.TryGetValue(sSymbol, out objNetPositionChange))
                    {
                        return;
                    }
                }
                // A linear scan by symbol keeps one row per symbol, so repeated events never add
                // duplicates.
                if (lstGridRowValues.Count(c => c.Symbol == sSymbol) == 0)
                {
                    lstGridRowValues.Add(objNetPositionChange);
                    RegisterSymbol(objNetPositionChange.Symbol);
                    NotifyHeaderChanged();
                    NotifyGridRowChanged();
                }
                else
                {
                    NotifyGridRowChanged();
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// isTodayOnly is the requested today-only state. When it equals the current state and the
        /// call is not a load or refresh, nothing is rebuilt.
        /// </summary>
        private void FilterPosition(bool isTodayOnly,bool isLoading)
        {
            if (ViewTodayOnly == isTodayOnly  && !isLoading)
            {
                return;
            }
            ViewTodayOnly = isTodayOnly;
            clsStatic.mHandler.Post(new Java.Lang.Runnable(() =>
            {
                //RemoveRegistration
                try
                {
                    // Unregistering reads the old rows, so it precedes Clear.
                    UnRegisterSymbol();
                    lstGridRowValues.Clear();
                    IEnumerable<clsNetPositionHolder> filteredList;
                    // Reads the field when the posted work runs, not the argument, so the latest
                    // setting wins if it changed again before this ran.
                    if(ViewTodayOnly)
                    {
                        filteredList = clsStatic.cDictNetPositionToday.Values;
                    }
                    else
                    {
                        filteredList = clsStatic.cDictNetPositionAll.Values;
                    }
                    // Every value of the chosen dictionary is registered and added, in that
                    // dictionary's enumeration order.
                    foreach (var objNetPositionHolder in filteredList)
                    {
                        //AddRegistration
                        RegisterSymbol(objNetPositionHolder.Symbol);
                        lstGridRowValues.Add(objNetPositionHolder);
                    }
                    NotifyHeaderChanged();
                    NotifyGridRowChanged();
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                }
            }));
        }

       
        /// <summary>
        /// Sends the symbols of every shown row in one list with flag false, while RegisterSymbol
        /// sends a single symbol with true. The list is read at the call, so callers invoke this
        /// before clearing it.
        /// </summary>
        private void UnRegisterSymbol()
        {
            clsSymbolRegistration.CheckAndUpdateRegistration(lstGridRowValues.Select(c => c.Symbol).ToList(), false);
        }
        private void RegisterSymbol(string sSymbol)
        {
            clsSymbolRegistration.CheckAndUpdateRegistration(sSymbol, true);
        }

        /// <summary>
        /// Checks the menu item that matches the current view each time the menu is prepared.
        /// </summary>
        void IMenuProvider.OnPrepareMenu(IMenu menu)
        {
            if (ViewTodayOnly)
            {
                menu.FindItem(Resource.Id.mnu_todays).SetChecked(true);
            }
            else
            {
                menu.FindItem(Resource.Id.mnu_alldays).SetChecked(true);
            }
        }
        void IMenuProvider.OnCreateMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.position_mnu, menu);
        }

        /// <summary>
        /// Returns true for any item, even ids not in the switch, so every selection is reported as
        /// handled here.
        /// </summary>
        bool IMenuProvider.OnMenuItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.mnu_font:
                  ShowFontSizeDialog();
                    break;
                case Resource.Id.mnu_order_column:
                    ShowMoveColumnDialog();
                    break;
                case Resource.Id.mnu_column:
                    ShowAddRemoveColumnDialog();
                    break;
                // Refresh passes the current flag with isLoading true, so the early return is
                // skipped and the rows are rebuilt.
                case Resource.Id.mnu_refresh:
                    FilterPosition(ViewTodayOnly,true);
                    break;
                // These two pass isLoading false, so choosing the view already shown does nothing.
                case Resource.Id.mnu_todays:
                    FilterPosition(true,false);
                    break;
                case Resource.Id.mnu_alldays:
                    FilterPosition(false,false);
                    break;
                case Resource.Id.mnu_save:
                    SaveNetPosition();
                    break;
            }
            return true;
        }

        #region Save & Load XML DataLog
        /// <summary>
        /// Reads np.xml from the host activity's files folder. The column map is cleared first, so
        /// if any later step throws, the map stays empty or partly filled. GetTextViewByColIndex
        /// then returns early for every missing name, leaving those columns blank. Fields read
        /// before the failing step keep their new values; later ones keep their defaults.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                cDictColumnIndex.Clear();
                XmlDocument doc = new XmlDocument();
                doc.Load(System.IO.Path.Combine(Activity.FilesDir.AbsolutePath, "np.xml"));
                XmlNode root = doc.GetElementsByTagName("NetPosition").Item(0);
                // The file stores a position in the font list, which is converted to a style id
                // here.
                FontSize = clsCommon.GetFontIDByIndex(Convert.ToInt32(root.Attributes["FontSize"].Value));
                // Convert.ToBoolean accepts "True" or "False" in any case, which matches what
                // ViewTodayOnly.ToString() writes in SaveNetPosition.
                ViewTodayOnly = Convert.ToBoolean(root.Attributes["ViewTodayOnly"].Value);

                // The same Scheme node feeds both the grid-line settings and the row colour
                // reader.
                var node = root.SelectSingleNode("Scheme");
                clsCommon.FillGridLineObject(node, ref GridLineDirection, ref GridLineColor, ref GridBackColor);
                RowColor = clsCommon.GetBlinkObjectFromNode(node,"RowColor");
                clsCommon.LoadXMLColumn(doc, ref cDictColumnIndex);
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Edits the existing file in place. np.xml must already hold a NetPosition element with
        /// FontSize and ViewTodayOnly attributes, or an exception leads to the error message.
        /// Grid-line colours and RowColor are not written; the Scheme node is saved as it was
        /// loaded. A message box appears on success and on failure.
        /// </summary>
        private void SaveNetPosition()
        {
            string message = "";
            try
            {

                XmlDocument doc = new XmlDocument();
                doc.Load(System.IO.Path.Combine(Activity.FilesDir.AbsolutePath, "np.xml"));
                XmlNode root = doc.GetElementsByTagName("NetPosition").Item(0);
                root.Attributes["FontSize"].Value = clsCommon.GetGridFontSizeIndex(FontSize).ToString();
                root.Attributes["ViewTodayOnly"].Value = ViewTodayOnly.ToString();
                clsCommon.SaveXmlColumn(ref doc, cDictColumnIndex);
                doc.Save(System.IO.Path.Combine(Activity.FilesDir.AbsolutePath, "np.xml"));
                message = "Information successfully saved.";
            }

            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                message = "An error occured to saving data.";
            }
            clsCommon.ShowOKMessageBox(Context, "Save", message);
        }
        #endregion
        #region FontSize Dialog
        /// <summary>
        /// The position the user picks arrives as e.Which and goes to GetFontIDByIndex, so the
        /// order of these six labels is the order of the font indexes.
        /// </summary>
        private void ShowFontSizeDialog()
        {
            try
            {
                string[] fontSize = new string[] { "Tiny", "Small", "Mediam", "Large", "X-Large", "Huge" };
                MaterialAlertDialogBuilder fontSizeDialog = new MaterialAlertDialogBuilder(clsStatic.contextMDIActivity, Resource.Style.Theme_App_Dialog_Alert);
                fontSizeDialog.SetTitle("Font Size");
                fontSizeDialog.SetSingleChoiceItems(fontSize, clsCommon.GetGridFontSizeIndex(FontSize), OnFontSelected);
                fontSizeDialog.Show();
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Picking the font already in use returns early, leaving the dialog open. Any other choice
        /// updates FontSize, resets the adapter's drawing state, repaints the header and rows, and
        /// closes the dialog. The new size is written to np.xml only through the save menu item.
        /// </summary>
        private void OnFontSelected(object? sender, DialogClickEventArgs e)
        {
            try
            {

                if (clsCommon.GetGridFontSizeIndex(FontSize) == e.Which) { return; }
                FontSize = clsCommon.GetFontIDByIndex(e.Which);
                Android.Util.Log.Info("WELTEVIA", "Font selected tradebook ");
                objGridRowAdapter.isDrawing = false;
                objGridRowAdapter.iRowPos = -1;
                NotifyHeaderChanged();
                NotifyGridRowChanged();
                ((IDialogInterface)sender).Cancel();
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
        #endregion

        #region Show and Hide Column Dialog
        /// <summary>
        /// Shared between ShowAddRemoveColumnDialog and its two callbacks; both are rebuilt each
        /// time the dialog opens.
        /// </summary>
        private string[]? columnList;
        private bool[]? checkedColumn;
        private void ShowAddRemoveColumnDialog()
        {
            try
            {
                // The two arrays line up by position, ordered by column Index. The multi-choice
                // callback writes into checkedColumn by that same position.
                columnList = new string[cDictColumnIndex.Count];
                checkedColumn = new bool[columnList.Length];
                int i = 0;
                foreach (var item in cDictColumnIndex.Values.OrderBy(c => c.Index))
                {
                    checkedColumn[i] = item.Visible;
                    columnList[i] = item.Name;
                    i++;
                }
                MaterialAlertDialogBuilder builder = new MaterialAlertDialogBuilder(clsStatic.contextMDIActivity, Resource.Style.Theme_App_Dialog_Alert);
                builder.SetTitle("Select Column");
                builder.SetMultiChoiceItems(columnList, checkedColumn, OnColumnCheckedClick);
                builder.SetPositiveButton("OK", OnColumnSelectedClick);
                builder.Show();
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Only records the toggle; the column map is not touched until OK is pressed.
        /// </summary>
        private void OnColumnCheckedClick(object? sender, DialogMultiChoiceClickEventArgs e)
        {
            checkedColumn[e.Which] = e.IsChecked;
        }
        /// <summary>
        /// Copies each checked flag to the column with the same name, skipping names no longer in
        /// the map. The AddOrUpdate update delegate copies Visible onto the stored value.
        /// </summary>
        private void OnColumnSelectedClick(object? sender, DialogClickEventArgs e)
        {
            try
            {
                IDialogInterface dialog = ((IDialogInterface)sender);
                ListView lstColumn = ((AlertDialog)dialog).ListView;
                // lstColumn.Count equals columnList.Length, because the dialog list was built from
                // columnList.
                for (int i = 0; i < lstColumn.Count; i++)
                {
                    if (cDictColumnIndex.TryGetValue(columnList[i], out var objCol))
                    {
                        objCol.Visible = checkedColumn[i];
                        cDictColumnIndex.AddOrUpdate(objCol.Name, objCol, (key, val) => { val.Visible = objCol.Visible; return val; });
                    }
                }
                // When every column ends up hidden, for example after unchecking all, OrderNo is
                // shown again if that key exists, so the grid keeps at least one column.
                if (cDictColumnIndex.Values.Count(c => c.Visible) == 0)
                {
                    if (cDictColumnIndex.TryGetValue("OrderNo", out var objCol))
                    {
                        objCol.Visible = true;
                        cDictColumnIndex.AddOrUpdate(objCol.Name, objCol, (key, val) => { val.Visible = objCol.Visible; return val; });
                    }
                }
                NotifyHeaderChanged();
                NotifyGridRowChanged();
                dialog.Dismiss();
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
        #endregion

        #region Move Column Dialog
        /// <summary>
        /// Lists the visible columns in Index order. arrColPos holds the working order: Up and Down
        /// swap neighbours in both the array and the adapter, and Set writes each array position
        /// back as the column's Index. Nothing changes in the map until Set is pressed.
        /// </summary>
        private void ShowMoveColumnDialog()
        {
            string[] arrColPos;
         
            List<MoveSymbolItem> list_symbol = new List<MoveSymbolItem>();
            MoveSymbolAdapter objMoveSymbolAdapter = new MoveSymbolAdapter(Context, list_symbol);
            try
            {
                // The query is deferred, so Count() and the foreach below each run it over the
                // map.
                var filteredColumn = cDictColumnIndex.Values.Where(c => c.Visible).OrderBy(c => c.Index);
                arrColPos = new string[filteredColumn.Count()];
                int i = 0;
                foreach (var item in filteredColumn)
                {
                    if (item.Visible)
                    {
                        MoveSymbolItem objMoveSymbol = new MoveSymbolItem();
                        objMoveSymbol.Symbol = item.Name;
                        objMoveSymbol.IsChecked = false;
                        list_symbol.Add(objMoveSymbol);
                        arrColPos[i] = objMoveSymbol.Symbol;
                        i++;
                    }
                }
                var view = LayoutInflater.From(clsStatic.contextMDIActivity).Inflate(Resource.Layout.movesymbol_layout, null, false);

                AlertDialog dgMoveSymbol = new MaterialAlertDialogBuilder(clsStatic.contextMDIActivity, Resource.Style.Theme_App_Dialog_Alert).Create();
                dgMoveSymbol.SetTitle("Move Column");
                dgMoveSymbol.SetView(view);
                dgMoveSymbol.SetContentView(Resource.Layout.movesymbol_layout);
                ListView lstMoveSymbol = view.FindViewById<ListView>(Resource.Id.lvMovesymbol);
                lstMoveSymbol.Adapter = objMoveSymbolAdapter;
                lstMoveSymbol.ChoiceMode = ChoiceMode.Single;
                dgMoveSymbol.Show();

                // GetCheckedSymbol gives "" when nothing is checked. Example: with arrColPos [A,
                // B, C] and B checked, index is 1, and the array becomes [B, A, C]; the first
                // entry cannot move up.
                view.FindViewById<Button>(Resource.Id.btnMoveUp).Click += (object? sender, EventArgs e) =>
                {
                    string sCheckedSymbol = objMoveSymbolAdapter.GetCheckedSymbol();
                    if (sCheckedSymbol != "")
                    {
                        int index = Array.IndexOf(arrColPos, sCheckedSymbol);
                        if (index > 0)
                        {
                            string sTempSymbol;
                            sTempSymbol = arrColPos[index - 1];
                            arrColPos[index] = sTempSymbol;
                            arrColPos[index - 1] = sCheckedSymbol;
                            objMoveSymbolAdapter.MoveUp(sCheckedSymbol, sTempSymbol, index);
                        }
                    }
                };
                view.FindViewById<Button>(Resource.Id.btnMoveDown).Click += (object? sender, EventArgs e) =>
                {
                    string sCheckedSymbol = objMoveSymbolAdapter.GetCheckedSymbol();
                    if (sCheckedSymbol != "")
                    {
                        int index = Array.IndexOf(arrColPos, sCheckedSymbol);
                        // The last entry cannot move down; for [A, B, C] with B checked, the array
                        // becomes [A, C, B].
                        if (index < arrColPos.Length - 1)
                        {
                            string sTempSymbol;
                            sTempSymbol = arrColPos[index + 1];
                            arrColPos[index] = sTempSymbol;
                            arrColPos[index + 1] = sCheckedSymbol;
                            objMoveSymbolAdapter.MoveDown(sCheckedSymbol, sTempSymbol, index);
                        }
                    }
                };
                // With one visible column or none, there is nothing to reorder, so Set only closes
                // the dialog.
                view.FindViewById<Button>(Resource.Id.btnSet).Click += (object? sender, EventArgs e) =>
                {
                    if (arrColPos.Length > 1)
                    {
                        int iCounter;
                        iCounter = arrColPos.Length;
                        // Visible columns take their array position; hidden ones take Length,
                        // Length+1 and so on, in the map's enumeration order. Example: arrColPos
                        // [Qty, Symbol] with Price hidden gives Qty 0, Symbol 1, Price 2.
                        foreach (var item in cDictColumnIndex.Values)
                        {
                            int iIndex = Array.IndexOf(arrColPos, item.Name);
                            if (iIndex >= 0)
                            {
                                // arrColPos[iIndex] equals item.Name here, so this fetches the
                                // same entry being iterated.
                                if (cDictColumnIndex.TryGetValue(arrColPos[iIndex], out var objCol))
                                {
                                    objCol.Index = iIndex;
                                    cDictColumnIndex.AddOrUpdate(objCol.Name, objCol, (key, val) => { val.Index = objCol.Index; return val; });
                                }
                            }
                            else
                            {
                                item.Index = iCounter;
                                iCounter++;
                            }
                        }
                        NotifyHeaderChanged();
                        NotifyGridRowChanged();
                    }
                    dgMoveSymbol.Dismiss();

                };
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
        #endregion

        #region "NotifyChanged"
        /// <summary>
        /// Posted to clsStatic.mHandler. The header view and its holder are made once and kept in
        /// lstViewHeader.Tag. Every property name of clsNetPositionHeaderHolder is passed as both
        /// the column name and the text, so only names present in cDictColumnIndex show.
        /// </summary>
        private void NotifyHeaderChanged()
        {
            clsStatic.mHandler.Post(new Java.Lang.Runnable(() =>
            {
                try
                {
                    NetPositionViewHolder objNetPositionHolder;
                    if (lstViewHeader.Tag == null)
                    {
                        var view = LayoutInflater.From(Activity).Inflate(Resource.Layout.netposition_headerlayout, null, false);
                        objNetPositionHolder = new NetPositionViewHolder(view);
                        view.SetBackgroundResource(Resource.Drawable.cell_shape_header);
                        clsCommon.SetNetPositionGridLine(objNetPositionHolder, GridLineDirection,
                        true, GridLineColor);
                        lstViewHeader.AddView(view);
                        lstViewHeader.Tag = objNetPositionHolder;
                    }
                    else
                    {
                        objNetPositionHolder = (NetPositionViewHolder)lstViewHeader.Tag;
                    }
                    foreach (var item in new clsNetPositionHeaderHolder().GetType().GetProperties())
                    {
                        GetTextViewByColIndex(objNetPositionHolder, item.Name, item.Name, true);
                    }
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                }
            }));
        }
        /// <summary>
        /// The flag is set at once, outside the post; the empty catch covers an adapter that is
        /// null, as after OnDestroy. The posted part resets the adapter's drawing state before
        /// NotifyDataSetChanged.
        /// </summary>
        private void NotifyGridRowChanged()
        {
            try
            {
                objGridRowAdapter.isFontSizeChanged = true;
            }
            catch (Exception)
            {
            }
           
            clsStatic.mHandler.Post(new Java.Lang.Runnable(() =>
            {
                try
                {
                    objGridRowAdapter.isDrawing = false;
                    objGridRowAdapter.iRowPos = -1;
                    objGridRowAdapter.NotifyDataSetChanged();
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                }
            }));
        }

        /// <summary>
        /// Finds the column by its trimmed name and returns quietly if it is absent. The slot is
        /// shown or hidden by the overload below. Only for a visible column are the text aligned
        /// and styled: the header gets the font and a width from the longest row value, and rows
        /// get the holder's colours.
        /// </summary>
        public void GetTextViewByColIndex(NetPositionViewHolder viewHolder, string colName, string val, bool isHeader)
        {
            TextView txt;
            clsGridClumnHolder prop = null;
            try
            {
                if (!cDictColumnIndex.TryGetValue(colName.Trim(), out prop))
                {
                    return;
                }
                txt = GetTextViewByColIndex(viewHolder, prop, colName);
                if (prop.Visible)
                {
                    clsCommon.SetTextAlign(txt, val);
                    if (isHeader)
                    {
                        txt.SetTextAppearance(FontSize);
                        int iMaxLen = 0;
                        try
                        {
                            // The column width is sized to the longest value in the rows shown,
                            // today's or all days'. An empty list makes Max throw, and iMaxLen
                            // stays 0.
                            iMaxLen = lstGridRowValues.Max(c => Convert.ToString(c.GetType().GetProperty(colName).GetValue(c)).Length);
                        }
                        catch (Exception)
                        {
                        }
                        // Width is computed by clsCommon from the font, the longest value's length
                        // and the column entry.
                        clsCommon.SetGridColumnWidth(colName, FontSize, iMaxLen, txt, cDictColumnIndex);
                    }
                    else
                    {
                        clsCommon.SetRowStyle(txt, viewHolder.objColors, FontSize);
                    }
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Maps Index to a text-view slot. Slot 0 has no separator; slot n pairs with vLine n-1,
        /// the line before it. A visible column shows both the line and the text at prop.Width; a
        /// hidden one sets both to Gone, which removes their space from the row.
        /// </summary>
        public TextView GetTextViewByColIndex(NetPositionViewHolder viewHolder, clsGridClumnHolder prop, string colName)
        {
            if (prop == null) { return null; }
            int index = prop.Index;
            TextView textView = null;
            View view = null;
            switch (index)
            {
                case 0: { textView = viewHolder.txtBhav0; break; }
                case 1: { textView = viewHolder.txtBhav1; view = viewHolder.vLine0; break; }
                case 2: { textView = viewHolder.txtBhav2; view = viewHolder.vLine1; break; }
                case 3: { textView = viewHolder.txtBhav3; view = viewHolder.vLine2; break; }
                case 4: { textView = viewHolder.txtBhav4; view = viewHolder.vLine3; break; }
                case 5: { textView = viewHolder.txtBhav5; view = viewHolder.vLine4; break; }
                case 6: { textView = viewHolder.txtBhav6; view = viewHolder.vLine5; break; }
                case 7: { textView = viewHolder.txtBhav7; view = viewHolder.vLine6; break; }
                case 8: { textView = viewHolder.txtBhav8; view = viewHolder.vLine7; break; }
                case 9: { textView = viewHolder.txtBhav9; view = viewHolder.vLine8; break; }
                case 10: { textView = viewHolder.txtBhav10; view = viewHolder.vLine9; break; }
                case 11: { textView = viewHolder.txtBhav11; view = viewHolder.vLine10; break; }
                case 12: { textView = viewHolder.txtBhav12; view = viewHolder.vLine11; break; }
                case 13: { textView = viewHolder.txtBhav13; view = viewHolder.vLine12; break; }
                case 14: { textView = viewHolder.txtBhav14; view = viewHolder.vLine13; break; }
                case 15: { textView = viewHolder.txtBhav15; view = viewHolder.vLine14; break; }
            }
            if (prop.Visible)
            {
                if (view != null)
                {
                    view.Visibility = ViewStates.Visible;
                }
                textView.Visibility = ViewStates.Visible;
                textView.SetWidth(prop.Width);
            }
            else
            {
                if (view != null)
                {
                    view.Visibility = ViewStates.Gone;
                }
                textView.Visibility = ViewStates.Gone;
            }
            return textView;
        }
        #endregion
    }
}

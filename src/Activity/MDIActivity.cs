/*
 * Runs the main screen after login, with a navigation drawer, a tab fragment and a market status
 * label, and is also where server messages raised on the shared clsEventObjects.objEvent are
 * handled. Packets passed to ObjEvents_OnSocketDataArrival are queued in the static cqSocket and
 * drained by a SocketAsyncTask. Its ProcessMessges sends each message code to a handler that reads
 * the packet into a struct, updates the shared collections in clsStatic and clsLIBGlobalVar, and
 * raises change events for the views. UI work from those paths is posted through
 * clsStatic.mHandler. An order placed locally appears under a fixed key until the server's order
 * or trade message removes it, and a watcher thread first asks for a reload and then closes the
 * connection if no answer comes. OnCreate attaches the event handlers, and OnDestroy and the
 * finish-child event detach them.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using System.Collections.Concurrent;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using Android.Net;
using WELTEVIAGlobalObject;
using static WELTEVIA.APP.Classes.clsEventObjects;
using WELTEVIAStruct;
using static WELTEVIAStruct.StructureDataType;
using System.Threading;
using Android.Widget;
using Android.Media;
using Android.Graphics;
using WELTEVIAGlobalObject.Network;
using WELTEVIACommonLIB.DataHolder;
using Android.Util;
using System.Linq;
using Google.Android.Material.Navigation;
using AndroidX.DrawerLayout.Widget;
using WebSocketSharp;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Widget;
using Android.Graphics.Drawables;
using Android.Text;
using AndroidX.Core.View;
using Google.Android.Material.Dialog;
using AndroidX.RecyclerView.Widget;
using WELTEVIACommonLIB;
using AndroidX.Core.App;
using MimeKit;
using MailKit.Net.Smtp;
using Google.Android.Material.BottomNavigation;

namespace WELTEVIA.APP.Activity
{
    [Activity(Label = "QUADELIO Spot", Theme = "@style/AppTheme_NoActionBar")]
    public class MDIActivity : AppCompatActivity
    {
        /// <summary>
        /// Removes a posted notification by the id it was posted with. SpeackTrade posts under the
        /// trade number, so passing a trade number clears that trade's confirmation. Failures are
        /// logged, not thrown.
        /// </summary>
        public void CancelNotification(int notifyId)
        {
            try
            {
                string ns = Context.NotificationService;
                NotificationManager nMgr = (NotificationManager)GetSystemService(ns);
                nMgr.Cancel(notifyId);
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Drawer that holds the navigation menu. OnBackPressed1 checks it, and it is closed after
        /// every menu pick.
        /// </summary>
        DrawerLayout drawerLayout;
        /// <summary>
        /// Shows "Open" or "Closed" from the logon response's market flag. It is written only
        /// inside runnables that SetMarketStatus posts.
        /// </summary>
        TextView lblMarketStatus;
        /// <summary>
        /// The current drain task for cqSocket. A new one is created only when this is null or
        /// completed, so a new arrival does not start a second drain while one is still looping.
        /// </summary>
        SocketAsyncTask tskBroadCast;
        /// <summary>
        /// Holds the reconnection dialog while it is shown, and is null when none is up.
        /// ShowReconnectionDialog checks it to avoid stacking a second dialog, and
        /// DissmissReconnectiong clears it after dismissing.
        /// </summary>
        AppCompatDialog pd;
        /// <summary>
        /// New password sent in the last change request. It is kept until the server replies, so
        /// ChangePasswordNotificationEndUser can store it on success.
        /// </summary>
        string newPasswordStr;

        /// <summary>
        /// Only forwards to the base; none of this activity's own fields are restored here.
        /// </summary>
        public override void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnRestoreInstanceState(savedInstanceState, persistentState);
        }
        /// <summary>
        /// Tab host that OnCreate places into mdi_container. It is created with the activity, so
        /// each activity instance owns its own fragment.
        /// </summary>
        WELTEVIATabFragment objTabFragment = new WELTEVIATabFragment();
        /// <summary>
        /// Builds the layout, records this instance in clsStatic.contextMDIActivity and subscribes
        /// to six global events. ShowContactUsDialog uses that stored context. The subscriptions
        /// sit on a shared event object, so they outlive the activity unless DetachEvents runs. Any
        /// failure is logged, and the activity keeps whatever was set before the exception.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_mdi);
                SetSupportActionBar(FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar));
                clsStatic.contextMDIActivity = this;
                drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
                lblMarketStatus = FindViewById<TextView>(Resource.Id.lblMarketStatus);
                NavigationView navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
                navigationView.NavigationItemSelected += NavigationView_NavigationItemSelected;
                // The news entry is shown or hidden once, here, from clsStatic.IsNewsVisible. A
                // later change to that flag does not touch the menu.
                navigationView.Menu.FindItem(Resource.Id.nav_news).SetVisible(clsStatic.IsNewsVisible);
                // Passing false keeps the startup label update silent. Only later market open and
                // close messages pass true and show a toast.
                SetMarketStatus(false);
                // Replace clears whatever mdi_container already holds before the tab fragment goes
                // in.
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.mdi_container, objTabFragment).Commit();
                // Every handler attached here has a matching removal in DetachEvents. A handler
                // added here but not removed there would leave the global event pointing at a
                // destroyed activity.
                objEvent.OnSocketDataArrival += ObjEvents_OnSocketDataArrival;
                objEvent.OnReadPoint += ObjEvent_OnReadPoint;
                objEvent.OnOrderPlaced += ObjEvent_OnOrderPlaced;
                objEvent.OnEnableApplication += ObjEvents_OnEnableApplication;
                objEvent.OnDisableApplication += ObjEvents_OnDisableApplication;
                objEvent.OnFinishChildActivity += ObjEvent_OnFinishChildActivity;
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Detaching before base.OnDestroy means no server message is sent into this activity while
        /// it is being torn down.
        /// </summary>
        protected override void OnDestroy()
        {
            DetachEvents();
            base.OnDestroy();
        }
        /// <summary>
        /// Removing a C# event handler that is not attached does nothing. Calling this both from
        /// the finish-child event and again from OnDestroy is therefore harmless.
        /// </summary>
        private void DetachEvents()
        {
            objEvent.OnSocketDataArrival -= ObjEvents_OnSocketDataArrival;
            objEvent.OnReadPoint -= ObjEvent_OnReadPoint;
            objEvent.OnOrderPlaced -= ObjEvent_OnOrderPlaced;
            objEvent.OnEnableApplication -= ObjEvents_OnEnableApplication;
            objEvent.OnDisableApplication -= ObjEvents_OnDisableApplication;
            objEvent.OnFinishChildActivity -= ObjEvent_OnFinishChildActivity;
        }
        /// <summary>
        /// Stops listening at once, then posts Finish to clsStatic.mHandler. The activity closes on
        /// that handler's thread rather than on the thread that raised the event.
        /// </summary>
        private void ObjEvent_OnFinishChildActivity()
        {
            DetachEvents();
            clsStatic.mHandler.Post(Finish);
        }
        protected override void OnResume()
        {
            // The title comes from shared static state, so a change made to
            // clsStatic.iActionBarTitle elsewhere shows when this activity resumes.
            SupportActionBar.SetTitle(WELTEVIA.APP.Classes.clsStatic.iActionBarTitle);            
            base.OnResume();
        }
        /// <summary>
        /// Requests permissions only on API level 33 and above, and only when notification posting
        /// is not yet granted. Below 33 the method returns early because notifications need no
        /// runtime grant there. All four permissions are requested together with request code 2023,
        /// and exceptions are dropped without logging.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            try
            {
                String[] permissions = new String[] {
                    Android.Manifest.Permission.PostNotifications,
                    Android.Manifest.Permission.ReadExternalStorage,
                    Android.Manifest.Permission.WriteExternalStorage,
                    Android.Manifest.Permission.CallPhone};
                if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                {
                    return;
                }
                if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Permission.Granted)
                    RequestPermissions(permissions, 2023);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// A press first closes an open drawer. With the drawer already closed, it asks whether to
        /// log off instead of leaving the screen directly.
        /// </summary>
        public void OnBackPressed1()
        {
            if (drawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                drawerLayout.CloseDrawer(GravityCompat.Start);
            }
            else
            {
                LoggOff();
            }
        }

        /// <summary>
        /// Asks for confirmation before logging off. On Yes the activity finishes first, and then
        /// the logout event is raised for the other listeners. On No the dialog is disposed.
        /// </summary>
        private void LoggOff()
        {

            try
            {
                AndroidX.AppCompat.App.AlertDialog ad = WELTEVIA.APP.Classes.clsCommon.GetAppCompactMessageBox(this, "LogOff", "Are you sure!\nYou want to logoff?");

                ad.SetCancelable(false);
                ad.SetMessage("Are you sure!\nYou want to logoff?");
                ad.SetTitle("LogOff");
                // The last call wins, so the dialog ends up cancelable and the back key closes it
                // just as No does.
                ad.SetCancelable(true);

                ad.SetButton(((int)DialogButtonType.Positive), "Yes", (s, e) =>
                {
                    try
                    {
                        // Finish is requested before the logout event, so the activity is already
                        // closing when listeners react.
                        this.Finish();
                        clsEventObjects.objEvent.RaiseLogoutApp();

                    }
                    catch (Exception ex)
                    {
                        WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                    }
                });
                ad.SetButton(((int)DialogButtonType.Negative), "No", (s, e) =>
                {
                    ad.Dispose();
                    return;
                });
                ad.Show();
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// No menu resource is inflated here; the base call receives null and its result is
        /// returned unchanged.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(null);
        }

        /// <summary>
        /// Static, so it is shared by every instance of the activity and outlives any one of them.
        /// Each entry is a two-element array: the boxed message code and the raw packet bytes.
        /// Socket event callbacks add entries, and SocketAsyncTask.DoInBackground removes them.
        /// </summary>
        public static ConcurrentQueue<object[]> cqSocket = new ConcurrentQueue<object[]>();

        /// <summary>
        /// Drains cqSocket and hands each message to the owning activity's ProcessMessges. Parsing
        /// and dictionary updates therefore run in DoInBackground rather than in the socket
        /// callback.
        /// </summary>
        public class SocketAsyncTask : AsyncTaskExecutorService<Java.Lang.Object, Java.Lang.Object, Java.Lang.Object>
        {
            /// <summary>
            /// Activity whose ProcessMessges handles every dequeued message; it is held for the
            /// life of the task.
            /// </summary>
            private MDIActivity objActivity;
            public SocketAsyncTask(MDIActivity activity)
            {
                this.objActivity = activity;
            }

            protected override void OnPreExecute()
            {
                base.OnPreExecute();
            }

            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);
            }

            /// <summary>
            /// Loops until TryDequeue finds the queue empty, then ends. Entries added after that
            /// point are picked up by the next task that ObjEvents_OnSocketDataArrival starts.
            /// ProcessMessges catches its own errors, so this catch is reached only by a malformed
            /// entry, such as a second element that is not a byte array. Such an error ends this
            /// run and leaves the remaining entries queued.
            /// </summary>
            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {

                try
                {
                    object[] obj = null;
                    while (cqSocket.TryDequeue(out obj))
                    {
                        // Convert.ToUInt16 accepts whatever integral type was boxed in the first
                        // element; a plain unboxing cast needs the exact type.
                        ushort msgCode = Convert.ToUInt16(obj[0]);
                        byte[] bReceivePacket = (byte[])obj[1];
                        objActivity.ProcessMessges(msgCode, bReceivePacket);
                    }
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                }
                return "";
            }

        }


        /// <summary>
        /// The message is queued before the task check, so it is already in the queue when any
        /// drain looks for it. For example, three packets that arrive while a drain is still
        /// looping are queued and handled by that drain in arrival order. clsCommon.RunFinalization
        /// runs before each new task is started.
        /// </summary>
        private void ObjEvents_OnSocketDataArrival(ushort msgCode, byte[] bReceivePacket)
        {
            cqSocket.Enqueue(new object[] { msgCode, bReceivePacket });
            if (tskBroadCast == null || tskBroadCast.IsCompleted)
            {
                clsCommon.RunFinalization();
                tskBroadCast = new SocketAsyncTask(this);
                tskBroadCast.ExecuteOnExecutor();
            }
            // This only drops the local reference; the queued array still holds the packet.
            bReceivePacket = null;
        }

        /// <summary>
        /// Chooses a handler by message code; codes not listed fall through the switch and are
        /// ignored. It runs on whichever thread drains the queue, so each handler must post its own
        /// UI work to clsStatic.mHandler. An exception from a handler is logged here, and the next
        /// queued message is still processed.
        /// </summary>
        public void ProcessMessges(ushort msgCode, byte[] bReceivePacket)
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");

                switch (msgCode)
                {
                    case (ushort)enumMessageCode.LiveRate:
                        BroadcastReceived(bReceivePacket);
                        break;
                    case (ushort)enumMessageCode.OrderEntry:
                    case (ushort)enumMessageCode.OrderEntryUpdate:
                        OrderEntryResponse(bReceivePacket);
                        break;

                    // A reload reply removes the locally placed order row, which also ends the
                    // loop in OrderPlacedWaitTask.
                    case (ushort)enumMessageCode.ReLoadOrderEntry:
                        RemovePlacedOrder();
                        break;

                    case (ushort)enumMessageCode.TradeEntry:
                    case (ushort)enumMessageCode.TradeEntryUpdate:
                        Log.Info("WELTEVIA", msgCode.ToString());
                        TradeEntryResponse(bReceivePacket);
                        break;

                    case (ushort)enumMessageCode.OrderCacelationUpdate:
                        OrderCancellationResponse(bReceivePacket);
                        break;
                    case (ushort)enumMessageCode.EditOrderEntry:
                        EditOrderEntryResponse(bReceivePacket);
                        break;
                    case (ushort)enumMessageCode.ServerClosed:
                        ServerClosed();
                        break;
                    case (ushort)enumMessageCode.MarketOpen:
                    case (ushort)enumMessageCode.MarketClosed:
                        // One flag covers both codes: it is true only for MarketOpen and false for
                        // MarketClosed. The label is then refreshed and a toast is shown.
                        clsStatic.objLogonResponseClient.bIsTradingMarketStatus = msgCode == (ushort)enumMessageCode.MarketOpen;
                        SetMarketStatus(true);
                        break;
                    case (ushort)enumMessageCode.TradingAlert:
                        ChangeTradingAlert(bReceivePacket);
                        break;
                    case (ushort)enumMessageCode.TradingAlertPermission:
                        ChangeTradingAlertPermission(bReceivePacket);
                        break;
                    case (ushort)enumMessageCode.EditTrade:
                    // Both codes go to one handler, which reads the same struct and branches on
                    // the code itself.
                    case (ushort)enumMessageCode.DeleteTrade:
                        EditAndDeleteTrade(bReceivePacket, msgCode);
                        break;
                    case (ushort)enumMessageCode.SymbolInfoChanged:
                        //Symbol Info update
                        SymbolInfoChangedNotification(bReceivePacket);
                        break;
                    case (ushort)enumMessageCode.BrokerageChanged:
                        //Brokerage Update
                        BrokerageChangedNotification(bReceivePacket);
                        break;
                    case (ushort)enumMessageCode.ErrorCodeDownload:
                        ErrorCodeDownload(bReceivePacket);
                        break;
                    case (ushort)enumMessageCode.NewsDownload:
                        NewsDownload(bReceivePacket);
                        break;
                    case (ushort)enumMessageCode.FlashMessage:
                        MessageDownload(bReceivePacket);
                        break;
                    case (ushort)enumMessageCode.UserPasswordReset:
                        ChangePasswordNotificationEndUser(bReceivePacket);
                        break;
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Reads the packet's dynamic part as JSON for a list of news items. TryAdd keeps the first
        /// item stored under a NewsID, so a repeated ID does not replace it, but NewsArrived is
        /// still raised for every item received. Flash items also get a long toast posted to
        /// clsStatic.mHandler, which is skipped once ServerClosed has set IsForceClose.
        /// </summary>
        private void NewsDownload(byte[] bReceivePacket)
        {
            try
            {
                byte[] bData = WELTEVIAStruct.clsStructOperation.GetDynamicDataBytes(bReceivePacket);
                var data = WELTEVIAGlobalObject.JsonClone.Deserialize<List<WELTEVIAGlobalObject.Network.clsNews>>(bData);
                foreach (var news in data)
                {
                    WELTEVIAGlobalObject.clsLIBGlobalVar.cDictNews.TryAdd(news.NewsID, news);
                    clsEventObjects.objEvent.RaiseNewsArrived(news.NewsID);
                    if (news.IsFlash)
                    {
                        var mHandler = new Java.Lang.Runnable(() =>
                        {
                            // The flag is checked when the runnable runs, not when it was posted,
                            // so a server close in between still suppresses the toast.
                            if (WELTEVIA.APP.Classes.clsStatic.IsForceClose == false)
                                Toast.MakeText(this, "News Arriverd ::   " + news.Title, ToastLength.Long).Show();
                        });
                        clsStatic.mHandler.Post(mHandler);
                    }
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Every message in the JSON list gets its own OK box, posted to clsStatic.mHandler, so two
        /// messages in one packet show two boxes. There is no local catch here; a parse failure is
        /// logged by ProcessMessges.
        /// </summary>
        private void MessageDownload(byte[] bReceivePacket)
        {
            byte[] bData = WELTEVIAStruct.clsStructOperation.GetDynamicDataBytes(bReceivePacket);
            var data = WELTEVIAGlobalObject.JsonClone.Deserialize<List<WELTEVIACommonLIB.Network.clsMessage>>(bData);
            foreach (var news in data)
            {
                var mHandler = new Java.Lang.Runnable(() =>
                {
                    WELTEVIA.APP.Classes.clsCommon.ShowOKMessageBox(this, "Flash Message", news.Body);
                });
                clsStatic.mHandler.Post(mHandler);
            }
        }

        /// <summary>
        /// Fills the shared error-code table from a JSON list. TryAdd keeps any entry already
        /// stored for a code, so a later download never changes a code already present.
        /// </summary>
        private void ErrorCodeDownload(byte[] bReceivePacket)
        {
            try
            {
                byte[] bData = WELTEVIAStruct.clsStructOperation.GetDynamicDataBytes(bReceivePacket);
                var data = WELTEVIAGlobalObject.JsonClone.Deserialize<List<WELTEVIAGlobalObject.Network.clsErrorCode>>(bData);

                foreach (var err in data)
                {
                    WELTEVIAGlobalObject.clsLIBGlobalVar.cDictErrorCode.TryAdd(err.Code, err);
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// A symbol update packet is a fixed AddChangeSpotSymbol struct followed by
        /// iDynamicDataLength bytes of XML holding two tables, "dt" and "dtSes". The fixed part
        /// updates the symbol record in both symbol dictionaries. The "dt" rows replace every lot
        /// description for the symbol, and the "dtSes" rows are upserted one per day. Listeners
        /// then get NotifySymbolInfoChanged with the symbol name. A packet shorter than the struct
        /// makes Array.Copy throw, which is logged with nothing changed.
        /// </summary>
        private void SymbolInfoChangedNotification(byte[] bReceivePacket)
        {
            try
            {
                AddChangeSpotSymbol objStruct = new AddChangeSpotSymbol();
                // The struct's marshalled size decides where the fixed part ends and the XML
                // begins, so the struct layout must match the sender byte for byte.
                ushort fixedDataSize = (ushort)Marshal.SizeOf(objStruct);
                byte[] objFixedDataPart = new byte[fixedDataSize];
                Array.Copy(bReceivePacket, objFixedDataPart, fixedDataSize);
                // Pinning keeps the array from moving while PtrToStructure reads from its address;
                // the handle is freed as soon as the struct has been read.
                GCHandle gch = GCHandle.Alloc(objFixedDataPart, GCHandleType.Pinned);
                objStruct = (AddChangeSpotSymbol)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(AddChangeSpotSymbol));
                gch.Free();

                // The XML text is taken from the bytes after the fixed part, using the length the
                // struct declares.
                string strData = clsStructOperation.GetDynamicDataString(bReceivePacket, objFixedDataPart, fixedDataSize, objStruct.iDynamicDataLength);
                DataSet dsSymbolInfo = new System.Data.DataSet();
                // ReadXml builds one DataTable per element name. The loops below look tables up by
                // the names "dt" and "dtSes", so a message without either one throws there after
                // the symbol record has already been updated.
                dsSymbolInfo.ReadXml(new System.IO.StringReader(strData));

                WELTEVIA.APP.DataHolder.clsSpotSymbolHolder objSelected;
                // A symbol the app does not hold yet is added, then filled from the message like a known one.
                if (WELTEVIA.APP.Classes.clsStatic.cDictSpotSymbolNew.TryGetValue(objStruct.iSymbolID, out objSelected)
                    || WELTEVIA.APP.Classes.clsStatic.cDictSpotSymbolNew.TryAdd(objStruct.iSymbolID, objSelected = new WELTEVIA.APP.DataHolder.clsSpotSymbolHolder() { SymbolID = objStruct.iSymbolID }))
                {
                    // These fields are written onto the dictionary's own instance, so views
                    // holding that object see the new values even before the AddOrUpdate calls
                    // below.
                    objSelected.Symbol = objStruct.sSymbol;
                    objSelected.Desc = objStruct.sDesc;
                    objSelected.ValueDate = objStruct.shValueDate;
                    // Expiry arrives as seconds and is stored as a formatted day-month-year
                    // string, not as a DateTime.
                    objSelected.ExpireDate = clsLIBFunction.DateFormat_dd_MMM_yyyy(clsLIBFunction.SecondToDateTime(objStruct.iExpireDate));
                    objSelected.EffectiveDate = objStruct.cDateApply;
                    objSelected.MaxLotSize = objStruct.shMaxLotSize;
                    // Going through ToString removes float noise. A float 0.1f converts to 0.1
                    // this way, while a direct widening would give 0.100000001490116.
                    objSelected.IncDec = Convert.ToDouble(objStruct.fIncDec.ToString());
                    objSelected.MarginLot = Convert.ToDouble(objStruct.fMarginLot.ToString());
                    objSelected.MarginPercent = Convert.ToDouble(objStruct.fMarginPercent.ToString());
                    objSelected.EffectiveMargin = objStruct.cMarginApply;
                    objSelected.DPR = Convert.ToDouble(objStruct.fDPR.ToString());
                    objSelected.IPR = Convert.ToDouble(objStruct.fIPR.ToString());
                    // The name-keyed dictionary receives this object when the name is new. For a
                    // name already present, the stored instance is updated field by field and
                    // kept, so other references to it stay valid.
                    WELTEVIA.APP.Classes.clsStatic.cDictSpotSymbol.AddOrUpdate(objSelected.Symbol, objSelected, (key, val) =>
                    {
                        val.SymbolID = objSelected.SymbolID;
                        val.Symbol = objSelected.Symbol;
                        val.Desc = objSelected.Desc;
                        val.ValueDate = objSelected.ValueDate;
                        val.ExpireDate = objSelected.ExpireDate;
                        val.EffectiveDate = objSelected.EffectiveDate;
                        val.MaxLotSize = objSelected.MaxLotSize;
                        val.IncDec = objSelected.IncDec;
                        val.MarginLot = objSelected.MarginLot;
                        val.MarginPercent = objSelected.MarginPercent;
                        val.EffectiveMargin = objSelected.EffectiveMargin;
                        val.DPR = objSelected.DPR;
                        val.IPR = objSelected.IPR;
                        return val;
                    });
                    // This dictionary is keyed by ID. Because objSelected was found in it or just
                    // added to it, the update function copies the object onto itself.
                    WELTEVIA.APP.Classes.clsStatic.cDictSpotSymbolNew.AddOrUpdate(objSelected.SymbolID, objSelected, (key, val) =>
                    {
                        val.SymbolID = objSelected.SymbolID;
                        val.Symbol = objSelected.Symbol;
                        val.Desc = objSelected.Desc;
                        val.ValueDate = objSelected.ValueDate;
                        val.ExpireDate = objSelected.ExpireDate;
                        val.EffectiveDate = objSelected.EffectiveDate;
                        val.MaxLotSize = objSelected.MaxLotSize;
                        val.IncDec = objSelected.IncDec;
                        val.MarginLot = objSelected.MarginLot;
                        val.MarginPercent = objSelected.MarginPercent;
                        val.EffectiveMargin = objSelected.EffectiveMargin;
                        val.DPR = objSelected.DPR;
                        val.IPR = objSelected.IPR;
                        return val;
                    });
                }

                // ToList takes a snapshot first; removing from lstLotDesc while enumerating the
                // Where query directly would throw.
                List<WELTEVIA.APP.DataHolder.clsLotDescription> objListLotDescription = clsStatic.lstLotDesc.Where(c => c.Symbol == objSelected.Symbol).ToList();
                foreach (var item in objListLotDescription)
                {
                    clsStatic.lstLotDesc.Remove(item);
                }
                // Each row becomes one lot description. SD must parse as a date, LSD and PQ must
                // fit a 16-bit integer, and LSU and PQU are stored as text.
                foreach (DataRow dr in dsSymbolInfo.Tables["dt"].Rows)
                {
                    clsStatic.lstLotDesc.Add(new WELTEVIA.APP.DataHolder.clsLotDescription() { Symbol = objSelected.Symbol, StartDate = Convert.ToDateTime(dr["SD"].ToString()), LotSize = Convert.ToInt16(dr["LSD"].ToString()), LotSizeUnit = dr["LSU"].ToString(), PriceQuo = Convert.ToInt16(dr["PQ"]), PriceQuoUnit = dr["PQU"].ToString() });
                }


                // Sessions are keyed by symbol and day, so a day missing from this message keeps
                // whatever session was stored for it before.
                foreach (DataRow dr in dsSymbolInfo.Tables["dtSes"].Rows)
                {
                    // IsStart is text such as "1" or "0". It passes through Int16 first because
                    // Convert.ToBoolean rejects "1" as a string but turns any nonzero number into
                    // true.
                    WELTEVIA.APP.DataHolder.clsSymbolTradingSessionHolder objSess = new WELTEVIA.APP.DataHolder.clsSymbolTradingSessionHolder() { Symbol = objSelected.Symbol, Day = Convert.ToInt16(dr["Day"].ToString()), IsStarted = Convert.ToBoolean(Convert.ToInt16(dr["IsStart"].ToString())), StartTime = Convert.ToDateTime(dr["ST"].ToString()), EndTime = Convert.ToDateTime(dr["ET"].ToString()) };
                    clsStatic.cDictSymbolTradingSession.AddOrUpdate(clsLIBFunction.BuildKey(objSelected.Symbol, dr["Day"]), objSess, (key, val) =>
                    {
                        val.Symbol = objSess.Symbol;
                        val.Day = objSess.Day;
                        val.IsStarted = objSess.IsStarted;
                        val.StartTime = objSess.StartTime;
                        val.EndTime = objSess.EndTime;
                        return val;
                    });
                }

                WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseNotifySymbolInfoChanged(objSelected.Symbol);

            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Uses the same layout as a symbol update: an UpdateBrokerage struct followed by
        /// iBrokerageLength bytes of XML, whose first table holds the brokerage rows. Every stored
        /// row for the symbol is dropped and replaced by these rows. The symbol's
        /// EffectiveBrokerage is updated when the ID is known, and NotifySymbolInfoChanged is
        /// raised even when it is not.
        /// </summary>
        private void BrokerageChangedNotification(byte[] bReceivePacket)
        {
            try
            {
                UpdateBrokerage objStruct = new UpdateBrokerage();
                ushort fixedDataSize = (ushort)Marshal.SizeOf(objStruct);
                byte[] objFixedDataPart = new byte[fixedDataSize];
                Array.Copy(bReceivePacket, objFixedDataPart, fixedDataSize);
                GCHandle gch = GCHandle.Alloc(objFixedDataPart, GCHandleType.Pinned);
                objStruct = (UpdateBrokerage)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(UpdateBrokerage));
                gch.Free();

                string strData = clsStructOperation.GetDynamicDataString(bReceivePacket, objFixedDataPart, fixedDataSize, objStruct.iBrokerageLength);
                DataSet dsBrokerage = new System.Data.DataSet();
                dsBrokerage.ReadXml(new System.IO.StringReader(strData));

                // Brokerage rows are stored by symbol name, so the ID is turned into a name first.
                // Both the removal and the new rows use this name.
                string sSymbol = clsCommon.GetSpotSymbolName(objStruct.iSymbolID);
                List<WELTEVIA.APP.DataHolder.clsBrokerageHolder> objListBrokerage = clsStatic.lstBrokerage.Where(c => c.Symbol == sSymbol).ToList();
                foreach (var item in objListBrokerage)
                {
                    WELTEVIA.APP.Classes.clsStatic.lstBrokerage.Remove(item);
                }
                foreach (DataRow dr in dsBrokerage.Tables[0].Rows)
                {
                    // BT and TT must each hold a single character. Convert.ToChar throws on a
                    // longer string, which ends the loop after any earlier rows were already
                    // added.
                    WELTEVIA.APP.Classes.clsStatic.lstBrokerage.Add(new WELTEVIA.APP.DataHolder.clsBrokerageHolder() { Symbol = sSymbol, BrokerageType = Convert.ToChar(dr["BT"]), TradeType = Convert.ToChar(dr["TT"]), StartDate = Convert.ToDateTime(dr["SD"]), Amount = Convert.ToDouble(dr["AM"].ToString()) });
                }

                WELTEVIA.APP.DataHolder.clsSpotSymbolHolder objSpotSymbol;
                if (WELTEVIA.APP.Classes.clsStatic.cDictSpotSymbolNew.TryGetValue(objStruct.iSymbolID, out objSpotSymbol))
                {
                    // The instance from cDictSpotSymbolNew is changed in place. The two
                    // AddOrUpdate calls then copy only this one field onto whatever is stored
                    // under the name and under the ID.
                    objSpotSymbol.EffectiveBrokerage = objStruct.sEffectiveBrokerage;

                    WELTEVIA.APP.Classes.clsStatic.cDictSpotSymbol.AddOrUpdate(objSpotSymbol.Symbol, objSpotSymbol, (key, val) =>
                    {
                        val.EffectiveBrokerage = objSpotSymbol.EffectiveBrokerage;
                        return val;
                    });
                    WELTEVIA.APP.Classes.clsStatic.cDictSpotSymbolNew.AddOrUpdate(objSpotSymbol.SymbolID, objSpotSymbol, (key, val) =>
                    {
                        val.EffectiveBrokerage = objSpotSymbol.EffectiveBrokerage;
                        return val;
                    });
                }

                WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseNotifySymbolInfoChanged(sSymbol);

            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Posts a trade confirmation notification, but only while voice alerts are both allowed
        /// and switched on. ChangeTradingAlertPermission sets the allowed flag and
        /// ChangeTradingAlert sets the on flag; if either is false, nothing happens. The work is
        /// posted to clsStatic.mHandler, and wordsLine is placed into the message text after "for".
        /// </summary>
        private void SpeackTrade(string wordsLine, WELTEVIA.APP.DataHolder.clsTradeEntryHolder objTrade)
        {
            if (clsStatic.objLogonResponseClient.bIsVoiceAlertAllowed && clsStatic.objLogonResponseClient.bIsVoiceAlertOn)
            {
                Java.Lang.Runnable m_handlerTask = new Java.Lang.Runnable(() =>
                {
                    try
                    {
                        string title = "QUADELIO Spot Order Confirmed";
                        // Tapping the notification relaunches this activity with its own intent.
                        // An explicit mutability flag is required for pending intents on recent
                        // Android versions.
                        PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, this.Intent, 0 | PendingIntentFlags.Immutable);
                        string msg = "Your QUADELIO Spot order no. '" + objTrade.OrderNo.ToString() + "'" + Java.Lang.JavaSystem.GetProperty("line.separator") + "for " + wordsLine + Java.Lang.JavaSystem.GetProperty("line.separator") + "has been confirmed!";

                        NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
                        var notificationBuilder = default(NotificationCompat.Builder);
                        // Notification channels exist from API 26 onward, and creating a channel
                        // whose id already exists again is allowed. On older versions
                        // NotificationCompat ignores the channel id, so the order number passed
                        // there does not affect delivery.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                        {
                            var chan1 = new NotificationChannel("TradeConfirmed", "Trade", NotificationImportance.Default);
                            chan1.Description = "QUADELIOSpot";
                            notificationManager.CreateNotificationChannel(chan1);
                            notificationBuilder = new NotificationCompat.Builder(this, "TradeConfirmed");
                        }
                        else
                        {
                            notificationBuilder = new NotificationCompat.Builder(this, objTrade.OrderNo.ToString());
                        }
                        Notification notification = notificationBuilder
                                .SetSmallIcon(Resource.Drawable.send_24)
                            .SetTicker(title)
                            .SetWhen(0)
                            .SetAutoCancel(true)
                            .SetContentTitle(title)
                            .SetStyle(new NotificationCompat.BigTextStyle()
                            .BigText(msg))
                            .SetContentIntent(pendingIntent)
                            .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                            .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.send_24))
                        .SetContentText(msg)
                            .Build();

                        // The trade number is the notification id, so each trade gets its own
                        // entry and CancelNotification with that number removes it. If the number
                        // does not fit an Int32, Convert throws, the error is logged and no
                        // notification appears.
                        notificationManager.Notify(Convert.ToInt32(objTrade.TradeNo), notification);
                    }
                    catch (Exception ex)
                    {
                        WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                    }
                });
                clsStatic.mHandler.Post(m_handlerTask);
            }
        }

        /// <summary>
        /// Reads a TradingAlertNotificationClient from the start of the packet and sets whether
        /// Email, SMS or voice alerts are allowed. Any other alert type leaves every flag
        /// unchanged. ChangeTradingAlert reads the same struct for the user's on/off switch, and
        /// SpeackTrade needs both flags true for voice.
        /// </summary>
        private void ChangeTradingAlertPermission(byte[] bReceivePacket)
        {
            try
            {
                GCHandle gch = GCHandle.Alloc(bReceivePacket, GCHandleType.Pinned);
                TradingAlertNotificationClient objStruct = (TradingAlertNotificationClient)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(TradingAlertNotificationClient));
                gch.Free();
                if (objStruct.shAlertType == Convert.ToUInt16(WELTEVIACommonLIB.AlertType.Email))
                {
                    clsStatic.objLogonResponseClient.bIsEmailAlertAllowed = objStruct.bValue;
                }
                else if (objStruct.shAlertType == Convert.ToUInt16(WELTEVIACommonLIB.AlertType.SMS))
                {
                    clsStatic.objLogonResponseClient.bIsSmsAlertAllowed = objStruct.bValue;
                }
                else if (objStruct.shAlertType == Convert.ToUInt16(WELTEVIACommonLIB.AlertType.Voice))
                {
                    clsStatic.objLogonResponseClient.bIsVoiceAlertAllowed = objStruct.bValue;
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Uses the same struct and branching as ChangeTradingAlertPermission, but writes the
        /// on/off flags instead of the allowed flags.
        /// </summary>
        private void ChangeTradingAlert(byte[] bReceivePacket)
        {
            try
            {
                GCHandle gch = GCHandle.Alloc(bReceivePacket, GCHandleType.Pinned);
                TradingAlertNotificationClient objStruct = (TradingAlertNotificationClient)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(TradingAlertNotificationClient));
                gch.Free();
                if (objStruct.shAlertType == Convert.ToUInt16(WELTEVIACommonLIB.AlertType.Email))
                {
                    clsStatic.objLogonResponseClient.bIsEmailAlertOn = objStruct.bValue;
                }
                else if (objStruct.shAlertType == Convert.ToUInt16(WELTEVIACommonLIB.AlertType.SMS))
                {
                    clsStatic.objLogonResponseClient.bIsSmsAlertOn = objStruct.bValue;
                }
                else if (objStruct.shAlertType == Convert.ToUInt16(WELTEVIACommonLIB.AlertType.Voice))
                {
                    clsStatic.objLogonResponseClient.bIsVoiceAlertOn = objStruct.bValue;
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Builds the same struct that ChangeTradingAlert reads, with the TradingAlert code and the
        /// struct's marshalled size in its header, and writes it on the shared TCP socket. No local
        /// flag changes here; the On flags are set only in ChangeTradingAlert.
        /// </summary>
        public void SendTradeAlert(AlertType at, bool value)
        {
            WELTEVIAStruct.StructureDataType.TradingAlertNotificationClient objSend = new TradingAlertNotificationClient();
            objSend.structMessageHeader.shMessageCode = (ushort)enumMessageCode.TradingAlert;
            objSend.structMessageHeader.shMessageSize = (ushort)Marshal.SizeOf(objSend);
            objSend.shAlertType = Convert.ToUInt16(at);
            objSend.bValue = value;
            WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpSocket.Send(objSend, WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpState);
        }

        /// <summary>
        /// Reads the market flag when the posted runnable runs, so the label shows the latest state
        /// even if several updates are queued. The text is set before the toast, so the toast
        /// repeats the label's text.
        /// </summary>
        private void SetMarketStatus(bool isShowMessage)
        {
            var mHandler = new Java.Lang.Runnable(() =>
            {
                try
                {
                    lblMarketStatus.Text = clsStatic.objLogonResponseClient.bIsTradingMarketStatus ? "Open" : "Closed";
                    if (isShowMessage)
                    {
                        Toast.MakeText(this, "Trading Server : " + lblMarketStatus.Text, ToastLength.Long).Show();
                    }
                    lblMarketStatus.SetTextColor(clsStatic.objLogonResponseClient.bIsTradingMarketStatus ? Color.Green : Color.Red);
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                }
            });
            clsStatic.mHandler.Post(mHandler);
        }

        /// <summary>
        /// IsForceClose is set before the logout event, so listeners and the flash-news check
        /// already see the forced close. Errors are dropped silently.
        /// </summary>
        private void ServerClosed()
        {
            try
            {
                WELTEVIA.APP.Classes.clsStatic.IsForceClose = true;
                WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseLogoutApp();
            }
            catch { }
        }
        /// <summary>
        /// Both codes arrive as an EditTradeRes keyed by order number. Delete removes that number
        /// from the trade book and the order book and raises TradeEntryRemoved. Edit writes
        /// quantity, price and remark onto the stored trade, and writes them to the stored order
        /// only when quantity or price differ. OrderEntryChanged is raised only in that second
        /// case. For example, an edit that changes only the remark updates the trade and leaves the
        /// order as it was.
        /// </summary>
        private void EditAndDeleteTrade(byte[] bReceivePacket, ushort iMsgCode)
        {
            try
            {
                GCHandle gch = GCHandle.Alloc(bReceivePacket, GCHandleType.Pinned);
                EditTradeRes objStruct = (EditTradeRes)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(EditTradeRes));
                gch.Free();

                if (iMsgCode == (ushort)enumMessageCode.DeleteTrade)
                {
                    //Delete Trade
                    WELTEVIA.APP.DataHolder.clsTradeEntryHolder objTrade;
                    WELTEVIA.APP.Classes.clsStatic.cDictTradeBook.TryGetValue(objStruct.ulOrderNo, out objTrade);
                    WELTEVIA.APP.DataHolder.clsTradeEntryHolder objDelTrade;
                    WELTEVIA.APP.Classes.clsStatic.cDictTradeBook.TryRemove(objStruct.ulOrderNo, out objDelTrade);
                    WELTEVIA.APP.DataHolder.clsOrderEntryHolder objOrder;
                    WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.TryRemove(objStruct.ulOrderNo, out objOrder);
                    WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseTradeEntryRemoved(objStruct.ulOrderNo);
                }
                else
                {
                    WELTEVIA.APP.DataHolder.clsTradeEntryHolder objTrade;
                    WELTEVIA.APP.DataHolder.clsOrderEntryHolder objOrder;
                    if (WELTEVIA.APP.Classes.clsStatic.cDictTradeBook.TryGetValue(objStruct.ulOrderNo, out objTrade))
                    {
                        // objTrade is the stored instance, so these writes already change the
                        // trade book; the AddOrUpdate that follows leaves the same object in
                        // place.
                        objTrade.Qty = objStruct.iQty;
                        objTrade.Price = Convert.ToDouble(objStruct.fPrice.ToString());
                        objTrade.Remark = objStruct.sRemark;
                        WELTEVIA.APP.Classes.clsStatic.cDictTradeBook.AddOrUpdate(objTrade.OrderNo, objTrade, (key, val) =>
                        {
                            objTrade.Qty = objTrade.Qty;
                            objTrade.Price = objTrade.Price;
                            objTrade.Remark = objTrade.Remark;
                            return val;
                        });
                    }
                    if (WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.TryGetValue(objStruct.ulOrderNo, out objOrder))
                    {
                        if (objOrder.Qty != objStruct.iQty || objOrder.Price != Convert.ToDouble(objStruct.fPrice.ToString()))
                        {
                            objOrder.Qty = objStruct.iQty;
                            objOrder.Price = Convert.ToDouble(objStruct.fPrice.ToString());
                            objOrder.Remark = objStruct.sRemark;
                            WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.AddOrUpdate(objStruct.ulOrderNo, objOrder, (key, val) =>
                            {
                                val.Qty = objOrder.Qty;
                                val.Price = objOrder.Price;
                                val.Remark = objOrder.Remark;
                                return val;
                            });
                            WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseOrderEntryChanged(objOrder.OrderNo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Only orders already in the order book are touched; unknown order numbers are dropped.
        /// Status 'E' marks the order Executed and changes nothing else. Any other status sets it
        /// to Pending with the new update time. 'U' also takes the new quantity, price and remark,
        /// while other statuses keep the old values and record only the reason text for
        /// shReasonCode. Every path that finds the order raises OrderEntryChanged.
        /// </summary>
        private void EditOrderEntryResponse(object obj)
        {
            try
            {
                GCHandle gch = GCHandle.Alloc((byte[])obj, GCHandleType.Pinned);
                EditOrderEntryRes objStruct = (EditOrderEntryRes)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(EditOrderEntryRes));
                gch.Free();
                WELTEVIA.APP.DataHolder.clsOrderEntryHolder objOrder;
                if (WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.TryGetValue(objStruct.ulOrderNo, out objOrder))
                {
                    if (objStruct.cStatus != 'E')
                    {
                        objOrder.UpdateTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(objStruct.iUpdateTime));
                        objOrder.Status = "Pending";
                        if (objStruct.cStatus == 'U')
                        {
                            objOrder.Qty = objStruct.iQty;
                            objOrder.Price = Convert.ToDouble(objStruct.fPrice.ToString());
                            objOrder.Remark = objStruct.sRemark;
                        }
                        else
                        {
                            objOrder.Reason = clsLIBFunction.GetErrorOrResonMessage(objStruct.shReasonCode);
                        }
                        WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.AddOrUpdate(objStruct.ulOrderNo, objOrder, (key, val) =>
                        {
                            val.Qty = objOrder.Qty;
                            val.Price = objOrder.Price;
                            val.UpdateTime = objOrder.UpdateTime;
                            val.Remark = objOrder.Remark;
                            val.Reason = objOrder.Reason;
                            return val;
                        });
                        WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseOrderEntryChanged(objOrder.OrderNo);
                    }
                    else
                    {
                        objOrder.Status = "Executed";
                        WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.AddOrUpdate(objStruct.ulOrderNo, objOrder, (key, val) =>
                        {
                            val.Status = objOrder.Status;
                            return val;
                        });
                        WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseOrderEntryChanged(objOrder.OrderNo);
                    }
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Updates the time, status text and reason of a known order number and raises
        /// OrderEntryChanged; an unknown order number is ignored. The status is translated from
        /// cStatus rather than fixed, so this message can report any status the server sends.
        /// </summary>
        private void OrderCancellationResponse(object obj)
        {
            try
            {
                GCHandle gch = GCHandle.Alloc((byte[])obj, GCHandleType.Pinned);
                OrderCacelationRes objStruct = (OrderCacelationRes)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(OrderCacelationRes));
                gch.Free();

                WELTEVIA.APP.DataHolder.clsOrderEntryHolder objOrder;
                if (WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.TryGetValue(objStruct.ulOrderNo, out objOrder))
                {
                    objOrder.UpdateTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(objStruct.iUpdateTime));
                    objOrder.Status = clsLIBFunction.GetOrderAndTradeStatusFull(objStruct.cStatus);
                    objOrder.Reason = clsLIBFunction.GetErrorOrResonMessage(objStruct.shReasonCode);
                    WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.AddOrUpdate(objStruct.ulOrderNo, objOrder, (key, val) =>
                    {
                        val.UpdateTime = objOrder.UpdateTime;
                        val.Status = objOrder.Status;
                        val.Reason = objOrder.Reason;
                        return val;
                    });
                    WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseOrderEntryChanged(objOrder.OrderNo);
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Adds a trade only for an order number not yet in the trade book, so further trade
        /// messages for the same order are ignored even when their trade number differs. A new
        /// trade may post a confirmation through SpeackTrade, is stored and announced, and is then
        /// copied into the order book by UpdateOrderWithTrade. That last step sits outside the try,
        /// so it still runs when an exception occurs after the trade object was created, for
        /// example while building the confirmation text.
        /// </summary>
        private void TradeEntryResponse(object obj)
        {
            // Declared outside the try so the final step can see whether a trade object was built.
            WELTEVIA.APP.DataHolder.clsTradeEntryHolder objTrade = null;
            try
            {
                GCHandle gch = GCHandle.Alloc((byte[])obj, GCHandleType.Pinned);
                TradeEntryResponse objStruct = (TradeEntryResponse)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(TradeEntryResponse));
                gch.Free();

                if (!WELTEVIA.APP.Classes.clsStatic.cDictTradeBook.ContainsKey(objStruct.ulOrderNo))
                {
                    objTrade = new WELTEVIA.APP.DataHolder.clsTradeEntryHolder();
                    objTrade.Symbol = clsCommon.GetSpotSymbolName(objStruct.iSymbolID);
                    objTrade.TradeNo = objStruct.iTradeNo;
                    objTrade.OrderNo = objStruct.ulOrderNo;
                    objTrade.OrderType = clsLIBFunction.GetOrderTypeFull(objStruct.cOrderType);
                    objTrade.Qty = objStruct.iQty;
                    objTrade.Price = Convert.ToDouble(objStruct.fPrice.ToString());
                    objTrade.BuyOrSell = clsLIBFunction.GetBuyOrSellFull(objStruct.cBuyOrSell);
                    objTrade.SubmissionTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(objStruct.iSubmissionTime));
                    objTrade.UpdateTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(objStruct.iUpdateTime));
                    objTrade.Remark = objStruct.sRemark;
                    objTrade.Brokerage = Convert.ToDouble(objStruct.fBrokerage.ToString());
                    WELTEVIA.APP.DataHolder.clsSpotSymbolHolder objSpotSymbol = clsCommon.GetSpotSymbolRecord(objStruct.iSymbolID);
                    // Without a symbol record the trade gets no expiry date and no confirmation,
                    // but it is still stored.
                    if (objSpotSymbol != null)
                    {
                        objTrade.ExpireDate = clsCommon.GetSpotSymbolValueDateOrExpireDate(objSpotSymbol);
                        clsLotDescription objLot = WELTEVIA.APP.Classes.clsNetPositionManager.GetLotDescriptionBySymbol(objSpotSymbol.Symbol);
                        if (objLot != null)
                        {
                            // The quantity text is lot size times lots: a lot size of 100 and iQty
                            // of 3 give "300". It is followed by the lot unit, the first word of
                            // the symbol description and the buy/sell text.
                            string strQty = (Convert.ToDouble(objLot.LotSize.ToString()) * Convert.ToDouble(objStruct.iQty)).ToString();
                            SpeackTrade(strQty + " " + objLot.LotSizeUnit + ", " + objSpotSymbol.Desc.Split(' ')[0] + " " + clsLIBFunction.GetBuyOrSellFull(objStruct.cBuyOrSell), objTrade);
                        }
                    }
                    // TryAdd leaves in place any entry stored meanwhile under the same order
                    // number, and the event still fires.
                    WELTEVIA.APP.Classes.clsStatic.cDictTradeBook.TryAdd(objStruct.ulOrderNo, objTrade);
                    WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseTradeEntryChanged(objStruct.ulOrderNo);
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
            if (objTrade != null)
            {
                UpdateOrderWithTrade(objTrade);
            }
        }

        /// <summary>
        /// A trade means its order is executed. An existing order takes the trade's quantity,
        /// price, time, type and remark and becomes Executed. When no order exists yet, one is
        /// built from the trade and stored, and then the locally placed row under the fixed key is
        /// removed, as OrderEntryResponse does for a new order. Either way OrderEntryChanged is
        /// raised for the order number.
        /// </summary>
        private void UpdateOrderWithTrade(WELTEVIA.APP.DataHolder.clsTradeEntryHolder objTrade)
        {
            try
            {
                WELTEVIA.APP.DataHolder.clsOrderEntryHolder objOrder;

                WELTEVIA.APP.DataHolder.clsSpotSymbolHolder objSpotSymHolder = clsCommon.GetSpotSymbolRecord(objTrade.Symbol);

                if (WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.TryGetValue(objTrade.OrderNo, out objOrder))
                {
                    objOrder.Qty = objTrade.Qty;
                    objOrder.Price = objTrade.Price;
                    objOrder.UpdateTime = objTrade.UpdateTime;
                    objOrder.Status = "Executed";
                    objOrder.OrderType = objTrade.OrderType;
                    objOrder.Remark = objTrade.Remark;
                    WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.AddOrUpdate(objTrade.OrderNo, objOrder, (key, value) =>
                    {
                        value.Qty = objOrder.Qty;
                        value.Price = objOrder.Price;
                        value.UpdateTime = objOrder.UpdateTime;
                        value.Status = objOrder.Status;
                        value.OrderType = objOrder.OrderType;
                        value.Remark = objOrder.Remark;
                        return value;
                    });
                    WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseOrderEntryChanged(objTrade.OrderNo);
                    // Returning here skips RemovePlacedOrder, so only an order number new to the
                    // book clears the locally placed row.
                    return;
                }
                objOrder = new WELTEVIA.APP.DataHolder.clsOrderEntryHolder() { OrderNo = objTrade.OrderNo, Symbol = objTrade.Symbol, Qty = objTrade.Qty, Price = objTrade.Price, UpdateTime = objTrade.UpdateTime, Status = "Executed", OrderType = objTrade.OrderType, BuyOrSell = objTrade.BuyOrSell, SubmissionTime = objTrade.SubmissionTime, Remark = objTrade.Remark, Reason = "", ExpireDate = objTrade.ExpireDate };

                WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.AddOrUpdate(objTrade.OrderNo, objOrder, (key, value) =>
                {
                    value = objOrder;
                    return value;
                });
                WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseOrderEntryChanged(objTrade.OrderNo);
                RemovePlacedOrder();


            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Handles new and updated orders by order number. A known order is updated only while its
        /// status is not Executed, so a late order message cannot overwrite the state a trade has
        /// set. An empty remark or a zero reason code keeps the stored value. A new order number
        /// creates a full order record, raises OrderEntryChanged and clears the locally placed row
        /// through RemovePlacedOrder.
        /// </summary>
        private void OrderEntryResponse(object obj)
        {
            try
            {

                GCHandle gch = GCHandle.Alloc((byte[])obj, GCHandleType.Pinned);
                OrderEntryResponse objStruct = (OrderEntryResponse)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(OrderEntryResponse));
                gch.Free();

                WELTEVIA.APP.DataHolder.clsOrderEntryHolder objOrder;
                if (WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.TryGetValue(objStruct.ulOrderNo, out objOrder))
                {
                    if (objOrder.Status != "Executed")
                    {
                        objOrder.Qty = objStruct.iQty;
                        objOrder.Price = Convert.ToDouble(objStruct.fPrice.ToString());
                        objOrder.UpdateTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(objStruct.iUpdateTime));
                        objOrder.Status = clsLIBFunction.GetOrderAndTradeStatusFull(objStruct.cStatus);
                        if (objStruct.sRemark.ToString() != "")
                            objOrder.Remark = objStruct.sRemark.ToString();
                        if (objStruct.shReasonCode != 0)
                            objOrder.Reason = clsLIBFunction.GetErrorOrResonMessage(objStruct.shReasonCode);
                        WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.AddOrUpdate(objStruct.ulOrderNo, objOrder, (key, val) =>
                        {
                            val.Qty = objOrder.Qty;
                            val.Price = objOrder.Price;
                            val.UpdateTime = objOrder.UpdateTime;
                            val.Status = objOrder.Status;
                            val.Remark = objOrder.Remark.ToString();
                            val.Reason = objOrder.Reason;
                            return val;
                        });
                        WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseOrderEntryChanged(objStruct.ulOrderNo);
                    }
                }
                else
                {


                    // The expiry date comes from the symbol and the submission time, not from a
                    // field of the order message.
                    objOrder = new WELTEVIA.APP.DataHolder.clsOrderEntryHolder() { OrderNo = objStruct.ulOrderNo, Symbol = clsCommon.GetSpotSymbolName(objStruct.iSymbolID), Qty = objStruct.iQty, Price = Convert.ToDouble(objStruct.fPrice.ToString()), UpdateTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(objStruct.iUpdateTime)), Status = clsLIBFunction.GetOrderAndTradeStatusFull(objStruct.cStatus), OrderType = clsLIBFunction.GetOrderTypeFull(objStruct.cOrderType), BuyOrSell = clsLIBFunction.GetBuyOrSellFull(objStruct.cBuyOrSell), SubmissionTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(objStruct.iSubmissionTime)), Remark = objStruct.sRemark, Reason = clsLIBFunction.GetErrorOrResonMessage(objStruct.shReasonCode), ExpireDate = clsCommon.GetSpotSymbolValueDateOrExpireDate(objStruct.iSymbolID, clsLIBFunction.SecondToDateTime(objStruct.iSubmissionTime)) };
                    WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.AddOrUpdate(objStruct.ulOrderNo, objOrder, (key, val) =>
                    {
                        val = objOrder;
                        return val;
                    });
                    WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseOrderEntryChanged(objStruct.ulOrderNo);
                    RemovePlacedOrder();
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Shows a just-submitted order at once. A "Placed" row with local times is stored under
        /// the fixed order key 999999999999999, and a Java thread starts OrderPlacedWaitTask to
        /// watch it. RemovePlacedOrder removes the row when OrderEntryResponse or
        /// UpdateOrderWithTrade adds a new order number. Placing a second order before the first is
        /// answered overwrites the same row and starts a second watcher.
        /// </summary>
        private void ObjEvent_OnOrderPlaced(OrderEntry objStruct)
        {
            try
            {

                WELTEVIA.APP.DataHolder.clsOrderEntryHolder objOrder = new WELTEVIA.APP.DataHolder.clsOrderEntryHolder()
                {
                    OrderNo = 999999999999999,
                    Symbol = clsCommon.GetSpotSymbolName(objStruct.iSymbolID),
                    Qty = objStruct.iQty,
                    Price = Convert.ToDouble(objStruct.fPrice.ToString()),
                    UpdateTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(MySystemTime.DateTime),
                    Status = "Placed",
                    OrderType = clsLIBFunction.GetOrderTypeFull(objStruct.cOrderType),
                    BuyOrSell = clsLIBFunction.GetBuyOrSellFull(objStruct.cBuyOrSell),
                    SubmissionTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(MySystemTime.DateTime),
                    Remark = objStruct.sRemark,
                    Reason = clsLIBFunction.GetErrorOrResonMessage(0),
                    ExpireDate = clsCommon.GetSpotSymbolValueDateOrExpireDate(objStruct.iSymbolID, MySystemTime.DateTime)
                };
                // A single shared key means only one unanswered order row can exist; the update
                // function simply swaps in the new object.
                WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.AddOrUpdate(999999999999999, objOrder, (key, val) =>
                {
                    val = objOrder;
                    return val;
                });
                WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseOrderEntryChanged(999999999999999);
                // A plain thread is used rather than the socket drain, because the watcher sleeps
                // in a loop for several seconds.
                Java.Lang.Thread objThread = new Java.Lang.Thread(() => OrderPlacedWaitTask());
                objThread.Start();
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Removes the fixed-key row if it is present, and only then raises TradeEntryRemoved with
        /// that key. If the row is already gone nothing is raised, so repeated calls are harmless.
        /// The row's removal also ends any OrderPlacedWaitTask loop.
        /// </summary>
        private void RemovePlacedOrder()
        {
            WELTEVIA.APP.DataHolder.clsOrderEntryHolder objOrder;

            if (WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.TryRemove(999999999999999, out objOrder))
            {
                WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseTradeEntryRemoved(999999999999999);
            }
        }

        /// <summary>
        /// Polls every 100 ms while the fixed-key row exists. Once more than 6 seconds have passed
        /// since its SubmissionTime, it sends one ReLoadOrderEntry, only if the socket is
        /// connected, and sleeps 4 seconds. If the row still exists after more than 11 seconds, it
        /// removes the row, marks the TCP state as Error and closes the connection through the main
        /// activity. Example: submitted at 10:00:00, reload at about 10:00:06.1, wake at
        /// 10:00:10.1, removal and close at about 10:00:11.1.
        /// </summary>
        private void OrderPlacedWaitTask()
        {
            try
            {
                // Makes the reload request go out once per watcher. After it is set, only the
                // 11-second branch can act.
                bool IsTimeOut = false;
                while (WELTEVIA.APP.Classes.clsStatic.cDictOrderBook.ContainsKey(999999999999999))
                {
                    if (clsStatic.cDictOrderBook.TryGetValue(999999999999999, out WELTEVIA.APP.DataHolder.clsOrderEntryHolder objOrderBook))
                    {
                        // Both the 6- and 11-second checks count from SubmissionTime, parsed back
                        // from its stored string and compared with MySystemTime.DateTime, the
                        // clock that set it when the order was placed.
                        if ((Classes.MySystemTime.DateTime - Convert.ToDateTime(objOrderBook.SubmissionTime)).TotalSeconds > 6 && IsTimeOut == false)
                        {
                            IsTimeOut = true;
                            WELTEVIAStruct.StructureDataType.ReLoadOrderEntry objSet = new WELTEVIAStruct.StructureDataType.ReLoadOrderEntry();
                            objSet.structMessageHeader.shMessageSize = (ushort)Marshal.SizeOf(objSet);
                            objSet.structMessageHeader.shMessageCode = (ushort)enumMessageCode.ReLoadOrderEntry;
                            // The reload asks from the submission time, turned back into seconds
                            // from the stored string.
                            objSet.iOrderUpdateTime = clsLIBFunction.DateTimeToSecond(Convert.ToDateTime(objOrderBook.SubmissionTime));
                            if (WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpState.wSocket != null && WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpState.wSocket.Connected)
                                WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpSocket.Send(objSet, WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpState);
                            // Gives the server about four seconds to answer before checking again.
                            // With the 100 ms pause below, the next check comes about 10.1 seconds
                            // after submission.
                            Java.Lang.Thread.Sleep(4000);
                        }
                        else
                        {
                            if ((Classes.MySystemTime.DateTime - Convert.ToDateTime(objOrderBook.SubmissionTime)).TotalSeconds > 11 && IsTimeOut == true)
                            {
                                RemovePlacedOrder();
                                WELTEVIAGlobalObject.clsConnectionStatus.SetTcpSocketState(clsNetworkInfo.enumTCPState.Error);
                                WELTEVIA.APP.Classes.clsStatic.contextMainActivity.CloseConnection();
                            }
                        }
                    }
                    // Polling interval; a reply that removes the row is noticed within about 100
                    // ms.
                    Java.Lang.Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }



        /// <summary>
        /// Applies one live rate, but only while logged in and only for symbol IDs present in
        /// cDictSpotSymbolNew; other rates are dropped. A symbol seen before has its stored holder
        /// updated in place, and a new symbol gets a holder built from the rate and the symbol
        /// record. ReadPoint then publishes the holder. DayChg is last minus previous close with up
        /// to two decimals: last 1850.5 and close 1848.25 give "2.25", and last 1850.337 with close
        /// 1848 gives "2.34".
        /// </summary>
        public void BroadcastReceived(byte[] bReceivePacket)
        {
            try
            {
                if (WELTEVIAGlobalObject.clsLIBGlobalVar.CurLoginStateVar == WELTEVIAGlobalObject.clsNetworkInfo.enumLoginState.Connected)
                {
                    GCHandle gch = GCHandle.Alloc(bReceivePacket, GCHandleType.Pinned);
                    LiveRate objStruct = (LiveRate)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(LiveRate));
                    gch.Free();
                    if (WELTEVIA.APP.Classes.clsStatic.cDictSpotSymbolNew.ContainsKey(objStruct.iSymbolID))
                    {
                        WELTEVIACommonLIB.DataHolder.clsLiveRateHolder objNew;
                        if (WELTEVIA.APP.Classes.clsStatic.cDictSymbolWithLiveRate.TryGetValue(objStruct.iSymbolID, out objNew))
                        {
                            // The stored holder is also passed as the add value, so the update
                            // function receives that instance and changes its fields in place. The
                            // comparisons skip writes for unchanged values, while Time is
                            // rewritten on every rate.
                            WELTEVIA.APP.Classes.clsStatic.cDictSymbolWithLiveRate.AddOrUpdate(objStruct.iSymbolID, objNew, (key, val) =>
                            {
                                if (val.DayChg != (Convert.ToDouble(objStruct.fLast.ToString()) - Convert.ToDouble(objStruct.fClose.ToString())).ToString("0.##"))
                                {
                                    val.DayChg = (Convert.ToDouble(objStruct.fLast.ToString()) - Convert.ToDouble(objStruct.fClose.ToString())).ToString("0.##");
                                }
                                if (val.LastPrice != objStruct.fLast.ToString())
                                {
                                    val.LastPrice = objStruct.fLast.ToString();
                                }
                                if (val.AskPrice != objStruct.fAsk.ToString())
                                {
                                    val.AskPrice = objStruct.fAsk.ToString();
                                }
                                if (val.BidPrice != objStruct.fBid.ToString())
                                {
                                    val.BidPrice = objStruct.fBid.ToString();
                                }
                                if (val.High != objStruct.fHigh.ToString())
                                {
                                    val.High = objStruct.fHigh.ToString();
                                }
                                if (val.Low != objStruct.fLow.ToString())
                                {
                                    val.Low = objStruct.fLow.ToString();
                                }
                                if (val.Open != objStruct.fOpen.ToString())
                                {
                                    val.Open = objStruct.fOpen.ToString();
                                }
                                if (val.PdClose != objStruct.fClose.ToString())
                                {
                                    val.PdClose = objStruct.fClose.ToString();
                                }
                                val.Time = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(objStruct.iTime));
                                return val;
                            });
                        }
                        else
                        {
                            WELTEVIA.APP.DataHolder.clsSpotSymbolHolder objSymbol;
                            if (WELTEVIA.APP.Classes.clsStatic.cDictSpotSymbolNew.TryGetValue(objStruct.iSymbolID, out objSymbol))
                            {
                                objNew = new WELTEVIACommonLIB.DataHolder.clsLiveRateHolder();
                                objNew.SymbolID = objStruct.iSymbolID;
                                objNew.DayChg = (Convert.ToDouble(objStruct.fLast.ToString()) - Convert.ToDouble(objStruct.fClose.ToString())).ToString("0.##");
                                objNew.LastPrice = objStruct.fLast.ToString();
                                objNew.AskPrice = objStruct.fAsk.ToString();
                                objNew.BidPrice = objStruct.fBid.ToString();
                                objNew.High = objStruct.fHigh.ToString();
                                objNew.Low = objStruct.fLow.ToString();
                                objNew.Open = objStruct.fOpen.ToString();
                                objNew.PdClose = objStruct.fClose.ToString();
                                objNew.Time = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(objStruct.iTime));
                                objNew.Symbol = objSymbol.Symbol;
                                objNew.Name = objSymbol.Desc;
                                // The symbol keeps ExpireDate as a formatted string, so it is
                                // parsed back, reformatted and upper-cased here.
                                objNew.ExpireDate = clsLIBFunction.DateFormat_dd_MMM_yyyy(Convert.ToDateTime(objSymbol.ExpireDate)).ToUpper();
                                // The dictionary stores what JsonClone.CloneObject returns for
                                // objNew, not objNew itself; ReadPoint below is handed objNew.
                                WELTEVIA.APP.Classes.clsStatic.cDictSymbolWithLiveRate.TryAdd(objNew.SymbolID, (WELTEVIACommonLIB.DataHolder.clsLiveRateHolder)WELTEVIAGlobalObject.JsonClone.CloneObject(objNew));
                                Android.Util.Log.Info("WELTEVIA", objNew.Symbol + "   " + objNew.Time);

                            }
                        }

                        // Runs after either branch, so listeners hear every accepted rate, whether
                        // first or repeated.
                        ReadPoint(objNew, true);
                    }
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }



        /// <summary>
        /// Replays stored rates on request. Symbol ID 0 republishes every stored holder, any other
        /// ID only that symbol's holder, and an unknown ID does nothing.
        /// </summary>
        private void ObjEvent_OnReadPoint(uint iSymbolID)
        {
            if (iSymbolID == 0)
            {
                foreach (var val in WELTEVIA.APP.Classes.clsStatic.cDictSymbolWithLiveRate.Values)
                {
                    ReadPoint(val, false);
                }
            }
            else
            {
                WELTEVIACommonLIB.DataHolder.clsLiveRateHolder objNew;
                if (WELTEVIA.APP.Classes.clsStatic.cDictSymbolWithLiveRate.TryGetValue(iSymbolID, out objNew))
                {
                    ReadPoint(objNew, false);
                }
            }
        }

        /// <summary>
        /// Raises BroadCastReceived with the holder and, for symbols with an entry in
        /// cDictNetPositionAll, recomputes net positions. It runs on the calling thread; only the
        /// net position event is posted to clsStatic.mHandler.
        /// </summary>
        private void ReadPoint(WELTEVIACommonLIB.DataHolder.clsLiveRateHolder objLiveRate, bool isNew)
        {
            WELTEVIA.APP.Classes.clsEventObjects.objEvent.RaiseBroadCastReceived(objLiveRate);

            if (WELTEVIA.APP.Classes.clsStatic.cDictNetPositionAll.ContainsKey(objLiveRate.Symbol))
            {
                RaiseLiveNetPositionEvent(objLiveRate.Symbol);
            }
        }

        /// <summary>
        /// Recomputes the symbol's position against the new rate in all three net position
        /// dictionaries, passing true only for the all-days one. OnNetPositionChanged is then
        /// raised through clsStatic.mHandler, like the other UI work in this class.
        /// </summary>
        private void RaiseLiveNetPositionEvent(string sSymbol)
        {

            WELTEVIA.APP.Classes.clsNetPositionManager.LiveRateNetPosition(sSymbol, clsStatic.cDictNetPositionAll, true);
            WELTEVIA.APP.Classes.clsNetPositionManager.LiveRateNetPosition(sSymbol, clsStatic.cDictNetPositionToday, false);
            WELTEVIA.APP.Classes.clsNetPositionManager.LiveRateNetPosition(sSymbol, clsStatic.cDictNetPositionPrev, false);
            clsStatic.mHandler.Post(new Java.Lang.Runnable(() => clsEventObjects.objEvent.RaiseOnNetPositionChanged(sSymbol)));
        }

        /// <summary>
        /// Enable closes the reconnection dialog and disable shows it. Both only post work, so they
        /// can be raised from any thread.
        /// </summary>
        private void ObjEvents_OnEnableApplication()
        {
            DissmissReconnectiong();
        }

        private void ObjEvents_OnDisableApplication()
        {
            ShowReconnectionDialog();
        }

        /// <summary>
        /// Shows a non-cancelable progress dialog of 320 by 100 density-independent pixels; at
        /// density 2.0 that is 640 by 200 pixels. pd is checked and set inside the posted runnable,
        /// so a second call while one is shown returns early.
        /// </summary>
        private void ShowReconnectionDialog()
        {
            Log.Info("WELTEVIA", "***ShowReconnectionDialog");
            Java.Lang.Runnable m_handlerTask = new Java.Lang.Runnable(() =>
            {
                try
                {
                    if (pd != null)
                        return;
                    pd = new AppCompatDialog(this, Resource.Style.Theme_CustomAlert);
                    pd.SetContentView(Resource.Layout.progress_dialog);
                    pd.Window.SetLayout((int)(320 * Resources.DisplayMetrics.Density), (int)(100 * Resources.DisplayMetrics.Density));
                    pd.SetCancelable(false);
                    pd.Show();
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                }
            });
            clsStatic.mHandler.Post(m_handlerTask);
        }

        /// <summary>
        /// Dismisses and clears pd on the handler thread, the same thread that sets it, so a later
        /// disable shows a fresh dialog. With nothing shown, it does nothing.
        /// </summary>
        private void DissmissReconnectiong()
        {
            Log.Info("WELTEVIA", "***DissmissReconnectiong");
            Java.Lang.Runnable m_handlerTask = new Java.Lang.Runnable(() =>
            {
                if (pd != null)
                {
                    pd.Dismiss();
                    pd = null;
                }
            });
            clsStatic.mHandler.Post(m_handlerTask);
        }

        /// <summary>
        /// Each drawer item opens an activity, a dialog or an external link, or shows a "coming
        /// soon" toast; an item ID not listed does nothing. Afterwards the item is made
        /// non-checkable so it does not stay highlighted, and the drawer closes.
        /// </summary>
        private void NavigationView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            try
            {
                string msg = "The feature is coming soon.";
                switch (e.MenuItem.ItemId)
                {
                    case Resource.Id.nav_news:
                        StartActivity(new Intent(this, typeof(NewsActivity)));
                        break;
                    case Resource.Id.nav_change_password:
                        ShowChangePasswordDialog();
                        break;
                    case Resource.Id.nav_contact_usWeb:
                        ShowContactUsDialog();
                        break;
                    case Resource.Id.nav_abtus:
                        StartActivity(new Intent(this, typeof(AboutUsActivity)));
                        break;
                    case Resource.Id.nav_settings:
                        StartActivity(new Intent(this, typeof(SettingsActivity)));
                        break;
                    case Resource.Id.nav_logoff:
                        LoggOff();
                        break;
                    case Resource.Id.nav_deposit:
                    case Resource.Id.nav_profile:
                    case Resource.Id.nav_withdarw:
                    case Resource.Id.nav_UserGuidLines:
                        Toast.MakeText(this, msg, ToastLength.Short).Show();
                        break;
                    case Resource.Id.nav_vdcWeb:
                        OpenUrl();
                        break;
                    case Resource.Id.nav_error:
                        ReportAnError();
                        break;
                    case Resource.Id.nav_rateUs:
                        // Opens an external store page through ActionView. If no app can handle
                        // it, StartActivity throws and the outer catch logs it.
                        Intent webIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=weltevia.app.djplspot"));
                        this.StartActivity(webIntent);
                        break;
                }

                e.MenuItem.SetCheckable(false);
                drawerLayout.CloseDrawers();
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        private void NavigationView_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Emails recent application logs from a background Java thread. The message carries the
        /// user ID and name and attaches at most the three most recently written files from the
        /// ApplicationLog folder under LogFileDirPath. It is sent over SMTP with the configured
        /// server and account. The first toast shows at once; the success and failure toasts are
        /// posted to clsStatic.mHandler because a toast cannot be shown from a thread without a
        /// looper.
        /// </summary>
        private void ReportAnError()
        {
            Toast.MakeText(this, "Sending report.", ToastLength.Long).Show();
            Java.Lang.Thread mThread = new Java.Lang.Thread(() =>
            {
                try
                {
                    var message = new MimeMessage();
                    message.From.Add(new MailboxAddress(clsStatic.sSpotEmailDisplayNameFrom, clsStatic.sSpotEmailFrom));
                    message.To.Add(new MailboxAddress(clsStatic.sSpotEmailDisplayNameTo, clsStatic.sSpotEmailTo));
                    message.Subject = "Error From Android Client ID :: " + clsStatic.iUserID.ToString();
                    var builder = new BodyBuilder();
                    builder.TextBody = @"Error From Client ID :: " + clsStatic.iUserID + "    Name ::  " + clsStatic.objLogonResponseClient.sName;                    
                    var directory = new DirectoryInfo(System.IO.Path.Combine(WELTEVIAGlobalObject.clsLIBGlobalVar.LogFileDirPath, "ApplicationLog"));
                    // Sorting newest first by LastWriteTime is what makes the three-file cap keep
                    // the latest logs; with five files, the three newest are attached.
                    var files = directory.GetFiles().OrderByDescending(p => p.LastWriteTime).ToArray();
                    string sFiles = "";
                    for (int i = 0; i < files.Length; i++)
                    {
                        if (i >= 3) break;
                        // A file that has disappeared since the listing is skipped, but it still
                        // uses one of the three slots because the counter advances anyway.
                        if (System.IO.File.Exists(files[i].FullName))
                        {
                            sFiles += files[i].Name + "\n";
                            builder.Attachments.Add(files[i].FullName);
                        }
                    }
                    message.Body = builder.ToMessageBody();
                    using (var client = new SmtpClient())
                    {
                        // SecureSocketOptions.Auto lets MailKit choose between TLS and STARTTLS
                        // according to the port and what the server offers.
                        client.Connect(clsStatic.sSpotEmailServerFrom, 0, MailKit.Security.SecureSocketOptions.Auto);
                        client.Authenticate(clsStatic.sSpotEmailFrom, clsStatic.sSpotEmailPasswordFrom);                        
                        client.Send(message);
                        client.Disconnect(true);
                    }
                    var m_handlerTask = new Java.Lang.Runnable(() =>
                    {
                        Toast.MakeText(this, "Report sent.", ToastLength.Long).Show();
                    });
                    clsStatic.mHandler.Post(m_handlerTask);
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                    clsStatic.mHandler.Post(new Java.Lang.Runnable(() => Toast.MakeText(this, "Unable to send report.", ToastLength.Long).Show()));
                }
            });
            mThread.Start();
        }

        /// <summary>
        /// Opens the fixed web page in whichever app handles ActionView; failures, including having
        /// no such app, are logged.
        /// </summary>
        private void OpenUrl()
        {
            try
            {
                Intent webIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://www.tradingsoftware.example"));
                this.StartActivity(webIntent);
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Inflates the contact layout and wires its buttons to mail, phone and web-link intents.
        /// Each click handler catches its own errors, so a device without a matching app logs the
        /// failure instead of crashing. The context comes from clsStatic.contextMDIActivity, which
        /// OnCreate sets.
        /// </summary>
        private void ShowContactUsDialog()
        {
            try
            {
                var view = LayoutInflater.From(clsStatic.contextMDIActivity).Inflate(Resource.Layout.dialog_contactus, null, false);
                var dialog = new MaterialAlertDialogBuilder(clsStatic.contextMDIActivity).Create();
                dialog.SetTitle("Contact Information");
                dialog.SetView(view);
                dialog.SetContentView(Resource.Layout.dialog_contactus);
                var emailBtn = view.FindViewById<Button>(Resource.Id.mailBtn1);
                emailBtn.Click += (s, arg) =>
                {
                    try
                    {
                        Intent webIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("mailto:info@bulliondesk.example"));
                        this.StartActivity(webIntent);
                    }
                    catch (Exception ex)
                    {
                        WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                    }
                };
                var emailBtn2 = view.FindViewById<Button>(Resource.Id.mailBtn2);
                emailBtn2.Click += (s, arg) =>
                {
                    try
                    {
                        Intent webIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("mailto:orders@bulliondesk.example"));
                        this.StartActivity(webIntent);
                    }
                    catch (Exception ex)
                    {
                        WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                    }
                };
                var contactNo1 = view.FindViewById<Button>(Resource.Id.contactBtn1);
                contactNo1.Click += (s, arg) =>
                {
                    try
                    {
                        Intent webIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("tel:+15550100001"));
                        this.StartActivity(webIntent);
                    }
                    catch (Exception ex)
                    {
                        WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                    }
                };
                var contactNo2 = view.FindViewById<Button>(Resource.Id.contactBtn2);
                contactNo2.Click += (s, arg) =>
                {
                    try
                    {
                        Intent webIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("tel:+15550100002"));
                        this.StartActivity(webIntent);
                    }
                    catch (Exception ex)
                    {
                        WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                    }
                };
                var contactNo3 = view.FindViewById<Button>(Resource.Id.contactBtn3);
                contactNo3.Click += (s, arg) =>
                {
                    try
                    {
                        Intent webIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("tel:+15550100003"));
                        this.StartActivity(webIntent);
                    }
                    catch (Exception ex)
                    {
                        WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                    }
                };
                var whatsApp = view.FindViewById<Button>(Resource.Id.whatsAppBtn);
                whatsApp.Click += (s, arg) =>
                {
                    try
                    {                        
                        // The phone number comes from a clsStatic setting, and the text parameter
                        // pre-fills a short greeting.
                        Intent webIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://api.whatsapp.com/send?phone=" + clsStatic.sWhatsAppNo + "&text=Hi"));
                        this.StartActivity(webIntent);
                    }
                    catch (Exception ex)
                    {
                        WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                    }
                };
                dialog.Show();

            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure: old empty, new empty,
        /// confirm empty, old not equal to the stored password, new not equal to confirm, new
        /// shorter than 4 characters. All checks use trimmed text, so "  abcd  " counts as "abcd"
        /// and "abc" fails the length rule. If every check passes and the socket is connected, the
        /// password is kept in newPasswordStr and sent, and the dialog closes. The stored password
        /// changes only when ChangePasswordNotificationEndUser gets a success reply.
        /// </summary>
        private void ShowChangePasswordDialog()
        {
            try
            {
                var view = LayoutInflater.From(this).Inflate(Resource.Layout.dialog_change_password, null, false);
                var dialog = new MaterialAlertDialogBuilder(this).Create();
                dialog.SetView(view);
                dialog.SetContentView(Resource.Layout.dialog_change_password);
                dialog.SetTitle("Change Password");
                dialog.SetCancelable(true);
                Button btnChangePassword = view.FindViewById<Button>(Resource.Id.btnChangePassword);
                EditText txtOldChangePassword = view.FindViewById<EditText>(Resource.Id.txtOldChangePassword);
                EditText txtNewChangePassword = view.FindViewById<EditText>(Resource.Id.txtNewChangePassword);
                EditText txtConfirmChangePassword = view.FindViewById<EditText>(Resource.Id.txtConfirmChangePassword);
                btnChangePassword.Click += (s, arg) =>
                {
                    try
                    {
                        txtNewChangePassword.Error = null;
                        txtConfirmChangePassword.Error = null;
                        View focusView = null;
                        if (string.IsNullOrEmpty(txtOldChangePassword.Text.Trim()))
                        {
                            txtOldChangePassword.Error = GetString(Resource.String.requiredfield);
                            focusView = txtOldChangePassword;
                        }
                        else if (string.IsNullOrEmpty(txtNewChangePassword.Text.Trim()))
                        {
                            txtNewChangePassword.Error = GetString(Resource.String.requiredfield);
                            focusView = txtNewChangePassword;
                        }
                        else if (string.IsNullOrEmpty(txtConfirmChangePassword.Text.Trim()))
                        {
                            txtConfirmChangePassword.Error = GetString(Resource.String.requiredfield);
                            if (focusView == null) focusView = txtConfirmChangePassword;
                        }
                        else if (txtOldChangePassword.Text.Trim() != clsStatic.sPassword)
                        {
                            txtOldChangePassword.Error = GetString(Resource.String.errorccurrntpwd);
                            if (focusView == null) focusView = txtOldChangePassword;
                        }
                        else if (txtNewChangePassword.Text.Trim() != txtConfirmChangePassword.Text.Trim())
                        {
                            txtConfirmChangePassword.Error = GetString(Resource.String.errorccptpwd);
                            if (focusView == null) focusView = txtConfirmChangePassword;
                        }
                        else if (txtNewChangePassword.Text.Trim().Length < 4)
                        {
                            txtNewChangePassword.Error = GetString(Resource.String.errorpwdwrng);
                            if (focusView == null) focusView = txtNewChangePassword;
                        }
                        // A set focusView means a check failed; that field takes focus and nothing
                        // is sent.
                        if (focusView != null)
                        {
                            focusView.RequestFocus();
                            return;
                        }
                        if (true)
                        {                            
                            if (WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpState.wSocket != null && WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpState.wSocket.Connected)
                            {
                                var mHandler = new Java.Lang.Runnable(() =>
                                {
                                    Toast.MakeText(this, "Changing password. Please wait...", ToastLength.Long).Show();
                                });
                                clsStatic.mHandler.Post(mHandler);
                                // Stored before sending, so the reply handler finds the value even
                                // if the reply arrives quickly.
                                newPasswordStr = txtNewChangePassword.Text.Trim();
                                // Only the new password travels, as dynamic text; the old one was
                                // checked locally against clsStatic.sPassword and is not sent.
                                clsStructOperation.SendDynamicDataStringMessage((ushort)WELTEVIACommonLIB.UtilityClass.MESSAGECODE.USER_PASSWORD_RESET, txtNewChangePassword.Text.Trim(), WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpState);
                                dialog.Dismiss();
                            }
                            else
                            {
                                clsCommon.ShowOKMessageBox(this, "Error Message", "Unable to save data. Server is disconnected.");
                            }


                        }
                    }
                    catch (Exception ex)
                    {
                        WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                    }
                };

                dialog.Show();

            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// The reply's dynamic part is text. A value of 1 makes newPasswordStr the stored password,
        /// saves the credentials and shows a success toast; any other number shows a failure toast.
        /// This work is posted to clsStatic.mHandler.
        /// </summary>
        private void ChangePasswordNotificationEndUser(byte[] bReceivePacket)
        {
            {
                try
                {
                    string strUserString = clsStructOperation.GetDynamicDataString(bReceivePacket);

                    Java.Lang.Runnable mHandlerTask = new Java.Lang.Runnable(() =>
                    {
                        if (Convert.ToInt16(strUserString) == 1)
                        {
                            clsStatic.sPassword = newPasswordStr;
                            clsCommon.SaveCredential();
                            Toast.MakeText(this, "Password successfully changed.", ToastLength.Long).Show();
                        }
                        else
                        {
                            Toast.MakeText(this, "Unable to change password. Please try again.", ToastLength.Long).Show();
                        }
                    });
                    clsStatic.mHandler.Post(mHandlerTask);
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                }
            }
        }
    }
}

/*
 * Launcher activity that checks for a usable network, wires the app-wide event object and TCP
 * socket callbacks, loads saved credentials, seeds default data files into app storage and then
 * opens the website activity. Navigation is driven by events: login success starts the splash
 * screen, the keepalive loop and the initial downloads; splash completion opens the MDI activity;
 * logout, dual login and kill messages tear down the connection and reset the shared session state
 * held in clsStatic and clsLIBGlobalVar. Socket messages are dispatched here: session-control
 * codes are handled directly, net position and surveillance downloads are merged into shared
 * collections, and any other code is re-raised as an event. Two nested background tasks keep the
 * link alive: KeepAliveTask pings and counts elapsed time, and ReconnectionTask reconnects and
 * sends a relogon request.
 */
using Android;
using Android.App;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Android.OS;
using Android.Util;
using WELTEVIA.APP.Classes;
using WELTEVIACommonLIB;
using WELTEVIACommonLIB.Network;
using WELTEVIAGlobalObject;
using WELTEVIAStruct;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using Android.Content;
using Xamarin.Essentials;
using Xamarin.Google.Android.Material.Internal;
using Android.Text;
using WELTEVIA.APP.DataHolder;
using Java.IO;
using WELTEVIACommonLIB.DataHolder;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using static WELTEVIAStruct.StructureDataType;
using Android.Net;
using Android.Widget;

namespace WELTEVIA.APP.Activity
{
    /// <summary>
    /// Owns the socket and session lifecycle for the whole app, and stays alive underneath the
    /// activities it starts.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme_NoActionBar", MainLauncher = true)]
    public class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// Header-only ping packet, rebuilt by StartKeepAliveThread and sent by KeepAliveTask; it
        /// is null until StartKeepAliveThread first runs.
        /// </summary>
        public byte[] bKeepAlivePacketEndUser;
        ISharedPreferences preferences;
        /// <summary>
        /// At most one keepalive loop should run; StartKeepAliveThread replaces this only when it
        /// is null or has completed.
        /// </summary>
        KeepAliveTask tskKeepAlive;
        /// <summary>
        /// Guarded like tskKeepAlive, so repeated reconnect requests never start overlapping
        /// reconnection attempts.
        /// </summary>
        ReconnectionTask tskReconnection;

        /// <summary>
        /// Any exception during setup is logged, and every step after the failing one is skipped.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            try
            {
                // Forces en-US on the UI thread so that conversions done here, such as
                // Convert.ToUInt32 on the stored user id, do not depend on the device locale.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Xamarin.Essentials.Platform.Init(this, bundle);
                SetContentView(Resource.Layout.activity_main);

                // Stored first because the runnables, event handlers and file seeding below all
                // use this static context.
                clsStatic.contextMainActivity = this;

                // GetNetworkCapabilities yields null when there is no active network, which the
                // null check below treats as offline.
                ConnectivityManager CM = (ConnectivityManager)GetSystemService(Android.Content.Context.ConnectivityService);
                NetworkCapabilities network = CM.GetNetworkCapabilities(CM.ActiveNetwork);
                bool isConnected = false;
                if (network != null)
                {
                    // Only these three transports count as connected; a network with none of them
                    // leaves isConnected false.
                    if (network.HasTransport(TransportType.Cellular) || network.HasTransport(TransportType.Wifi) || network.HasTransport(TransportType.Ethernet)) // Cellular = 0, Wifi = 1, Ethernet = 3
                    {
                        isConnected = true;
                    }
                }
                // Offline: the dialog's OK button calls the overridden Finish, which ends the
                // process, and the return skips all event and socket wiring below.
                if (isConnected == false)
                {
                    clsStatic.contextMainActivity.SetTheme(Resource.Style.AlertDialog_AppCompat_Light1);
                    AndroidX.AppCompat.App.AlertDialog mAlert = clsCommon.GetMessageBox(this, "Network Error", "Please check internet connection.");
                    mAlert.SetButton((int)DialogButtonType.Positive, "OK", (c, ev) =>
                    {
                        Finish();
                    });
                    mAlert.Show();
                    return;
                }

                clsCommon.FixFirstOpenOrientation(this);

                // A fresh event object is created, so every subscription below attaches to this
                // instance and not to any earlier one.
                clsEventObjects.objEvent = new clsEvents();

                // One runnable is reused both for the immediate launch below and for every later
                // OnStartWebSite event, such as the one raised after logout.
                Java.Lang.Runnable UpdateWebActivity = new(() =>
                {
                    try
                    {
                        StartActivity(new Intent(clsStatic.contextMainActivity, typeof(WebSiteActivity)));
                    }
                    catch (Exception ex)
                    {
                        clsErrorWrite.WriteLogFiles(ex);
                    }
                });

                clsEventObjects.objEvent.OnStartWebSite += new clsEvents.DelStartWebSite(delegate ()
                {
                    clsStatic.mHandler.Post(UpdateWebActivity);
                });

                // The website activity is opened at launch by posting to the shared handler rather
                // than by calling StartActivity directly.
                clsStatic.mHandler.Post(UpdateWebActivity);

                Java.Lang.Runnable UpdateLoginActivity = new(() =>
                {
                    try
                    {
                        StartActivity(new Intent(clsStatic.contextMainActivity, typeof(LoginActivity)));
                    }
                    catch (Exception ex)
                    {
                        clsErrorWrite.WriteLogFiles(ex);
                    }
                });

                clsEventObjects.objEvent.OnStartLogin += new clsEvents.DelStartLogin(delegate ()
                {
                    clsStatic.mHandler.Post(UpdateLoginActivity);
                });

                // Credentials persist in private shared preferences; the UserID, Password and
                // AdminID keys are read a few lines below.
                preferences = GetSharedPreferences("credential.xml", FileCreationMode.Private);
                Log.Info("WELTEVIA", "*************Prefrences**************");
               
                clsStatic.TypeFaceArialBold = Android.Graphics.Typeface.CreateFromAsset(Assets, "fonts/arialbd.ttf");
                clsStatic.TypeFaceArial = Android.Graphics.Typeface.CreateFromAsset(Assets, "fonts/arial.ttf");

                // A missing UserID gives "0", so the id is 0; a stored value that is not a valid
                // unsigned number throws, and the outer catch then skips the rest of setup.
                clsStatic.iUserID = Convert.ToUInt32(preferences.GetString("UserID", "0"));
                clsStatic.sPassword = preferences.GetString("Password", "");
                clsStatic.sAdminID = preferences.GetString("AdminID", "");

                // Must run before any log writing that depends on LogFileDirPath, because that
                // path is set inside this call.
                CreateFilesFromAccets();

                // The socket object is created and its two callbacks attached here; Finish
                // detaches the same handlers.
                clsLIBGlobalVar.objTcpSocket = new TCPProxy();
                clsLIBGlobalVar.objTcpSocket.OnSocketDataArrival += new DelSocketDataArrivalHandler(objTcpSocket_OnSocketDataArrival);
                clsLIBGlobalVar.objTcpSocket.OnSocketConnectionClosed += new DelSocketConnectionClosedHandler(objTcpSocket_OnSocketConnectionClosed);

                // These subscriptions link the event object to the login, keepalive, splash and
                // shutdown flow in this class; Finish removes all of them except OnFinishApp.
                clsEventObjects.objEvent.OnLogoutApp += new clsEvents.DelLogoutApp(ObjEvent_OnLogoutApp);
                clsEventObjects.objEvent.OnLoginSuccess += new clsEvents.DelLoginSuccess(ObjEvent_OnLoginSuccess);
                clsEventObjects.objEvent.OnStartKeepAliveTimer += new clsEvents.DelStartKeepAliveTimer(StartKeepAliveThread);
                clsEventObjects.objEvent.OnSplashCompleted += new clsEvents.DelSplashCompleted(ObjEvents_OnSplashCompleted);
                clsEventObjects.objEvent.OnFinishApp += new clsEvents.DelFinishApp(ObjEvent_OnFinishApp);
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Forwards permission results to Xamarin.Essentials so its pending permission requests can
        /// complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Finish is overridden to kill the process, so this event ends the whole app.
        /// </summary>
        void ObjEvent_OnFinishApp()
        {
            Finish();
        }


        /// <summary>
        /// Resets the session after a forced close: the logon response is replaced by an empty one,
        /// every cached market, order, position and news collection is cleared, symbol
        /// registrations are dropped, and the user returns to the website activity.
        /// </summary>
        void ObjEvent_OnLogout()
        {
            try
            {
                clsStatic.objLogonResponseClient = new LogonResponseClient();

                clsStatic.cDictSymbolWithLiveRate.Clear();
                clsStatic.cDictMeasurementUnit.Clear();
                clsStatic.lstLotDesc.Clear();
                clsStatic.lstBrokerage.Clear();
                clsStatic.cDictSpotSymbolNew.Clear();
                clsStatic.cDictSpotSymbol.Clear();
                clsStatic.lstSurveillance.Clear();
                clsStatic.cDictOrderBook.Clear();
                clsStatic.cDictTradeBook.Clear();
                clsStatic.cDictSymbolTradingSession.Clear();
                clsStatic.cDictNetPositionPrev.Clear();
                clsStatic.cDictNetPositionAll.Clear();
                clsStatic.cDictNetPositionToday.Clear();
                clsStatic.cDictAlertSymbol.Clear();
                clsLIBGlobalVar.cDictErrorCode.Clear();
                clsLIBGlobalVar.cDictNews.Clear();
                clsLIBGlobalVar.cDictNewsCateory.Clear();
                clsSymbolRegistration.ClearAll();
                clsStatic.IsOrderFormOpened = false;
                clsStatic.isTradingSwitchON = false;

                // With auto-login on, the credentials stay in memory so a later login can reuse
                // them; otherwise they are blanked here.
                if (!clsStatic.isAutoLogin)
                {
                    clsStatic.iUserID = 0;
                    clsStatic.sPassword = "";
                    clsStatic.sAdminID = "";
                }
                Java.Lang.Runnable UpdateActivity = new Java.Lang.Runnable(() =>
                {
                    // Raising StartWebSite posts UpdateWebActivity from OnCreate, so the website
                    // activity opens through the same path as at launch.
                    clsEventObjects.objEvent.RaiseStartWebSite();
                });
                clsStatic.mHandler.Post(UpdateActivity);

            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
            // Runs even if the reset above throws. It clears the flag synchronously, while the
            // runnable that ForciblyClosed posted earlier runs later on the handler and can set it
            // to true again.
            clsStatic.IsForceClose = false;
        }

        /// <summary>
        /// Copies each default file from the assets into the files directory only when no copy
        /// exists yet, so copies already present are kept across launches. A single try covers
        /// every file, so an exception on one file stops the files after it.
        /// </summary>
        void CreateFilesFromAccets()
        {
            try
            {
                Java.IO.File file = new Java.IO.File(this.FilesDir, "config.ini");
                // The log directory is set to internal storage here, and the ApplicationLog folder
                // is created under it when it is missing.
                clsLIBGlobalVar.LogFileDirPath = this.FilesDir.AbsolutePath;
                string path = System.IO.Path.Combine(clsLIBGlobalVar.LogFileDirPath, "ApplicationLog");
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                Log.Info("WELTEVIA", "path   1     " + file.Path + "          " + file.AbsolutePath);
                clsXmlParser objParser = new clsXmlParser();
                if (!file.Exists()) //File Not Exists
                {
                    string strFileData = objParser.ReadXMLFromAssets(this, "config.ini");//For ini
                    Log.Info("WELTEVIA", strFileData);
                    objParser.WriteXMLToFile(clsStatic.contextMainActivity, "config.ini", strFileData);//for ini
                    Log.Info("WELTEVIA", "*************Config File Created From assets**************");
                }

                // Disposes the Java file wrapper before the variable is reused for the next file
                // name.
                file.Dispose();

                //Workspace
                file = new Java.IO.File(this.FilesDir, "ws.xml");
                if (!file.Exists()) //File Not Exists
                {
                    String strFileData = objParser.ReadXMLFromAssets(this, "ws.xml");
                    Log.Info("WELTEVIA", strFileData);
                    objParser.WriteXMLToFile(clsStatic.contextMainActivity, "ws.xml", strFileData);
                    Log.Info("WELTEVIA", "*************WORKSPACE File Created From assets**************");
                }

                file.Dispose();
                //OrderBook
                file = new Java.IO.File(this.FilesDir, "ob.xml");
                if (!file.Exists()) //File Not Exists
                {
                    String strFileData = objParser.ReadXMLFromAssets(this, "ob.xml");
                    Log.Info("WELTEVIA", strFileData);
                    objParser.WriteXMLToFile(clsStatic.contextMainActivity, "ob.xml", strFileData);
                    Log.Info("WELTEVIA", "*************ORDER_BOOK_FILE File Created From assets**************");
                }
                file.Dispose();

                //tradeBook
                file = new Java.IO.File(this.FilesDir, "tb.xml");
                if (!file.Exists()) //File Not Exists
                {
                    String strFileData = objParser.ReadXMLFromAssets(this, "tb.xml");
                    Log.Info("WELTEVIA", strFileData);
                    objParser.WriteXMLToFile(clsStatic.contextMainActivity, "tb.xml", strFileData);
                    Log.Info("WELTEVIA", "*************TRADE_BOOK_FILE File Created From assets**************");
                }
                file.Dispose();

                //NetPosition
                file = new Java.IO.File(this.FilesDir, "np.xml");
                if (!file.Exists()) //File Not Exists
                {
                    String strFileData = objParser.ReadXMLFromAssets(this, "np.xml");
                    Log.Info("WELTEVIA", strFileData);
                    objParser.WriteXMLToFile(clsStatic.contextMainActivity, "np.xml", strFileData);
                    Log.Info("WELTEVIA", "*************NET_POSITION_FILE File Created From assets**************");
                }
                file.Dispose();

                //Surveillance
                file = new Java.IO.File(this.FilesDir, "su.xml");
                if (!file.Exists()) //File Not Exists
                {
                    String strFileData = objParser.ReadXMLFromAssets(this, "su.xml");
                    Log.Info("WELTEVIA", strFileData);
                    objParser.WriteXMLToFile(clsStatic.contextMainActivity, "su.xml", strFileData);
                    Log.Info("WELTEVIA", "*************SURVEILLANCE_FILE File Created From assets**************");
                }
                file.Dispose();

                //News
                file = new Java.IO.File(this.FilesDir, "news.xml");
                if (!file.Exists()) //File Not Exists
                {
                    String strFileData = objParser.ReadXMLFromAssets(this, "news.xml");
                    Log.Info("WELTEVIA", strFileData);
                    objParser.WriteXMLToFile(clsStatic.contextMainActivity, "news.xml", strFileData);
                    Log.Info("WELTEVIA", "*************NEWS_FILE File Created From assets**************");
                }
                file.Dispose();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Detaches the socket and event handlers, finishes the activity and then kills the
        /// process. Static state in clsStatic and clsLIBGlobalVar therefore does not survive into
        /// the next launch.
        /// </summary>
        public override void Finish()
        {
            try
            {
                Android.Util.Log.Info("WELTEVIA", "***Finishing app");

                // Removing with a new delegate works because delegates compare equal when they
                // have the same target and method.
                clsLIBGlobalVar.objTcpSocket.OnSocketDataArrival -= new DelSocketDataArrivalHandler(objTcpSocket_OnSocketDataArrival);
                clsLIBGlobalVar.objTcpSocket.OnSocketConnectionClosed -= new DelSocketConnectionClosedHandler(objTcpSocket_OnSocketConnectionClosed);

                clsEventObjects.objEvent.OnLogoutApp -= new clsEvents.DelLogoutApp(ObjEvent_OnLogoutApp);
                clsEventObjects.objEvent.OnLoginSuccess -= new clsEvents.DelLoginSuccess(ObjEvent_OnLoginSuccess);
                clsEventObjects.objEvent.OnStartKeepAliveTimer -= new clsEvents.DelStartKeepAliveTimer(StartKeepAliveThread);
                clsEventObjects.objEvent.OnSplashCompleted -= new clsEvents.DelSplashCompleted(ObjEvents_OnSplashCompleted);

                Android.Util.Log.Info("WELTEVIA", "***Finished app");

            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
            // Called outside the first try so the activity still finishes even if unsubscribing
            // threw.
            base.Finish();
            try
            {
                // Ending the process also ends the keepalive and reconnection tasks, which do not
                // stop on their own.
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
            catch { }
        }

        /// <summary>
        /// The login follow-up runs on a new thread so that IntializeSetting's work stays off the
        /// UI thread. Only the splash start is posted to the handler. This try covers only creating
        /// and starting the thread, not the work inside it.
        /// </summary>
        void ObjEvent_OnLoginSuccess()
        {
            try
            {
                Java.Lang.Thread thLogin = new Java.Lang.Thread(
                () =>
                {
                    Java.Lang.Runnable UpdateActivity = new Java.Lang.Runnable(() =>
                    {
                        try
                        {
                            StartActivity(new Intent(this, typeof(SplashActivity)));
                        }
                        catch (Exception ex)
                        {
                            clsErrorWrite.WriteLogFiles(ex);
                        }
                    });
                    clsStatic.mHandler.Post(UpdateActivity);

                    // The download state is cleared before the settings work starts for this
                    // login.
                    clsStatic.objDownload.IsCompleted = false;
                    // Keepalive starts before the settings work, so pings begin while the initial
                    // data is still being requested.
                    StartKeepAliveThread();
                    clsInitializeSetting.IntializeSetting(clsStatic.objDownload, this);

                });
                thLogin.Start();
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("WELTEVIA", ex.Message);
            }
        }

        /// <summary>
        /// The thread does no work of its own; it only posts the MDI activity start to the shared
        /// handler.
        /// </summary>
        void ObjEvents_OnSplashCompleted()
        {
            Java.Lang.Thread thStartMDI = new Java.Lang.Thread(
            () =>
            {
                Java.Lang.Runnable UpdateActivity = new Java.Lang.Runnable(() =>
                {
                    try
                    {
                        StartActivity(new Intent(clsStatic.contextMainActivity, typeof(MDIActivity)));
                    }
                    catch (Exception ex)
                    {
                        clsErrorWrite.WriteLogFiles(ex);
                    }
                });
                clsStatic.mHandler.Post(UpdateActivity);
            });
            thStartMDI.Start();
        }

        /// <summary>
        /// Rebuilds the ping packet on every call, but starts a new loop only when none exists or
        /// the previous one has completed. This call is made both on login success and by the
        /// OnStartKeepAliveTimer event, so the guard stops repeated calls from stacking loops.
        /// </summary>
        void StartKeepAliveThread()
        {
            try
            {
                // Header-only message with code Ping_Pong and a zero value; KeepAliveTask sends
                // this byte array unchanged.
                bKeepAlivePacketEndUser = clsStructOperation.CreateHeaderOnlyMessage((ushort)SendMessageType.Ping_Pong, 0);
                if (tskKeepAlive == null || tskKeepAlive.IsCompleted)
                {
                    tskKeepAlive = new KeepAliveTask(this);
                    tskKeepAlive.ExecuteOnExecutor();
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Cancels both background tasks, each in its own try so a failure on one does not skip the
        /// other. The task fields are not cleared, so later starts depend on the IsCompleted check.
        /// </summary>
        public void CancelKeepAliveTimer()
        {
            WELTEVIA.APP.Classes.clsCommon.RunFinalization();
            try
            {
                if (tskKeepAlive != null)
                {
                    tskKeepAlive.Cancel(true);
                }
            }
            catch { }
            try
            {
                if (tskReconnection != null)
                {
                    tskReconnection.Cancel(true);
                }
            }
            catch { }
        }


        /// <summary>
        /// Called by CloseConnection and by KeepAliveTask; the guard makes calls while an attempt
        /// is running do nothing.
        /// </summary>
        void StartReconnection()
        {
            if (tskReconnection == null || tskReconnection.IsCompleted)
            {
                Log.Info("WELTEVIA", "***StartReconnection....");
                tskReconnection = new ReconnectionTask(this);
                tskReconnection.ExecuteOnExecutor();
            }
        }

        /// <summary>
        /// User logout: the work runs on a new thread, and the toast is shown only when the close
        /// is not forced. ForciblyClosed then runs on that thread.
        /// </summary>
        void ObjEvent_OnLogoutApp()
        {
            try
            {
                Java.Lang.Thread thLogout = new Java.Lang.Thread(() =>
                {
                    Java.Lang.Runnable UpdateActivity = new Java.Lang.Runnable(() =>
                    { if (!clsStatic.IsForceClose) { Android.Widget.Toast.MakeText(this, "Logging Off Please Wait...", Android.Widget.ToastLength.Long).Show(); } });
                    clsStatic.mHandler.Post(UpdateActivity);
                    ForciblyClosed();

                });
                thLogout.Start();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }


        /// <summary>
        /// Acts only when a socket exists, and clears wSocket afterward, so a second call, for
        /// example from both the closed-socket callback and the keepalive timeout, does nothing.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                if (clsLIBGlobalVar.objTcpState != null && clsLIBGlobalVar.objTcpState.wSocket != null)
                {
                    // The UI is disabled before the socket is closed; the Reconnect_Logon reply
                    // later enables it again.
                    clsEventObjects.objEvent.RaiseDisableApplication();
                    clsLIBGlobalVar.objTcpSocket.DisconnectClient(clsLIBGlobalVar.objTcpState);
                    clsLIBGlobalVar.objTcpState.wSocket = null;
                    // ForciblyClosed sets the Logout state before calling this, so a deliberate
                    // close never starts reconnection; any other state switches to Reconnection,
                    // which ReconnectionTask requires.
                    if (clsLIBGlobalVar.CurLoginStateVar != (byte)clsLIBGlobalVar.LoginState.Logout)
                    {
                        clsConnectionStatus.SetTcpSocketState((byte)clsLIBGlobalVar.LoginState.Reconnection);
                        StartReconnection();
                    }
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Setting IsForceClose first makes any ReconnectionTask that starts afterward skip its
        /// work.
        /// </summary>
        void DualLoginOrKillApp()
        {
            try
            {
                clsStatic.IsForceClose = true;
                ForciblyClosed();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Order matters here: child activities are finished, the tasks are cancelled, and the
        /// state is set to Logout before CloseConnection so that no reconnection starts. The
        /// session reset in ObjEvent_OnLogout runs outside the try, so it happens even if these
        /// steps throw.
        /// </summary>
        public void ForciblyClosed()
        {
            try
            {

                clsEventObjects.objEvent.RaiseFinishChildActivity();
                CancelKeepAliveTimer();
                clsConnectionStatus.SetTcpSocketState((byte)clsLIBGlobalVar.LoginState.Logout);
                CloseConnection();

                // On the handler, an internet outage shows a warning; otherwise the close is
                // marked as forced.
                Java.Lang.Runnable UpdateActivity = new Java.Lang.Runnable(() => { if (clsStatic.IsInternetDown) { Android.Widget.Toast.MakeText(this, "Network connection not proper...", Android.Widget.ToastLength.Long).Show(); } else { clsStatic.IsForceClose = true; } });
                clsStatic.mHandler.Post(UpdateActivity);
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
            ObjEvent_OnLogout();
        }

        /// <summary>
        /// A socket closed from the other side goes through the same path as a timeout, so it
        /// reconnects unless the state is Logout.
        /// </summary>
        void objTcpSocket_OnSocketConnectionClosed(clsTcpState state)
        {
            CloseConnection();
        }

        /// <summary>
        /// Called by the socket for each message. The session-control and initial-download codes
        /// are handled here, and every other code is forwarded unchanged through
        /// RaiseSocketDataArrival.
        /// </summary>
        void objTcpSocket_OnSocketDataArrival(ushort msgCode, byte[] bReceivePacket, clsTcpState state)
        {
            try
            {
                switch (msgCode)
                {
                    // Another session took over this login: the user is told, and the session is
                    // then torn down without reconnecting.
                    case (ushort)SendMessageType.Dual_Login:
                        Android.Util.Log.Info("WELTEVIA", "***Dual Login");
                        Java.Lang.Runnable UpdateActivity = new Java.Lang.Runnable(() => { Android.Widget.Toast.MakeText(this, "You have logged on somewhere else.", Android.Widget.ToastLength.Long).Show(); });
                        clsStatic.mHandler.Post(UpdateActivity);
                        DualLoginOrKillApp();
                        break;

                    case (ushort)SendMessageType.BroadcastKillApp: //Force Kill Client App
                        Android.Util.Log.Info("WELTEVIA", "***Kill App");
                        DualLoginOrKillApp();
                        break;

                    // The server accepted the relogon sent by ReconnectionTask. The Logon state
                    // lets KeepAliveTask resume pinging, the UI is enabled again, and symbol
                    // registrations are restored.
                    case (ushort)SendMessageType.Reconnect_Logon:
                        clsConnectionStatus.SetTcpSocketState((byte)clsLIBGlobalVar.LoginState.Logon);
                        clsEventObjects.objEvent.RaiseEnableApplication();

                        clsSymbolRegistration.RegisterTask();
                        Android.Util.Log.Info("WELTEVIA", "Reconnectedddddd");
                        break;

                    case (ushort)SendMessageType.NetPositionPrev:
                        NetPositionDownload(bReceivePacket, clsStatic.cDictNetPositionPrev, (ushort)SendMessageType.NetPositionPrev);
                        break;
                    case (ushort)SendMessageType.NetPositionAll:
                        NetPositionDownload(bReceivePacket, clsStatic.cDictNetPositionAll, (ushort)SendMessageType.NetPositionAll);
                        break;
                    case (ushort)SendMessageType.NetPositionToday:
                        NetPositionDownload(bReceivePacket, clsStatic.cDictNetPositionToday, (ushort)SendMessageType.NetPositionToday);
                        // During the first download, the today positions trigger the surveillance
                        // request. This chains the initial load as today positions, then
                        // surveillance, then InitializationComplete. Later today updates do not
                        // request it again.
                        if (clsStatic.InitializationComplete == false)
                        {
                            clsStructOperation.SendDownloadRequest((ushort)SendMessageType.Surveillance, clsStatic.iUserID);
                        }
                        break;
                    case (ushort)SendMessageType.Surveillance:
                        SurveillanceDownload(bReceivePacket);
                        // Set even when the surveillance list is empty.
                        clsStatic.InitializationComplete = true;
                        Android.Util.Log.Info("WELTEVIA", "InitializationComplete");
                        break;
                    default:
                        clsEventObjects.objEvent.RaiseSocketDataArrival(msgCode, bReceivePacket);
                        break;
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Decodes the JSON list from the packet's dynamic data and merges each position into
        /// cDict, keyed by symbol name. An existing holder is updated in place rather than
        /// replaced, so any code still holding a reference to it sees the new values. A failure to
        /// deserialize reaches the dispatcher's catch, while a failure on one item only skips that
        /// item.
        /// </summary>
        void NetPositionDownload(byte[] bReceivePacket, ConcurrentDictionary<string, clsNetPositionHolder> cDict, ushort msgCode)
        {
            List<clsNetPosition> lstNetPosition = JsonClone.Deserialize<List<clsNetPosition>>(clsStructOperation.GetDynamicDataBytes(bReceivePacket));
            foreach (var item in lstNetPosition)
            {
                try
                {
                    // If this returns null, data.Desc below throws, and the item is logged and
                    // skipped before it is stored.
                    clsSpotSymbolHolder data = clsCommon.GetSpotSymbolRecord(item.SymbolID);
                    clsNetPositionHolder objNet = new clsNetPositionHolder();
                    objNet.BuyPrice = item.BuyPrice;
                    objNet.BuyQty = item.BuyQty;
                    objNet.BuyValue = item.BuyValue;
                    objNet.SellPrice = item.SellPrice;
                    objNet.SellQty = item.SellQty;
                    objNet.SellValue = item.SellValue;
                    objNet.NetPrice = item.NetPrice;
                    objNet.NetQty = item.NetQty;
                    objNet.NetValue = item.NetValue;
                    objNet.Brokerage = item.Brokerage;
                    objNet.MTMPAndL = item.MTMPAndL;
                    objNet.MTMVPos = item.MTMVPos;
                    objNet.Symbol = clsCommon.GetSpotSymbolName(item.SymbolID);
                    objNet.ExpireDate = clsCommon.GetSpotSymbolValueDateOrExpireDate(objNet.Symbol);
                    objNet.Name = data.Desc;
                    cDict.AddOrUpdate(objNet.Symbol,
                    objNet, (key, val) =>
                    {
                        val.BuyPrice = objNet.BuyPrice;
                        val.BuyQty = objNet.BuyQty;
                        val.BuyValue = objNet.BuyValue;
                        val.SellPrice = objNet.SellPrice;
                        val.SellQty = objNet.SellQty;
                        val.SellValue = objNet.SellValue;
                        val.NetPrice = objNet.NetPrice;
                        val.NetQty = objNet.NetQty;
                        val.NetValue = objNet.NetValue;
                        val.Brokerage = objNet.Brokerage;
                        val.MTMPAndL = objNet.MTMPAndL;
                        val.MTMVPos = objNet.MTMVPos;
                        val.ExpireDate = objNet.ExpireDate;
                        val.Symbol = objNet.Symbol;
                        val.Name = objNet.Name;
                        return val;
                    });
                    // Live-rate recalculation runs only for symbols that already have a live rate.
                    // The All dictionary passes true and the others pass false, and only today's
                    // positions raise the change event.
                    if (clsStatic.cDictSymbolWithLiveRate.ContainsKey(item.SymbolID))
                    {
                        if (msgCode == (ushort)SendMessageType.NetPositionAll)
                        {
                            clsNetPositionManager.LiveRateNetPosition(objNet.Symbol, clsStatic.cDictNetPositionAll, true);
                        }
                        else if (msgCode == (ushort)SendMessageType.NetPositionPrev)
                        {
                            clsNetPositionManager.LiveRateNetPosition(objNet.Symbol, clsStatic.cDictNetPositionPrev, false);
                        }
                        else if (msgCode == (ushort)SendMessageType.NetPositionToday)
                        {
                            clsNetPositionManager.LiveRateNetPosition(objNet.Symbol, clsStatic.cDictNetPositionToday, false);
                            clsEventObjects.objEvent.RaiseOnNetPositionChanged(objNet.Symbol);
                        }
                    }
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            }
        }
        /// <summary>
        /// Only the first record of the decoded list is used, and an empty list leaves the
        /// surveillance data unchanged. The update is posted to the shared handler, so the list is
        /// changed there and not on the socket thread.
        /// </summary>
        void SurveillanceDownload(byte[] bReceivePacket)
        {
            List<clsTrialBalance> lst = JsonClone.Deserialize<List<clsTrialBalance>>(clsStructOperation.GetDynamicDataBytes(bReceivePacket));

            if (lst.Count() > 0)
            {
                Java.Lang.Runnable UpdateActivity = new Java.Lang.Runnable(() =>
                {
                    try
                    {
                        // The first download adds a single entry for the current user; later
                        // downloads overwrite its balance and formatted margin in place.
                        if (clsStatic.lstSurveillance.Count == 0)
                        {
                            clsStatic.lstSurveillance.Add(new clsSurveillanceHolder()
                            {
                                ClientID = clsStatic.iUserID,
                                CurrentBalance = lst[0].CurrentBalance,
                                Name = clsStatic.objLogonResponseClient.sName,
                                UtilizedMargin = WELTEVIA.APP.Classes.clsNetPositionManager.PriceFormat(lst[0].UtilizedMargin)
                            });
                        }
                        else
                        {
                            clsStatic.lstSurveillance[0].CurrentBalance = lst[0].CurrentBalance;
                            clsStatic.lstSurveillance[0].UtilizedMargin = WELTEVIA.APP.Classes.clsNetPositionManager.PriceFormat(lst[0].UtilizedMargin);
                        }

                        clsSurvielanceManager.UpdateSurvielance();
                    }
                    catch (Exception ex)
                    {
                        clsErrorWrite.WriteLogFiles(ex);
                    }
                });
                clsStatic.mHandler.Post(UpdateActivity);
            }
        }

        /// <summary>
        /// Loop that runs until cancelled or until an exception ends it. A new loop can start
        /// afterward because StartKeepAliveThread checks IsCompleted.
        /// </summary>
        public class KeepAliveTask : AsyncTaskExecutorService<Java.Lang.Object, Java.Lang.Object, Java.Lang.Object>
        {
            MainActivity objActivity;
            public KeepAliveTask(MainActivity act) { objActivity = act; }

            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                try
                {
                    while (!this.IsCancelled)
                    {
                        if (clsLIBGlobalVar.CurLoginStateVar == (byte)clsLIBGlobalVar.LoginState.Logon)
                        {
                            // Each logged-on pass adds 7000 ms. ReconnectionTask resets the
                            // counter to 0 after a connect, so from 0 the passes give 7000, 14000
                            // and 21000 and each one sends a ping. The fourth pass reaches 28000,
                            // which is over 22000, and the link is treated as dead unless the
                            // counter was lowered in between.
                            clsLIBGlobalVar.objTcpSocket.LastLoginRecivedDurationMs += 7 * 1000;

                            if (clsLIBGlobalVar.objTcpSocket.LastLoginRecivedDurationMs > (22 * 1000))
                            {
                                // CloseConnection already starts reconnection when a socket exists
                                // and the state is not Logout; the explicit call covers the case
                                // where it does not, and the guard drops it when an attempt is
                                // already running.
                                objActivity.CloseConnection();
                                objActivity.StartReconnection();
                                Java.Lang.Thread.Sleep(5 * 1000); //5 Sec
                            }
                            else
                            {
                                Java.Lang.Runnable UpdateActivity = new Java.Lang.Runnable(() =>
                                {
                                    try
                                    {
                                        // The send is posted to the shared handler, and any
                                        // failure is ignored; the growing counter then detects the
                                        // dead link.
                                        clsLIBGlobalVar.objTcpSocket.Send(objActivity.bKeepAlivePacketEndUser, clsLIBGlobalVar.objTcpState);
                                    }
                                    catch { }
                                });
                                clsStatic.mHandler.Post(UpdateActivity);
                                Java.Lang.Thread.Sleep(7 * 1000); //7 Sec
                            }

                        }
                        else
                        {
                            // While not logged on, a reconnection attempt is requested every 5 s,
                            // and the StartReconnection guard keeps the attempts from overlapping.
                            objActivity.StartReconnection();
                            Java.Lang.Thread.Sleep(5 * 1000); //5 Sec
                        }
                    }
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Makes one reconnection attempt per run. It does nothing when the close was forced, when
        /// cancelled, or unless the state is Reconnection, which CloseConnection sets. If the
        /// connect fails, the state stays unchanged and KeepAliveTask asks for another attempt 5 s
        /// later.
        /// </summary>
        public class ReconnectionTask : AsyncTaskExecutorService<Java.Lang.Object, Java.Lang.Object, Java.Lang.Object>
        {
            private MainActivity objActivity;
            public ReconnectionTask(MainActivity act)
            {
                this.objActivity = act;
            }
            protected override void OnPreExecute()
            {
                base.OnPreExecute();
            }

            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                if (!clsStatic.IsForceClose && !this.IsCancelled)
                {
                    try
                    {
                        Android.Util.Log.Info("WELTEVIA", "***Reconnection....");
                        if (clsLIBGlobalVar.CurLoginStateVar == (byte)clsLIBGlobalVar.LoginState.Reconnection) //(4)
                        {
                            try
                            {
                                // Shuts down and closes the old socket first; any errors from that
                                // are ignored so that the new connect is still tried.
                                if (clsLIBGlobalVar.objTcpState.wSocket != null)
                                {
                                    clsLIBGlobalVar.objTcpState.wSocket.Shutdown(SocketShutdown.Both);
                                    clsLIBGlobalVar.objTcpState.wSocket.Close();
                                }
                            }
                            catch { }
                            // Connects synchronously to the last server IP on port 8014; a null
                            // result means the connect failed and nothing else changes.
                            clsTcpState tState = clsLIBGlobalVar.objTcpSocket.SyncConnect(clsStatic.ConnectedServerIP, 8014, ProtocolType.IP);
                            if (tState != null)
                            {
                                // Resets the keepalive counter so that the new link gets a full
                                // timeout window.
                                clsLIBGlobalVar.objTcpSocket.LastLoginRecivedDurationMs = 0;
                                clsLIBGlobalVar.objTcpSocket.SyncSocketConnected(tState); // connection ok
                                ReLogonRequestClient obj = new ReLogonRequestClient();
                                // The message size is the marshalled size of the whole request
                                // structure, header included.
                                obj.structMessageHeader.shMessageSize = (ushort)Marshal.SizeOf(obj);
                                obj.structMessageHeader.shMessageCode = (ushort)SendMessageType.Reconnect_Logon;
                                obj.iUserID = clsStatic.iUserID;
                                obj.sAccessKey = clsStatic.objLogonResponseClient.sAccessKey;
                                obj.iExpireDate = clsStatic.objLogonResponseClient.iExpireDate;
                                obj.iLoginTime = clsStatic.objLogonResponseClient.iLoginTime;

                                obj.iAppType = 2;
                                // Picks a single order time to send: the earliest UpdateTime among
                                // Submitted orders if there are any, else the latest UpdateTime
                                // among all orders, and the login time when there are no orders.
                                // For example, Submitted orders at 10:05 and 10:20 plus another
                                // order at 10:30 give 10:05; with no Submitted orders, the result
                                // is 10:30.
                                if (clsStatic.cDictOrderBook.Values.Count > 0)
                                {
                                    if (clsStatic.cDictOrderBook.Values.Where(c => c.Status == "Submitted").Count() > 0)
                                        obj.iOrderUpdateTime = clsLIBFunction.DateTimeToSecond(clsStatic.cDictOrderBook.Values.Where(c => c.Status == "Submitted").Min(c => Convert.ToDateTime(c.UpdateTime)));
                                    else
                                        obj.iOrderUpdateTime = clsLIBFunction.DateTimeToSecond(clsStatic.cDictOrderBook.Values.Max(c => Convert.ToDateTime(c.UpdateTime)));
                                }
                                else
                                {
                                    obj.iOrderUpdateTime = obj.iLoginTime;
                                }

                                clsLIBGlobalVar.objTcpSocket.Send(obj, tState);
                                // The shared state is switched to the new socket only after the
                                // relogon is sent; the Reconnect_Logon reply then moves the state
                                // back to Logon.
                                clsLIBGlobalVar.objTcpState = tState;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        clsErrorWrite.WriteLogFiles(ex);
                    }
                }
                return null;
            }

            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);
            }
        }
    }
}

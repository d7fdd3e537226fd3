/*
 * Runs the login screen: checks the entered credentials, loads the server lists from config.ini,
 * connects to the first data server that answers, and sends either a logon request or a
 * password-reset SMS request over the shared TCP socket. The network work runs on a background
 * task started by LoginRequestTask. Every UI change from that task is posted through
 * clsStatic.mHandler. Server replies arrive through objTcpSocket_OnSocketDataArrival, which is
 * subscribed in OnCreate and removed in OnDestroy. An accepted logon can still go through an
 * expiry alert, a forced update or a forced password reset before ProcessOnLoginResponseII saves
 * the credentials, raises the login-success event and closes the activity.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using System;
using System.Collections;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using System.IO;
using WELTEVIA.APP.Classes;
using WELTEVIACommonLIB;
using WELTEVIAGlobalObject;
using WELTEVIAStruct;

using Android.Runtime;
using static WELTEVIAGlobalObject.clsLIBGlobalVar;
using static WELTEVIAGlobalObject.clsErrorWrite;
using static WELTEVIAStruct.StructureDataType;
using static WELTEVIAGlobalObject.clsConnectionStatus;

namespace WELTEVIA.APP.Activity
{
    [Activity(Label = "Login ", Theme = "@style/AppTheme")]
    public class LoginActivity : AppCompatActivity
    {
        #region "Variable & Constant declaration(s)"
        /// <summary>
        /// Sent to the server as the application version and also as the first field of
        /// sDeviceInfo. LoginResponse compares it with the server's version, and a larger server
        /// value forces an update.
        /// </summary>
        int UPDATER_APP_VERSION = 3;
        /// <summary>
        /// Set just before the logon request is sent. LoginResponse uses it to measure the round
        /// trip and add it to the server's login time.
        /// </summary>
        private DateTime dtLoginSend;
        /// <summary>
        /// Only FinishApp cancels this token. After that, LoginRequestTask's continuations are
        /// cancelled instead of running another login.
        /// </summary>
        CancellationTokenSource ctsLogin = new CancellationTokenSource();
        /// <summary>
        /// Holds the current login task. LoginRequestTask chains new attempts onto it, so only one
        /// login runs at a time.
        /// </summary>
        Task tskLogin;

        /// <summary>
        /// Filled by clsConfigReader from config.ini. This list is only checked for being empty and
        /// logged, never connected to.
        /// </summary>
        ArrayList sLinkServrArrList = new ArrayList();
        /// <summary>
        /// Candidate data servers, tried in list order by LoginRequestThread. The first one that
        /// connects is used.
        /// </summary>
        ArrayList sDataServrArrList = new ArrayList();
        /// <summary>
        /// The password sent in a reset request. It only becomes clsStatic.sPassword once the
        /// server confirms the change.
        /// </summary>
        string newPasswordStr = "";
        /// <summary>
        /// The mobile number entered in the forgot-password dialog, sent in the ResetPasswordSMS
        /// message.
        /// </summary>
        string sMobile = "";

        EditText txtUserName, txtPassword, txtMiniAdminID;
        View vFormView, vStatusView;
        TextView txtLoginMessage;
        Button btnLogin, btnForgotPassword;
        CheckBox chkAutoLogin;
        #endregion
        /// <summary>
        /// Created only on API 33 and above, and kept so OnDestroy can unregister it.
        /// </summary>
        BackInvokeCallback callBack13;
        /// <summary>
        /// Removes the socket handler that OnCreate added. Without this, replies on the shared
        /// socket would still reach this finished activity.
        /// </summary>
        protected override void OnDestroy()
        {
            objTcpSocket.OnSocketDataArrival -= objTcpSocket_OnSocketDataArrival;
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                callBack13?.UnRegister();
            }
            base.OnDestroy();
        }
        /// <summary>
        /// Application start function
        /// </summary>
        /// <param name="savedInstanceState"></param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Anything after the base call that throws is only logged, so the screen may open with
            // some views or handlers not wired.
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.login_layout);
                clsCommon.FixFirstOpenOrientation(this);
                // Below API 33 back presses go through OnBackPressedDispatcher. From API 33 up, a
                // BackInvokeCallback is used and kept for OnDestroy.
                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                {
                    OnBackPressedDispatcher.AddCallback(this, new BackPressedCallback(this));
                }
                else
                {
                    callBack13 = new BackInvokeCallback(this);
                }
                txtLoginMessage = FindViewById<TextView>(Resource.Id.txtLoginMessage);
                txtUserName = FindViewById<EditText>(Resource.Id.txtUserName);
                txtPassword = FindViewById<EditText>(Resource.Id.txtPassword);
                txtMiniAdminID = FindViewById<EditText>(Resource.Id.txtMiniAdminID);
                vFormView = FindViewById(Resource.Id.login_form);
                vStatusView = FindViewById(Resource.Id.login_progress);
                chkAutoLogin = FindViewById<CheckBox>(Resource.Id.chkAutoLogin);

                btnLogin = (Button)FindViewById(Resource.Id.btnLogin);
                btnForgotPassword = (Button)FindViewById(Resource.Id.btnForgotPassword);
                btnLogin.Click += BtnLogin_Click;
                btnForgotPassword.Click += (b, c) => { ForgotPassword(); };
                objTcpSocket.OnSocketDataArrival += objTcpSocket_OnSocketDataArrival;
                // A nonzero stored user ID means credentials are already known. The form is filled
                // from clsStatic and a login starts at once, without a button tap.
                if(clsStatic.iUserID != 0)
                {
                    txtUserName.Text = clsStatic.iUserID.ToString();
                    txtPassword.Text = clsStatic.sPassword;
                    txtMiniAdminID.Text = clsStatic.sAdminID;
                    FindViewById<CheckBox>(Resource.Id.chkAutoLogin).Checked = true;
                    LoginRequestTask();
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Closes the login screen and raises the start-website event instead of logging out.
        /// </summary>
        public void OnBackPressed1()
        {
            Finish();
            clsEventObjects.objEvent.RaiseStartWebSite();
        }
        /// <summary>
        /// Logout from application.
        /// </summary>
        private void FinishApp()
        {
            try
            {
                // Cancel throws once the source is disposed, so any failure here is ignored and
                // shutdown continues.
                if(!ctsLogin.IsCancellationRequested)
                {
                    try
                    {
                        ctsLogin.Cancel();
                    }
                    catch
                    {

                    }
                }
                clsStatic.IsForceClose = true;
                clsEventObjects.objEvent.RaiseLogoutApp();
                Finish();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        #region "Events"
        /// <summary>
        /// Marks every empty field with the mandatory error and focuses the first one, in the order
        /// user name, password, admin ID. A login starts only when all three have text after
        /// trimming.
        /// </summary>
        private void BtnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                txtUserName.Error = null;
                txtPassword.Error = null;
                // Failure paths set IsForceClose to true, so a new attempt clears it first.
                clsStatic.IsForceClose = false;
                View focusView = null;
                if (string.IsNullOrEmpty(txtUserName.Text.Trim()))
                {
                    txtUserName.Error = GetString(Resource.String.error_mandatory);
                    focusView = txtUserName;
                }
                if (string.IsNullOrEmpty(txtPassword.Text.Trim()))
                {
                    txtPassword.Error = GetString(Resource.String.error_mandatory);
                    if (focusView == null)
                        focusView = txtPassword;
                }
                if (string.IsNullOrEmpty(txtMiniAdminID.Text.Trim()))
                {
                    txtMiniAdminID.Error = GetString(Resource.String.error_mandatory);
                    if (focusView == null)
                        focusView = txtMiniAdminID;
                }
                if (focusView != null)
                    focusView.RequestFocus();
                else
                    LoginRequestTask();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        #endregion

        #region "User defined function"
        /// <summary>
        /// With no task yet, the first login starts. If the previous task has completed, the next
        /// one is chained with ContinueWith on the same token. While a task is still running the
        /// call does nothing, so repeated taps during a login are ignored.
        /// </summary>
        void LoginRequestTask()
        {
            try
            {
                if (tskLogin == null)
                {
                    tskLogin = System.Threading.Tasks.Task.Factory.StartNew(LoginRequestThread, ctsLogin.Token);
                }
                else if (tskLogin.IsCompleted)
                {
                    tskLogin = tskLogin.ContinueWith((tsk1) =>
                    {
                        LoginRequestThread();
                    }, ctsLogin.Token);
                }
            }
            catch (System.Threading.ThreadStateException ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Runs on the background task. It validates input and loads servers, connects, then takes
        /// one of two paths: send the reset-SMS request, or download error codes and send the logon
        /// request. Replies come back later through objTcpSocket_OnSocketDataArrival, not from this
        /// method.
        /// </summary>
        void LoginRequestThread()
        {
            // When validation fails it has already shown its own message, so the method only
            // clears the forgot-password flag and stops.
            if (!ValidatingRequest())
            {
                isForgotPassord = false;
                return;
            }
            SetMessage("Connecting to server.....");
            clsTcpState ltcpState = null;
            try
            {                
                // Cleared first so a server from an earlier attempt is never reported as connected
                // if none answers now.
                clsStatic.ConnectedServerIP = "";
                // Servers are tried in config order and the first successful connect wins. For
                // example, with servers A and B, if A throws or returns null then B is tried, and
                // if B connects the loop ends with B.
                for (int i = 0; i < sDataServrArrList.Count; i++)
                {
                    ltcpState = CheckServerStatus(sDataServrArrList[i].ToString());
                    if (ltcpState != null)
                    {
                        clsStatic.ConnectedServerIP = sDataServrArrList[i].ToString();
                        break;
                    }
                }
                // No data server accepted a connection, or the list was empty. The user gets a
                // dialog and the form is shown again.
                if (clsStatic.ConnectedServerIP == "" || ltcpState == null)
                {
                    Java.Lang.Runnable rn;
                    rn = new Java.Lang.Runnable(() =>
                    {
                        AlertDialog msg = clsCommon.GetMessageBox(this, "Login Failed", "Server not connecting.");
                        msg.SetButton((int)DialogButtonType.Positive, "OK", (b, c) => { });
                        msg.Show();
                    });
                    clsStatic.mHandler.Post(rn);
                    clsStatic.IsForceClose = true;
                    ShowProgress(false);
                }
                else
                { 
                    // Marks the freshly opened connection as the socket's current one before
                    // anything is sent on it.
                    objTcpSocket.SyncSocketConnected(ltcpState);
                    // The forgot-password path sends only the reset-SMS message and returns. The
                    // finally block then clears the flag, and the result arrives as
                    // ResetPasswordSMS or ResetPasswordSMSFailed.
                    if (isForgotPassord)
                    {
                        StructureDataType.ResetPasswordSMS objResetPasswordSMS;
                        objResetPasswordSMS = new StructureDataType.ResetPasswordSMS();
                        // The header size is the marshalled struct size. Convert.ToUInt16 throws
                        // if it were ever above 65535.
                        objResetPasswordSMS.structMessageHeader.shMessageSize = Convert.ToUInt16(Marshal.SizeOf(objResetPasswordSMS));
                        objResetPasswordSMS.structMessageHeader.shMessageCode = (ushort)enumMessageCode.ResetPasswordSMS;
                        objResetPasswordSMS.iUserID = clsStatic.iUserID;
                        objResetPasswordSMS.sMobileNo = sMobile.ToString();
                        objTcpSocket.Send(objResetPasswordSMS, ltcpState);
                        return;
                    }
                    SetMessage("Waiting for response....");
                    // A new download object fetches the error-code table before logon, so reason
                    // codes in a rejected logon can be turned into text.
                    clsStatic.objDownload = new clsDownload();
                    clsStatic.objDownload.ErrroCodeDownload();
                    int i;
                    // Polls every 100 ms for up to 100 rounds, about 10 seconds, and stops early
                    // once IsCompleted turns true.
                    for (i = 0; clsStatic.objDownload.IsCompleted == false && i < 100; i++)
                    {
                        Java.Lang.Thread.Sleep(100);
                    }
                    // The download only counts as failed when the error-code dictionary is still
                    // empty. If entries already exist, logon goes ahead even without IsCompleted.
                    if (cDictErrorCode.Count == 0 && clsStatic.objDownload.IsCompleted == false)
                        throw new Exception("Timeout orccurred ");
                    else if (cDictErrorCode.Count == 0)
                        throw new Exception("Unable to get data from server.");

                    // Reset so the next poll of this flag starts from false.
                    clsStatic.objDownload.IsCompleted = false;

                    SetMessage("Varifiying user details....");

                    StructureDataType.LogonRequestClient objLogonRequest;
                    objLogonRequest = new StructureDataType.LogonRequestClient();
                    objLogonRequest.structMessageHeader.shMessageSize = Convert.ToUInt16(Marshal.SizeOf(objLogonRequest));
                    objLogonRequest.structMessageHeader.shMessageCode = (ushort)enumMessageCode.LogonRequest;
                    objLogonRequest.iUserID = clsStatic.iUserID;
                    objLogonRequest.sPassword = clsStatic.sPassword;
                    objLogonRequest.sAdminID = clsStatic.sAdminID;
                    objLogonRequest.fApplicationVersion = UPDATER_APP_VERSION;
                    objLogonRequest.iAppType = 2;
                    // The CPU type falls back from Build.CpuAbi to the os.arch property. If both
                    // throw, the field is left empty in sDeviceInfo.
                    string cpuType = "";
                    try
                    {
                        cpuType = Build.CpuAbi.ToString();
                    }
                    catch (Exception)
                    {
                        try
                        {
                            cpuType = Java.Lang.JavaSystem.GetProperty("os.arch");
                        }
                        catch (Exception)
                        {

                        }

                    }
                    Android.Content.PM.PackageInfo info;
                    // API 33 and above need the PackageInfoFlags overload of GetPackageInfo. Older
                    // versions use the int-flags overload.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                    {
                        info = PackageManager.GetPackageInfo(PackageName, 0);
                    }
                    else
                    {
                        info = PackageManager.GetPackageInfo(PackageName, Android.Content.PM.PackageManager.PackageInfoFlags.Of(0));
                    }
                    var versionNum = AndroidX.Core.Content.PM.PackageInfoCompat.GetLongVersionCode(info);
                    // Builds eight '#'-separated fields: updater version, version code, OS
                    // release, brand, model, CPU type, total memory, and available memory. The
                    // last two both come from GeMemoryInfo.
                    objLogonRequest.sDeviceInfo = UPDATER_APP_VERSION.ToString() + "#" + versionNum.ToString() + "#" + Build.VERSION.Release
                        + "#" + Build.Brand + "#" + Build.Model + "#" + cpuType + "#" + GeMemoryInfo();
                    // Stamped right before Send so LoginResponse's round-trip time covers only the
                    // network exchange.
                    dtLoginSend = DateTime.Now;
                    objTcpSocket.Send(objLogonRequest, ltcpState);
                }                
            }
            catch (Exception ex)
            {
                // Any exception in the connect or logon steps shows its message, puts "Server not
                // replying" in the status text and shows the form again.
                clsCommon.ShowOKMessageBox(this, "Error", ex.Message);
                SetMessage("Server not replying");
                ShowProgress(false);
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Error, "WELTEVIA", ex.Message);
            }
            finally
            {
                // A password-reset request is sent at most once: whether it went out or failed, the
                // next Login tap logs in.
                isForgotPassord = false;
            }
        }
        /// <summary>
        /// Returns total and available RAM in GB, joined by '#'. Bytes are divided by 1024 twice
        /// with integer division to get MB, then by 1024.0. For example, 4294967296 bytes becomes
        /// 4096 MB, which becomes 4.0 and is formatted as "4". The "##.##" format drops a leading
        /// zero, so 0.5 GB prints as ".5".
        /// </summary>
        string GeMemoryInfo()
        {
            // Get total and available memory
            ActivityManager actManager = (ActivityManager)GetSystemService(ActivityService);
            ActivityManager.MemoryInfo memInfo = new ActivityManager.MemoryInfo();
            actManager.GetMemoryInfo(memInfo);

            // Convert to GB and then string
            return string.Format("{0:##.##}", (Convert.ToDouble(memInfo.TotalMem / 1024 / 1024) / 1024.0)).ToString() + "#"
                + string.Format("{0:##.##}", (Convert.ToDouble(memInfo.AvailMem / 1024 / 1024) / 1024.0)).ToString();
        }
        /// <summary>
        /// Validating client's entries.
        /// </summary>
        /// <returns></returns>
        bool ValidatingRequest()
        {            
            bool retVal = true;
            try
            {
                // In the forgot-password flow, ForgotPassword has already parsed clsStatic.iUserID
                // and no password is needed, so credential checks are skipped.
                if (!isForgotPassord)
                {
                    // The user name must parse as an unsigned integer, and it is written straight
                    // into clsStatic.iUserID. Text such as "abc" or "-5" fails, and the user sees
                    // "Invalid username or password".
                    if (uint.TryParse(txtUserName.Text.Trim(), out clsStatic.iUserID) == false)
                    {
                        Java.Lang.Runnable rn = new Java.Lang.Runnable(() =>
                        {
                            try
                            {
                                AlertDialog msg = clsCommon.GetMessageBox(this, "Login Failed", "Invalid username or password.");
                                msg.SetButton((int)DialogButtonType.Positive, "OK", (b, c) => { });
                                msg.Show();
                                txtUserName.RequestFocus();
                            }
                            catch (Exception ex)
                            {
                                clsErrorWrite.WriteLogFiles(ex);
                            }
                        });
                        clsStatic.mHandler.Post(rn);
                        return false;
                    }

                    ShowProgress(true);
                    // Password, uppercased admin ID ("ab12" becomes "AB12") and the auto-login
                    // choice are stored from a posted runnable. They are written on the handler's
                    // thread, not at this point in the method.
                    Java.Lang.Runnable rn3 = new Java.Lang.Runnable(() =>
                    {
                        try
                        {
                            clsStatic.sPassword = txtPassword.Text.Trim();
            
                            clsStatic.sAdminID = txtMiniAdminID.Text.Trim().ToUpper();
                            clsStatic.isAutoLogin = chkAutoLogin.Checked;
                        }
                        catch (Exception ex)
                        {
                            clsErrorWrite.WriteLogFiles(ex);
                        }
                    });
                    clsStatic.mHandler.Post(rn3);
                }
                ShowProgress(true);
                // Reads config.ini from the app's files directory into both server lists. If it
                // fails, the dialog's OK closes this screen and raises logout.
                if (clsConfigReader.LoadConfig(Path.Combine(FilesDir.AbsolutePath, "config.ini"), ref sLinkServrArrList, ref sDataServrArrList) == false)
                {
                    ShowProgress(false);
                    Java.Lang.Runnable rn4 = new Java.Lang.Runnable(() =>
                    {
                        try
                        {
                            Android.Util.Log.Info("WELTEVIA", "Config error");
                            AlertDialog msg = clsCommon.GetMessageBox(this, "Network Error", "Unable to load application. Some file(s) are missing or currupted..");
                            msg.SetButton((int)DialogButtonType.Positive, "OK", (b, c) =>
                            {
                                Finish();
                                clsStatic.IsForceClose = true;
                                clsEventObjects.objEvent.RaiseLogoutApp();                                
                            });
                            msg.Show();
                        }
                        catch (Exception ex)
                        {
                            clsErrorWrite.WriteLogFiles(ex);
                        }
                    });
                    clsStatic.mHandler.Post(rn4);
                    retVal = false;
                }
                else
                {
                    SetMessage("Checking internet connection...");
                    Android.Util.Log.Info("WELTEVIA", "Checking internet connection...");
                    // Without internet the user is told to check the connection, and no server
                    // list refresh is tried.
                    if (clsConfigReader.CheckInternet() == false)
                    {
                        ShowProgress(false);
                        Java.Lang.Runnable rn5 = new Java.Lang.Runnable(() =>
                        {
                            try
                            {
                                AlertDialog msg = clsCommon.GetMessageBox(this, "Network Error", "Please check internet connection.");
                                msg.SetButton((int)DialogButtonType.Positive, "OK", (b, c) => { });
                                msg.Show();
                            }
                            catch (Exception ex)
                            {
                                clsErrorWrite.WriteLogFiles(ex);
                            }
                        });
                        clsStatic.mHandler.Post(rn5);
                        retVal = false;
                    }
                    else
                    {
                        SetMessage("Loading Configuration...");
                        // A false result from FillServerArray only fails validation when either
                        // list ends up empty. Otherwise the lists already loaded are used.
                        if (clsConfigReader.FillServerArray(Path.Combine(FilesDir.AbsolutePath, "config.ini"), ref sLinkServrArrList, ref sDataServrArrList) == false)
                        {
                            Android.Util.Log.Info("WELTEVIA", "FillServerArray ...");
                            if (sLinkServrArrList.Count == 0 || sDataServrArrList.Count == 0)
                            {
                                ShowProgress(false);
                                Java.Lang.Runnable rn6 = new Java.Lang.Runnable(() =>
                                {
                                    try
                                    {
                                        AlertDialog msg = clsCommon.GetMessageBox(this, "Network Error", "Configuration server not connecting.");
                                        msg.SetButton((int)DialogButtonType.Positive, "OK", (b, e) => { });
                                        msg.Show();
                                    }
                                    catch (Exception ex)
                                    {
                                        clsErrorWrite.WriteLogFiles(ex);
                                    }
                                });
                                clsStatic.mHandler.Post(rn6);
                                retVal = false;
                            }
                        }

                        // Logs both server lists for diagnosis. This runs even when validation has
                        // already failed.
                        string strmess = "Link Server After  ";
                        foreach (var ipaddress in sLinkServrArrList)
                        {
                            strmess += "   " + ipaddress;
                        }
                        Android.Util.Log.Info("WELTEVIA", strmess);
                        strmess = "IP From Internet   ";
                        foreach (var ipaddress in sDataServrArrList)
                        {
                            strmess += "   " + ipaddress;
                        }
                        Android.Util.Log.Info("WELTEVIA", strmess);
                    }
                }
                Android.Util.Log.Info("WELTEVIA", "End validation");
            }            
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Posts the status text so it can be called from the background login task.
        /// </summary>
        void SetMessage(string sMsg)
        {

            Java.Lang.Runnable rn1 = new Java.Lang.Runnable(() =>
            {
                try
                {
                    txtLoginMessage.Text = sMsg;
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            });
            clsStatic.mHandler.Post(rn1);
        }
        /// <summary>
        /// Posted so it can be called from any thread. It switches between the form and the
        /// progress view.
        /// </summary>
        void ShowProgress(bool isShow)
        {
            Java.Lang.Runnable rn2 = new Java.Lang.Runnable(() =>
            {
                try
                {
                    if (isShow == true)
                    {
                        // Hiding the keyboard needs a focused window. With no focused view the
                        // call throws, and that is ignored.
                        try
                        {
                            var inputMethodManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
                            inputMethodManager.HideSoftInputFromWindow(Window.CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    vFormView.Visibility = isShow ? ViewStates.Gone : ViewStates.Visible;
                    vStatusView.Visibility = isShow ? ViewStates.Visible : ViewStates.Gone;
                    Android.Util.Log.Info("WELTEVIA", "Show Progress");
                }
                catch { }
            });
            clsStatic.mHandler.Post(rn2);
        }
        /// <summary>
        /// Tries a synchronous connect to the given address on port 8014. Any exception is
        /// swallowed and gives null, which LoginRequestThread treats as "try the next server".
        /// </summary>
        clsTcpState CheckServerStatus(string sIP)
        {
            clsTcpState objTcpState = null;
            try
            {
                objTcpState = objTcpSocket.SyncConnect(sIP, 8014, ProtocolType.IP);
            }
            catch (Exception ex)
            {
            }
            return objTcpState;
        }
        /// <summary>
        /// Dispatches socket messages by code, and ignores codes not listed here. Both reset-SMS
        /// outcomes show their result, clear the forgot-password flag, show the form again and drop
        /// the connection, since that connection was only opened for the reset request.
        /// </summary>
        void objTcpSocket_OnSocketDataArrival(System.UInt16 msgCode, byte[] bReceivePacket, clsTcpState state)
        {
            try
            {
                switch (msgCode)
                {
                    case (ushort)enumMessageCode.LogonResponse: LoginResponse(bReceivePacket, state); break;
                    case (ushort)enumMessageCode.ResetPasswordSMS://sms send
                        ForgotPasswordResponse(true);
                        isForgotPassord = false;
                        ShowProgress(false);
                        objTcpSocket.DisconnectClient(state);
                        break;
                    case (ushort)enumMessageCode.ResetPasswordSMSFailed://sms send fail
                        ForgotPasswordResponse(false);
                        isForgotPassord = false;
                        ShowProgress(false);
                        objTcpSocket.DisconnectClient(state);
                        break;
                    case (ushort)enumMessageCode.UserPasswordReset:
                        ChangePasswordNotificationEndUser(bReceivePacket);
                        break;
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Decodes the logon reply and chooses what follows. A reply with status 1 that is not
        /// blocked goes on to the version check, then the expiry check, then
        /// ProcessOnLoginResponseI. Any other reply disconnects and shows the block message or the
        /// reason text.
        /// </summary>
        void LoginResponse(byte[] bReceivePacket, clsTcpState state)
        {
            try
            {
                // The byte array is pinned so Marshal.PtrToStructure reads from a fixed address.
                // The handle is freed right after the copy.
                GCHandle GCH = GCHandle.Alloc(bReceivePacket, GCHandleType.Pinned);
                LogonResponseClient objLogonResClient = (LogonResponseClient)Marshal.PtrToStructure(GCH.AddrOfPinnedObject(), typeof(LogonResponseClient));
                GCH.Free();
                // Stored in objTcpState, which ResetPassword later uses to send the new password
                // on this connection.
                objTcpState = state;
                if (objLogonResClient.shLogonStatus == 1 && objLogonResClient.bIsBlocked == false)
                {
                  
                    clsStatic.objLogonResponseClient = objLogonResClient;
                    TimeSpan ts = DateTime.Now - dtLoginSend;
                    // Local time is set to the server's login time plus the whole round trip. For
                    // example, a reply 400 ms after dtLoginSend gives the server time plus 400 ms.
                    MySystemTime.DateTime = clsLIBFunction.SecondToDateTime(objLogonResClient.iLoginTime).AddMilliseconds(ts.TotalMilliseconds);

                    int iNewVersion = Convert.ToInt32(objLogonResClient.fAppVersion.ToString());
                    // A server version above UPDATER_APP_VERSION, for example 4 against 3, blocks
                    // login. OK opens the app's store page through ACTION_VIEW and then calls
                    // FinishApp, and nothing else in the response is processed.
                    if (iNewVersion > UPDATER_APP_VERSION)
                    {
                        Java.Lang.Runnable rn2 = new Java.Lang.Runnable(() =>
                        {
                            try
                            {
                                Android.Util.Log.Info("WELTEVIA", "***New Version " + iNewVersion.ToString());
                                AlertDialog msg = clsCommon.GetMessageBox(this, "Update", "Your QUADELIO Spot version has been too old. You must update to continue.");
                                msg.SetButton((int)DialogButtonType.Positive, "OK", (b, c) =>
                                {
                                    var uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=weltevia.app.djplspot");
                                    var intent = new Intent(Intent.ActionView, uri);
                                    StartActivity(intent);
                                    FinishApp();
                                });
                                msg.Show();
                            }
                            catch (Exception ex)
                            {
                                clsErrorWrite.WriteLogFiles(ex);
                            }
                        });
                        clsStatic.mHandler.Post(rn2);
                        Android.Util.Log.Info("WELTEVIA", "***Version " + iNewVersion.ToString());
                        return;
                    }
                    int iDaysLeft = objLogonResClient.shDaysLeft;
                    // Only 0 to 5 days left shows an alert first, with 0 reading "today" and 3
                    // reading "after 3 day(s)". ProcessOnLoginResponseI then runs only after OK is
                    // tapped. Negative values or 6 and up continue straight on.
                    if (iDaysLeft >= 0 && iDaysLeft < 6)
                    {
                        string mess = "";
                        if (iDaysLeft == 0)
                        {
                            mess = "Your account will expire today. To renew account please contact to vendor.";
                        }
                        else
                        {
                            mess = "Your account is going to expire after " + iDaysLeft.ToString() + " day(s).";
                        }
                        Java.Lang.Runnable rn2 = new Java.Lang.Runnable(() =>
                        {
                            AlertDialog msg = clsCommon.GetMessageBox(this, "Expiry Alert", mess);
                            msg.SetButton((int)DialogButtonType.Positive, "OK", (b, c) => { ProcessOnLoginResponseI(); });
                            msg.Show();
                        });
                        clsStatic.mHandler.Post(rn2);
                    }
                    else
                    {
                        ProcessOnLoginResponseI();
                    }
                }
                else
                {
                    // A rejected logon closes the connection before the reason is shown, so a
                    // retry connects afresh.
                    objTcpSocket.DisconnectClient(state);
                    if (objLogonResClient.bIsBlocked)
                    {
                        ShowProgress(false);
                        Java.Lang.Runnable rn2 = new Java.Lang.Runnable(() =>
                        {
                            AlertDialog msg = clsCommon.GetMessageBox(this, "Login Error", objLogonResClient.sBlockMessage);
                            msg.SetButton((int)DialogButtonType.Positive, "OK", (b, c) => { });
                            msg.Show();
                        });
                        clsStatic.mHandler.Post(rn2);
                    }
                    else
                    {
                        ShowProgress(false);
                        Java.Lang.Runnable rn3 = new Java.Lang.Runnable(() =>
                        {
                            try
                            {
                                AlertDialog msg = clsCommon.GetMessageBox(this, "Login Error", clsCommon.GetErrorOrResonMessage(objLogonResClient.shReasonCode));
                                msg.SetButton((int)DialogButtonType.Positive, "OK", (b, c) => { });
                                msg.Show();
                            }
                            catch (Exception ex)
                            {
                                clsErrorWrite.WriteLogFiles(ex);
                            }
                        });
                        clsStatic.mHandler.Post(rn3);
                    }
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Set by the forgot-password dialog. It makes LoginRequestThread send a reset-SMS request
        /// instead of a logon, and it is cleared after each attempt or reply.
        /// </summary>
        bool isForgotPassord = false;
        /// <summary>
        /// When the server demands a password reset, the keep-alive timer is started so the
        /// connection stays open while the user types. The reset dialog is posted to the handler.
        /// Otherwise login finishes at once.
        /// </summary>
        private void ProcessOnLoginResponseI()
        {
            if (clsStatic.objLogonResponseClient.bIsResetPassword)
            {
                Android.Util.Log.Info("WELTEVIA", "***Raise keepalive ");
                clsEventObjects.objEvent.RaiseStartKeepAliveTimer();
                Java.Lang.Runnable rn2 = new Java.Lang.Runnable(() =>
                {
                    ResetPassword();
                });
                clsStatic.mHandler.Post(rn2);
            }
            else
            {
                ProcessOnLoginResponseII();
            }
        }
        /// <summary>
        /// The last step of a successful login. It saves credentials, marks the socket state as
        /// logged on, shows the account expiry date, raises login success and closes this screen.
        /// </summary>
        void ProcessOnLoginResponseII()
        {
            
            try
            {                
                clsCommon.SaveCredential();
                SetTcpSocketState((byte)clsLIBGlobalVar.LoginState.Logon);
                DateTime dt = clsLIBFunction.SecondToDateTime(clsStatic.objLogonResponseClient.iExpireDate);
                Java.Lang.Runnable rn2 = new Java.Lang.Runnable(() =>
                {
                    Toast.MakeText(this, "Account Expiry Date : " + clsLIBFunction.DateFormat_dd_MMM_yyyy(dt), ToastLength.Long).Show();
                });
                clsStatic.mHandler.Post(rn2);
                clsEventObjects.objEvent.RaiseLoginSuccess();
                Finish();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Shows a non-cancelable dialog asking for the user ID and mobile number. When both are
        /// valid it sets the forgot-password flag and goes through the same LoginRequestTask path
        /// as a normal login.
        /// </summary>
        void ForgotPassword()
        {
            try
            {
                View ResetView = LayoutInflater.From(this).Inflate(Resource.Layout.reset_password, null, false);
                var dialog = new Google.Android.Material.Dialog.MaterialAlertDialogBuilder(this, Resource.Style.ThemeOverlay_App_MaterialAlertDialog_Rounded).Create();
                dialog.SetTitle("Forgot Password");
                dialog.SetView(ResetView);
                dialog.SetContentView(Resource.Layout.reset_password);
                dialog.SetCancelable(false);

                Button btnOk = ResetView.FindViewById<Button>(Resource.Id.txtresetOk);
                Button btnClose = ResetView.FindViewById<Button>(Resource.Id.txtresetClose);
                EditText txtUserName = ResetView.FindViewById<EditText>(Resource.Id.txtUserNameOrAddress);
                EditText txtMobile = ResetView.FindViewById<EditText>(Resource.Id.txtMobile);
                btnOk.Click += (b, c) =>
                {
                    txtUserName.Error = null;
                    txtMobile.Error = null;
                    View focusView = null;
                    ulong lMobile = 0;
                    // Only the first empty field, user ID before mobile, gets the mandatory error.
                    if (string.IsNullOrEmpty(txtUserName.Text.Trim()))
                    {
                        txtUserName.Error = GetString(Resource.String.error_mandatory);
                        focusView = txtUserName;
                    }
                    else if (string.IsNullOrEmpty(txtMobile.Text.Trim()))
                    {
                        txtMobile.Error = GetString(Resource.String.error_mandatory);
                        if (focusView == null)
                            focusView = txtMobile;
                    }

                    // The user ID is parsed straight into clsStatic.iUserID, which
                    // ValidatingRequest skips in this flow. The mobile must then parse as an
                    // unsigned number and have at least 10 characters, so "98765" fails with
                    // "Invalid mobile no.".
                    if (UInt32.TryParse(txtUserName.Text.Trim(), out clsStatic.iUserID) == false)
                    {
                        txtUserName.Error = "Invalid detail(s)";
                        if (focusView == null)
                            focusView = txtUserName;
                    }
                    else if (ulong.TryParse(txtMobile.Text.Trim(), out lMobile) == false)
                    {
                        txtMobile.Error = "Invalid detail(s)";
                        if (focusView == null)
                            focusView = txtMobile;
                    }
                    else if (txtMobile.Text.Trim().Length < 10)
                    {
                        txtMobile.Error = "Invalid mobile no.";
                        if (focusView == null)
                            focusView = txtMobile;
                    }
                    if (focusView != null)
                        focusView.RequestFocus();
                    else
                    {
                        dialog.Dismiss();
                        sMobile = txtMobile.Text.Trim();
                        isForgotPassord = true;
                        LoginRequestTask();
                    }
                };
                btnClose.Click += (c, i) =>
                {
                    dialog.Dismiss();
                };
                dialog.Show();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        /// <summary>
        /// Posts the outcome message of a reset-SMS request to the handler.
        /// </summary>
        void ForgotPasswordResponse(bool bSusscess)
        {
            Java.Lang.Runnable rn2 = new Java.Lang.Runnable(() =>
            {
                try
                {
                    string msgb;
                    if (bSusscess)
                        msgb = "Password SMS set to your mobile.";
                    else
                        msgb = "Unable to reset password.";
                    AlertDialog msg = clsCommon.GetMessageBox(this, "Forgot Password", msgb);
                    msg.SetButton((int)DialogButtonType.Positive, "OK", (b, c) => { });
                    msg.Show();
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            });
            clsStatic.mHandler.Post(rn2);
        }
        /// <summary>
        /// Shows a non-cancelable dialog for a new password. The new and confirm fields must be
        /// filled in, must match, and must be at least 4 characters, so "abc" fails and "abcd"
        /// passes.
        /// </summary>
        void ResetPassword()
        {
            try
            {
                AppCompatDialog dialog = new AppCompatDialog(this, Resource.Style.ThemeOverlay_App_MaterialAlertDialog_Rounded);
                dialog.SetContentView(Resource.Layout.login_change_password);
                dialog.SetTitle("Reset Password");

                dialog.SetCancelable(false);

                Button btnOk = dialog.FindViewById<Button>(Resource.Id.btnChangePasswordOk);
                EditText txtNewResetPassword = dialog.FindViewById<EditText>(Resource.Id.txtNewResetPassword);
                EditText txtConfirmResetPassword = dialog.FindViewById<EditText>(Resource.Id.txtConfirmResetPassword);
                btnOk.Click += (b, c) =>
                {
                    txtNewResetPassword.Error = null;
                    txtConfirmResetPassword.Error = null;
                    View focusView = null;
                    if (string.IsNullOrEmpty(txtNewResetPassword.Text.Trim()))
                    {
                        txtNewResetPassword.Error = GetString(Resource.String.error_mandatory);
                        focusView = txtNewResetPassword;
                    }
                    else if (string.IsNullOrEmpty(txtConfirmResetPassword.Text.Trim()))
                    {
                        txtConfirmResetPassword.Error = GetString(Resource.String.error_mandatory);
                        if (focusView == null)
                            focusView = txtConfirmResetPassword;
                    }
                    else if (txtNewResetPassword.Text.Trim() != txtConfirmResetPassword.Text.Trim())
                    {
                        txtConfirmResetPassword.Error = GetString(Resource.String.errPassordNotMatch);
                        if (focusView == null)
                            focusView = txtConfirmResetPassword;
                    }
                    else if (txtNewResetPassword.Text.Trim().Length < 4)
                    {
                        txtNewResetPassword.Error = GetString(Resource.String.errInvalidPassword);
                        if (focusView == null)
                            focusView = txtNewResetPassword;
                    }
                    if (focusView != null)
                        focusView.RequestFocus();
                    else
                    {
                        // The password is sent only on a live connection, and the dialog then
                        // closes. If the connection is down, an error is shown and the dialog
                        // stays open.
                        if (objTcpState.wSocket != null && objTcpState.wSocket.Connected)
                        {
                            // Kept until the server confirms through UserPasswordReset, when
                            // ChangePasswordNotificationEndUser adopts it.
                            newPasswordStr = txtNewResetPassword.Text.Trim();
                            clsStructOperation.SendDynamicDataStringMessage((ushort)enumMessageCode.UserPasswordReset, txtNewResetPassword.Text.Trim(), objTcpState);
                            dialog.Dismiss();
                        }
                        else
                        {
                            AlertDialog msg = clsCommon.GetMessageBox(this, "Error Message", "Server disconnected.");
                            msg.SetButton((int)DialogButtonType.Positive, "OK", (f, i) => { });
                            msg.Show();                            
                        }
                    }
                };
                dialog.Show();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);

            }
        }
        #endregion
        /// <summary>
        /// Handles the server's reply to a password change. The reply text must convert to 1 for
        /// success, in which case the new password becomes clsStatic.sPassword and
        /// ProcessOnLoginResponseII saves it and finishes login. Any other number shows an error
        /// whose OK reopens the reset dialog. Text that is not a number throws and is only logged.
        /// </summary>
        void ChangePasswordNotificationEndUser(byte[] bReceivePacket)
        {
            try
            {
                if(Convert.ToInt16(clsStructOperation.GetDynamicDataString(bReceivePacket)) == 1)
                {
                    clsStatic.sPassword = newPasswordStr;
                    ProcessOnLoginResponseII();
                }
                else
                {                    
                    Java.Lang.Runnable rn2 = new Java.Lang.Runnable(() =>
                    {
                        try
                        {
                            AlertDialog msg = clsCommon.GetMessageBox(this, "Error", "Unable to change password.");
                            msg.SetButton((int)DialogButtonType.Positive, "OK", (b, c) => { ResetPassword(); });
                            msg.Show();
                        }
                        catch (Exception ex)
                        {
                            clsErrorWrite.WriteLogFiles(ex);
                        }
                    });
                    clsStatic.mHandler.Post(rn2);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
    }
}

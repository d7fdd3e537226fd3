/*
 * Shows and edits the user's settings. The alert switches mirror flags in
 * clsStatic.objLogonResponseClient, while order confirmation and the default order type live in
 * clsStatic and are saved to ob.xml in FilesDir. The log folder is picked through
 * ExplorerActivity. RefreshSettings copies current values into the widgets on create and resume,
 * with isRefreshing raised so the change handlers ignore those writes. An alert change is sent to
 * the server through clsStatic.contextMDIActivity, and the switches are later reset from the logon
 * values; order settings change clsStatic at once and rewrite the XML file.
 */
using System;
using System.IO;
using System.Xml;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using WELTEVIA.APP.Classes;
using WELTEVIACommonLIB;
using WELTEVIAGlobalObject;

namespace WELTEVIA.APP.Activity
{
    [Activity(Label = "Settings", Theme = "@style/AppTheme")]
    public class SettingsActivity : AppCompatActivity
    {
        /// <summary>
        /// OnActivityResult matches this request code to recognise the folder picker's reply.
        /// </summary>
        const int REQUEST_LOG_FOLDER = 101;
        /// <summary>
        /// This callback is used only on Android 13 (Tiramisu) and later, and OnDestroy unregisters
        /// it.
        /// </summary>
        BackInvokeCallback callBack13;
        SwitchCompat swEmailAlert, swSmsAlert, swVoiceAlert;
        CheckBox chkOrderConfirmation;
        RadioButton rbDefaultLimit, rbDefaultMarket;
        TextView txtLogFolder;
        /// <summary>
        /// Raised while RefreshSettings writes widget states, so that CheckedChange handlers skip
        /// those writes instead of saving them or sending them back.
        /// </summary>
        bool isRefreshing = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_settings);
                swEmailAlert = FindViewById<SwitchCompat>(Resource.Id.swEmailAlert);
                swSmsAlert = FindViewById<SwitchCompat>(Resource.Id.swSmsAlert);
                swVoiceAlert = FindViewById<SwitchCompat>(Resource.Id.swVoiceAlert);
                chkOrderConfirmation = FindViewById<CheckBox>(Resource.Id.chkOrderConfirmation);
                rbDefaultLimit = FindViewById<RadioButton>(Resource.Id.rbDefaultLimit);
                rbDefaultMarket = FindViewById<RadioButton>(Resource.Id.rbDefaultMarket);
                txtLogFolder = FindViewById<TextView>(Resource.Id.txtLogFolder);

                RefreshSettings();

                swEmailAlert.CheckedChange += (s, e) => ChangeTradeAlert(AlertType.Email, e.IsChecked);
                swSmsAlert.CheckedChange += (s, e) => ChangeTradeAlert(AlertType.SMS, e.IsChecked);
                swVoiceAlert.CheckedChange += (s, e) => ChangeTradeAlert(AlertType.Voice, e.IsChecked);
                // Saves only user changes; a refresh that sets the box does not write ob.xml.
                chkOrderConfirmation.CheckedChange += (s, e) =>
                {
                    if (!isRefreshing)
                    {
                        clsStatic.IsOrderCofirmationRequired = e.IsChecked;
                        SaveOrderSettings();
                    }
                };
                // Each radio fires on both check and uncheck, and both mappings give the same
                // value for one switch, so ChangeDefaultOrderPrice saves on the first event and
                // ignores the second.
                rbDefaultLimit.CheckedChange += (s, e) => ChangeDefaultOrderPrice(e.IsChecked ? "Limit" : "Market");
                rbDefaultMarket.CheckedChange += (s, e) => ChangeDefaultOrderPrice(e.IsChecked ? "Market" : "Limit");
                txtLogFolder.Click += (s, e) => StartActivityForResult(new Intent(this, typeof(ExplorerActivity)), REQUEST_LOG_FOLDER);

                // Below Android 13, back handling goes through OnBackPressedDispatcher; from 13
                // on, it goes through BackInvokeCallback.
                if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                {
                    OnBackPressedDispatcher.AddCallback(this, new BackPressedCallback(this));
                }
                else
                {
                    callBack13 = new BackInvokeCallback(this);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            RefreshSettings();
        }

        private void RefreshSettings()
        {
            // The flag is lowered after the catch, so a failed refresh does not leave the handlers
            // muted.
            isRefreshing = true;
            try
            {
                var objLogon = clsStatic.objLogonResponseClient;
                // A switch for an alert the server does not allow is disabled but still shows its
                // on or off state.
                swEmailAlert.Enabled = objLogon.bIsEmailAlertAllowed;
                swEmailAlert.Checked = objLogon.bIsEmailAlertOn;
                swSmsAlert.Enabled = objLogon.bIsSmsAlertAllowed;
                swSmsAlert.Checked = objLogon.bIsSmsAlertOn;
                swVoiceAlert.Enabled = objLogon.bIsVoiceAlertAllowed;
                swVoiceAlert.Checked = objLogon.bIsVoiceAlertOn;
                chkOrderConfirmation.Checked = clsStatic.IsOrderCofirmationRequired;
                // Any value other than "Market" shows as Limit, just as OrderEntryDialog treats
                // only "Market" as a market order.
                rbDefaultLimit.Checked = clsStatic.DefaultOrderPrice != "Market";
                rbDefaultMarket.Checked = clsStatic.DefaultOrderPrice == "Market";
                txtLogFolder.Text = clsLIBGlobalVar.LogFileDirPath;
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
            isRefreshing = false;
        }

        /// <summary>
        /// Changes no local flag itself. It sends the request only when the alert is allowed and
        /// the socket is connected, then schedules RefreshSettings, which resets the switch to the
        /// logon value, so a refused or failed change snaps back.
        /// </summary>
        private void ChangeTradeAlert(AlertType at, bool value)
        {
            if (isRefreshing)
            {
                return;
            }
            var objLogon = clsStatic.objLogonResponseClient;
            // Any type other than Email or SMS counts as Voice.
            bool isAllowed = at == AlertType.Email ? objLogon.bIsEmailAlertAllowed : at == AlertType.SMS ? objLogon.bIsSmsAlertAllowed : objLogon.bIsVoiceAlertAllowed;
            try
            {
                // A disallowed alert sends nothing, and the refresh posted below with no delay
                // flips the switch back.
                if (!isAllowed)
                {
                    Toast.MakeText(this, "This alert is not allowed.", ToastLength.Short).Show();
                }
                else if (clsLIBGlobalVar.objTcpState.wSocket != null && clsLIBGlobalVar.objTcpState.wSocket.Connected)
                {
                    clsStatic.contextMDIActivity.SendTradeAlert(at, value);
                }
                else
                {
                    clsCommon.ShowOKMessageBox(this, "Error Message", "Unable to save data. Server is disconnected.");
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
            // The switches follow the logon values, which the server's echo (144) sets.
            clsStatic.mHandler.PostDelayed(new Java.Lang.Runnable(RefreshSettings), isAllowed ? 1000 : 0);
        }

        /// <summary>
        /// Skips calls made during a refresh and calls that would not change the value, so one
        /// radio switch saves once.
        /// </summary>
        private void ChangeDefaultOrderPrice(string sPrice)
        {
            if (isRefreshing || clsStatic.DefaultOrderPrice == sPrice)
            {
                return;
            }
            clsStatic.DefaultOrderPrice = sPrice;
            // The refresh re-syncs both radios under isRefreshing before the file is written.
            RefreshSettings();
            SaveOrderSettings();
        }

        /// <summary>
        /// Loads ob.xml, rewrites two attributes on the first OrderBook element and saves the file.
        /// A missing file, element or attribute throws and shows the error box instead of the
        /// toast, while the clsStatic values stay changed in memory.
        /// </summary>
        private void SaveOrderSettings()
        {
            try
            {
                string sPath = Path.Combine(FilesDir.AbsolutePath, "ob.xml");
                XmlDocument objXmlDocument = new XmlDocument();
                objXmlDocument.Load(sPath);
                XmlNode objNode = objXmlDocument.GetElementsByTagName("OrderBook").Item(0);
                objNode.Attributes["OrderCofirmationRequired"].Value = clsStatic.IsOrderCofirmationRequired.ToString();
                objNode.Attributes["DefaultOrderPrice"].Value = clsStatic.DefaultOrderPrice;
                objXmlDocument.Save(sPath);
                Toast.MakeText(this, "Information successfully saved.", ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
                clsCommon.ShowOKMessageBox(this, "Save", "An error occured to saving data.");
            }
        }

        /// <summary>
        /// Takes the folder from the "GetPath" extra and creates its ApplicationLog subfolder
        /// before switching LogFileDirPath. A folder that cannot be used therefore throws first and
        /// leaves the old path in place.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode != REQUEST_LOG_FOLDER || resultCode != Result.Ok || data == null)
            {
                return;
            }
            try
            {
                string sPath = data.GetStringExtra("GetPath");
                Directory.CreateDirectory(Path.Combine(sPath, "ApplicationLog"));
                clsLIBGlobalVar.LogFileDirPath = sPath;
                txtLogFolder.Text = sPath;
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
                clsCommon.ShowOKMessageBox(this, "Log Folder", "Unable to use this folder.");
            }
        }

        /// <summary>
        /// Back on this screen simply finishes it.
        /// </summary>
        public void OnBackPressed1()
        {
            Finish();
        }

        protected override void OnDestroy()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                callBack13?.UnRegister();
            }
            base.OnDestroy();
        }
    }
}

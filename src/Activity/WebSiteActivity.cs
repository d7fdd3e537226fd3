/*
 * Shows a live rate board: symbols from a web service fill a list, prices pushed over a websocket
 * update single rows, and news headlines rotate under a repeating fade animation. On first
 * creation a background thread loads the symbols, contact details, announcement and headlines,
 * retrying every 3 seconds until one pass completes, and posts the list rebuild to
 * clsStatic.mHandler. After recreation the rows and headlines come back from the saved bundle
 * instead. OnStart opens a fresh socket; a "connected" message starts a keep-alive loop that
 * pings, refetches news and reconnects, while OnStop and CloseConnection cancel that loop and drop
 * the socket.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content.PM;
using WELTEVIA.APP.AppWebService;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.ViewHolder.WebSiteHolders;
using WELTEVIACommonLIB;
using WELTEVIAGlobalObject;
using Java.Lang;
using Java.Util;
using Java.Util.Concurrent;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;
using static Android.Views.Animations.Animation;
using static Android.Views.View;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using Thread = Java.Lang.Thread;

namespace WELTEVIA.APP.Activity
{
    [Activity(Label = "QUADELIO", Theme = "@style/AppTheme_NoActionBar")]
    public class WebSiteActivity : AppCompatActivity
    {
        AppWebService.AppWebService objWebService;
        ListView lstViewRows;
        /// <summary>
        /// Backing list shared with the adapter. The fresh load clears and refills it in place, so
        /// the adapter built over it sees the new rows. Each row's SymbolIndex equals its position
        /// here, and Wsc_OnWSMessage relies on that to find the row's view.
        /// </summary>
        List<WebSiteItem> lstGridRowValues;
        WebSiteAdapter objGridRowAdapter;
        TextView lblUpdateTime, lblConnectionStatus, lblNewsHeadline, lblNewsLastUpdate;
        ImageView imgConnectionStatus;
        LinearLayout linListParentWebsite;
        ProgressBar progConnectionStatusWebSite;
        /// <summary>
        /// Replaced on every OnStart. CloseConnection sets it to null only when it was connected at
        /// that moment.
        /// </summary>
        clsQUADELIOSocket wsc;
        /// <summary>
        /// Split on "###". The last element holds the last-update text shown in lblNewsLastUpdate,
        /// and the earlier elements are headlines.
        /// </summary>
        string[] arrNewsHeadline;
        /// <summary>
        /// Set on the first failed load so the network error dialog appears once, while the retries
        /// continue.
        /// </summary>
        bool IsLoadingError = false;
        Button btnWhatsApp;
        TextView lblAnnouceWebSite;
        /// <summary>
        /// fSize is passed to the adapter. fRowHeight is the dp added per row when sizing the list
        /// container.
        /// </summary>
        float fSize, fRowHeight;
        /// <summary>
        /// Only created on API 33 and later, so it stays null on older versions.
        /// </summary>
        BackInvokeCallback callBack13;
        /// <summary>
        /// Unregisters the back-invoke callback that OnCreate created on API 33 and later. The null
        /// check covers a callback that was never created.
        /// </summary>
        protected override void OnDestroy()
        {
            // Check if the API level is 33 (TIRAMISU) or higher then unregister the  BackInvokeCallback.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                if (callBack13 != null)
                    callBack13.UnRegister();
            }
            base.OnDestroy();
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_websiteinfo);
            objWebService = new AppWebService.AppWebService();

            // Register an OnBackPressedCallback to handle the back button press.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
            {
                // Below API 33 the back press goes through the AndroidX dispatcher, tied to this
                // activity's lifecycle. On 33 and later a BackInvokeCallback is kept in callBack13
                // so OnDestroy and OnBackPressed1 can unregister it.
                OnBackPressedDispatcher.AddCallback(this, new Classes.BackPressedCallback(this));
            }
            else
            {
                // Create an instance of  BackInvokeCallback.
                callBack13 = new BackInvokeCallback(this);
            }
            // Set the font size and row height based on the device orientation
            fSize = Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait ? 16 : 20;
            // Portrait gives 16 sp text and 32 dp rows; landscape gives 20 and 37. For example,
            // five symbols in portrait size the list to 5 × 32 + 3 = 163 dp on a fresh load.
            fRowHeight = Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait ? 32 : 37;
            

            lblNewsLastUpdate = FindViewById<TextView>(Resource.Id.lblHeadLineDate_web);
            lblNewsHeadline = FindViewById<TextView>(Resource.Id.lblNewsStock_web);
            lblUpdateTime = FindViewById<TextView>(Resource.Id.lblLastUpdated_web);
            lblConnectionStatus = FindViewById<TextView>(Resource.Id.lblConnectionStatus_web);
            imgConnectionStatus = FindViewById<ImageView>(Resource.Id.ConnectionImage_web);
            progConnectionStatusWebSite = FindViewById<ProgressBar>(Resource.Id.ConnectionProgressWebSite);
            
            lstGridRowValues = new List<WebSiteItem>();

            lstViewRows = FindViewById<ListView>(Resource.Id.listRows_WebSite);
            // In the restore path this adapter is replaced by one built over the restored rows
            // before it is attached to the list.
            objGridRowAdapter = new WebSiteAdapter(this, lstGridRowValues, fSize);

            lblAnnouceWebSite = FindViewById<TextView>(Resource.Id.lblAnnounceWebSite);
            btnWhatsApp = FindViewById<Button>(Resource.Id.btnWhatsAppWebSite);
            // Starts grey. The background load turns it blue and enables it once
            // clsStatic.sWhatsAppNo is non-empty.
            btnWhatsApp.SetTextColor(Color.ParseColor("#808080"));
            btnWhatsApp.Click += (b, c) =>
            {
                // The number is read when the button is clicked, so the link uses whatever
                // clsCommon.GetContactDetails stored during the load.
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://api.whatsapp.com/send?phone=" + clsStatic.sWhatsAppNo + "&text=" + "Hi"));
                StartActivity(intent);
            };

            // At this point wsc is still null, so the posted update shows "Connecting..." with the
            // progress bar.
            UpdateConnetionLabel();
            var fheight = 0f;
            if (savedInstanceState != null)
            {
                // OnSaveInstanceState stored the adapter itself as a parcelable. Its items are
                // copied into the new list, and a fresh adapter is built over that list.
                var oGridRowAdapter = (WebSiteAdapter)savedInstanceState.GetParcelable("datasource");
                
                // get the items from the adapter
                for (int i = 0; i < oGridRowAdapter.Count; i++)
                {
                    lstGridRowValues.Add(oGridRowAdapter[i]);
                    // Each restored row adds one row height; for example, four rows in landscape
                    // give 148 dp.
                    fheight += fRowHeight;
                }
                // create a new adapter
                objGridRowAdapter = new WebSiteAdapter(this, lstGridRowValues,fSize);
                // Headline
                arrNewsHeadline = savedInstanceState.GetStringArray("arrnews");
             
                // set the required height to fit the content
                SetGridHeight(fheight);
                // Headline scrolling showing each headline for 8 seconds
                NewsHeadLineBlinking();
            }
            else
            {
                // The web service calls block, so they run on a background thread. Each failing
                // pass waits 3 seconds and retries until the screen is destroyed. A pass that
                // completes ends the loop through the break.
                new Thread(() =>
                {
                    // IsDestroyed stops the retries once the screen is gone. Without it, a device
                    // that stays offline would keep this thread calling the service.
                    while (!IsDestroyed)
                    {
                        try
                        {
                            // Get the symbols seq of the listView
                            var symbols = objWebService.GetSymbolSeq();
                         
                            // update object with Traders Contact numbers
                            clsCommon.GetContactDetails();
                            // An empty string leaves the announcement label unchanged.
                            string sAnnouce = objWebService.GetAnnounceString();

                            // Entries are comma separated, and each one is split on '-' into name,
                            // numeric ID and lot text. For example, "X-7-1kg" becomes Symbol "X",
                            // SymbolID 7 and LotDesc "[1kg]".
                            var arrysymbols = symbols.Split(new Char[] { ',' });

                            // UI operations from different thread
                            Runnable runnable = new Runnable(() =>
                            {
                                try 
                                { 
                                    // Runs on the handler. fheight is the same captured local used
                                    // by the restore path, so it is reset before summing.
                                    lstGridRowValues.Clear();
                                    fheight = 0;
                                    for (int i = 0; i < arrysymbols.Length; i++)
                                    {
                                        var arrsymbol = arrysymbols[i].Split(new Char[] { '-' });

                                        // Rows start with a price of 0 and a day change of [0]
                                        // until a socket message for that ID arrives or a cached
                                        // one is replayed.
                                        var gridRow = new WebSiteItem
                                        {
                                            SymbolID = Convert.ToInt32(arrsymbol[1]),
                                            SymbolIndex = i,
                                            Symbol = arrsymbol[0],
                                            LotDesc = "[" + arrsymbol[2] + "]",
                                            DayChge = "[0]",
                                            Price = "0",
                                        };

                                        lstGridRowValues.Add(gridRow);

                                        fheight += fRowHeight;
                                    }
                                    // Adds a fixed 3 dp on top of the row heights before the
                                    // container is resized.
                                    fheight += 3;
                                    SetGridHeight(fheight);

                                    if (clsStatic.sWhatsAppNo != "")
                                    {
                                        btnWhatsApp.Enabled = true;
                                        btnWhatsApp.SetTextColor(Color.ParseColor("#1287FD"));
                                    }

                                    // Redraws the rows from the rebuilt list so the new symbols
                                    // appear.
                                    objGridRowAdapter.NotifyDataSetChanged();

                                    // Light of rates restarts on minization
                                    foreach (var rates in cDictPrevLiveRate.Values)
                                    {
                                        // Replays the last cached message for each symbol ID, so
                                        // rows rebuilt after returning to the screen show the
                                        // latest known rates instead of zeros. Wsc_OnWSMessage
                                        // fills the cache.
                                        Wsc_OnWSMessage(rates);
                                    }


                                    if (sAnnouce != "")
                                    {
                                        lblAnnouceWebSite.SetText(sAnnouce, TextView.BufferType.Normal);
                                    }
                                }
                                catch (Exception )
                                {
                                }
                            });

                            // A parse failure inside the runnable is swallowed there. It never
                            // reaches the retry loop, so the load counts as complete.
                            clsStatic.mHandler.Post(runnable);


                            // Still on the background thread, so the headline fetch blocks here.
                            // Only the display step is posted to the handler.
                            GetNewsHeadlines();

                            //Getting CPU Arch
                            var deviceAbi = "";
                            try
                            {
                                // Falls back to the os.arch system property if reading the ABI
                                // throws a Java exception; deviceAbi stays empty if both fail.
                                deviceAbi = Build.CpuAbi.ToString();
                            }
                            catch (Java.Lang.Exception ex)
                            {
                                try
                                {
                                    deviceAbi = JavaSystem.GetProperty("os.arch");
                                }
                                catch (Java.Lang.Exception ex1)
                                {
                                }
                            }

                            

                            try
                            {
                                //Getting App Version Code
                                PackageInfo pInfo;
                                // API 33 and later use the PackageInfoFlags overload. Older
                                // versions take the plain int flags.
                                if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                                {
                                    pInfo = PackageManager.GetPackageInfo(PackageName, 0);
                                }
                                else
                                {
                                    pInfo = PackageManager.GetPackageInfo(PackageName, PackageManager.PackageInfoFlags.Of(0));
                                }
                                var version = PackageInfoCompat.GetLongVersionCode(pInfo);

                                // Joins the version code, Android release, brand, model, ABI, and
                                // total and available memory in GB with '#'.
                                var sConnectionLog = version.ToString() + "#" + Build.VERSION.Release + "#" + Build.Brand + "#" + Build.Model + "#" + deviceAbi + "#" + GeMemoryInfo();

                                objWebService.ConnectionLogWebsiteAsync(sConnectionLog);
                            }
                            catch (Java.Lang.Exception ex)
                            {
                            }

                            // Only reached when every earlier step in this pass finished without
                            // an exception that reached the outer catch.
                            clsCommon.DeleteOldErrorFile();
                        }
                        catch (Exception ex)
                        {
                            // Any failure, from the web calls or the split, lands here. The dialog
                            // is posted to the handler because this code runs on the background
                            // thread.
                            if (!IsLoadingError)
                            {
                                IsLoadingError = true;

                                Runnable runnable = new Runnable(() =>
                                {
                                    var dialog = clsCommon.GetMessageBox(this, "Network Error", "Internet may not working. Please check internet connection.");
                                    dialog.SetButton((int)DialogButtonType.Positive, "OK", (c, d) =>
                                    {
                                    });
                                    dialog.Show();
                                });

                                clsStatic.mHandler.Post(runnable);
                            }


                            // Waits 3 seconds and repeats the whole pass, re-fetching everything.
                            // The break below ends the loop after a successful pass.
                            Thread.Sleep(3000);
                            continue; 
                        }
                        break; 
                    }
                }).Start();
            }

            // Attached for both paths. On a fresh load the list is still empty here and fills when
            // the posted runnable calls NotifyDataSetChanged.
            lstViewRows.Adapter = objGridRowAdapter;
            
            Button btnPoweredByText = FindViewById<Button>(Resource.Id.lblFSTPLinWeb);
            Button btnNews = FindViewById<Button>(Resource.Id.btnNews_web);
            ImageView imgNews = FindViewById<ImageView>(Resource.Id.imgNews_web);
            btnNews.Click += (b, c) =>
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://jeweller.example/news.aspx"));
                StartActivity(intent);
            };

            // The powered-by button and the news image share one handler that opens the vendor
            // site. The news button above opens the news page.
            btnPoweredByText.Click += BtnPoweredBy_Click;
            imgNews.Click += BtnPoweredBy_Click;

            Button btnLogin = FindViewById<Button>(Resource.Id.btnLogin_web);
            ImageView imgLogin = FindViewById<ImageView>(Resource.Id.imgLogin_web);
            // The button and the icon share one handler, which raises the login event and finishes
            // this activity.
            btnLogin.Click += BtnLogin_Click;
            imgLogin.Click += BtnLogin_Click;


            Button btnPhone1 = FindViewById<Button>(Resource.Id.btnPhone1_web);
            Button btnPhone2 = FindViewById<Button>(Resource.Id.btnPhone2_web);
            Button btnPhone3 = FindViewById<Button>(Resource.Id.btnPhone3_web);
            // ActionDial only opens the dialer with the number filled in. It places no call, so no
            // call permission is involved.
            btnPhone1.Click += (b, c) =>
            {
                // Call
                try
                {
                    // =============== Show Dialer
                    Intent intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + "+910000000001"));
                    StartActivity(intent);
                } catch (Exception exx)
                 {
                }
            };

            btnPhone2.Click += (b, c) =>
            {
                // Call
                try
                {
                    Intent intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + "+910000000002"));
                    StartActivity(intent);
                }
                catch (Exception exx)
                {
                }
            };

            btnPhone3.Click += (b, c) =>
            {
                // Call
                try
                {
                    Intent intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + "+910000000003"));
                    StartActivity(intent);
                }
                catch (Exception exx)
                {
                }
            };

            // Each mail button opens an email app addressed to its own fixed address.
            Button btnMail1 = FindViewById<Button>(Resource.Id.btnMail1_web);
            Button btnMail2 = FindViewById<Button>(Resource.Id.btnMail2_web);
            btnMail1.Click += BtnMail1_Click;
            btnMail2.Click += BtnMail2_Click;
            
            // OnStart has not run yet, so wsc is still null and the label again shows
            // "Connecting...".
            UpdateConnetionLabel();
        }

        /// <summary>
        /// Converts dp to pixels using the main activity's display metrics and sets the container's
        /// width to -1, which is MatchParent. For example, 163 dp at density 2.0 gives 326 px.
        /// </summary>
        private void SetGridHeight(float fheight)
        {
            linListParentWebsite = FindViewById<LinearLayout>(Resource.Id.linListParentWebsite);
            var parms = linListParentWebsite.LayoutParameters;
            parms.Height = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, fheight, clsStatic.contextMainActivity.Resources.DisplayMetrics);
            parms.Width = -1;
            linListParentWebsite.LayoutParameters = parms;
        }

        /// <summary>
        /// The two integer divisions give whole megabytes, and dividing by 1024 as a double gives
        /// GB. For example, 4,000,000,000 bytes becomes 3814 MB, then 3.7246, formatted as "3.72".
        /// With "##.##" a value below 1 has no leading zero, so 0.5 prints as ".5".
        /// </summary>
        private string GeMemoryInfo()
        {
            ActivityManager actManager = (ActivityManager)GetSystemService(ActivityService);
            ActivityManager.MemoryInfo memInfo = new ActivityManager.MemoryInfo();
            actManager.GetMemoryInfo(memInfo);
            return string.Format("{0:##.##}", Convert.ToDouble(memInfo.TotalMem / 1024 / 1024) / 1024) + "#" + string.Format("{0:##.##}", Convert.ToDouble(memInfo.AvailMem / 1024 / 1024) / 1024);
        }

        /// <summary>
        /// True only within 2 seconds after the first back press.
        /// </summary>
        bool doubleBackToExitPressedOnce = false;

        /// <summary>
        /// The first press shows a toast and arms the flag, and a delayed runnable clears it after
        /// 2000 ms. A second press inside that window unregisters the API 33 callback and raises
        /// the app-finish event. This method does not finish the activity itself.
        /// </summary>
        public void OnBackPressed1()
        {
            if (doubleBackToExitPressedOnce)
            {
                try
                {
                    callBack13?.UnRegister();
                }
                catch (Exception ex)
                {
                }

                clsEventObjects.objEvent.RaiseFinishApp();
                return;
            }

            Toast.MakeText(this, "Press BACK again to exit.", ToastLength.Short).Show();

            doubleBackToExitPressedOnce = true;
            Runnable delayToAccepDoubleBackPress = new Runnable(() =>
            {
                doubleBackToExitPressedOnce = false;
            });

            clsStatic.mHandler.PostDelayed(delayToAccepDoubleBackPress, 2000);
        }

        /// <summary>
        /// Closes the socket and keep-alive loop, sets clsStatic.IsForceClose, then finishes. Any
        /// exception is written to the log file.
        /// </summary>
        void FinishApp()
        {
            try
            {
                CloseConnection();
                clsStatic.IsForceClose = true;
                Finish();
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// ActionSendto with a mailto URI lets only email apps handle the intent.
        /// </summary>
        private void BtnMail2_Click(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:" + "spot@jeweller.example"));

                StartActivity(intent);
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        private void BtnMail1_Click(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:" + "info@jeweller.example"));

                StartActivity(intent);
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Raises the login event and then closes this screen.
        /// </summary>
        private void BtnLogin_Click(object sender, EventArgs e)
        {
            clsEventObjects.objEvent.RaiseStartLogin();
            this.Finish();
        }

        private void BtnPoweredBy_Click(object sender, EventArgs e)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://www.vendor.example"));
                StartActivity(intent);
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Index of the next headline to show. GetNewsHeadlines resets it, and Anim_AnimationRepeat
        /// advances it, both inside runnables posted to the handler.
        /// </summary>
        int iNewsCnt = 0;

        /// <summary>
        /// Reads the current element first, so a null array or an index past the end throws. The
        /// outer catch swallows that before any animation starts. Otherwise it posts an endless
        /// fade from 0.5 to 1.0 alpha lasting 8 seconds after a 300 ms offset, and each repeat
        /// swaps in the next headline.
        /// </summary>
        private void NewsHeadLineBlinking()
        {
            try
            {
                // Initial Head Line
                var sTxt = arrNewsHeadline[iNewsCnt];

                Runnable runnableStartBlinking = new Runnable(() =>
                {
                    try
                    {
                        var anim = new AlphaAnimation(0.5f, 1.0f);

                        // time for blinking
                        anim.Duration = 8000;

                        //time Wait
                        anim.StartOffset = 300;
                        anim.RepeatMode = RepeatMode.Restart;
                        // -1 is Animation.Infinite, so the animation and its repeat events run
                        // until the view's animation is replaced.
                        anim.RepeatCount = -1;

                        // The text changes only on repeat events, so the first 8-second cycle
                        // keeps whatever text the label already had.
                        anim.AnimationRepeat += Anim_AnimationRepeat;

                        // start the animation
                        lblNewsHeadline.StartAnimation(anim);

                    }
                    catch (Exception ex)
                    {
                        WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                    }
                });

                clsStatic.mHandler.Post(runnableStartBlinking);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Blocking fetch, called from the initial load and from AliveTask. The array is replaced
        /// right away, while showing the update time and restarting the animation are posted to the
        /// handler.
        /// </summary>
        private void GetNewsHeadlines()
        {
            try
            {
                var sNews = objWebService.GetNewsHeadlines();
                // StringSplitOptions.None keeps empty parts so positions stay fixed. For example,
                // "A###B###C###t" gives four elements with t last.
                arrNewsHeadline = sNews.Split(new string[] { "###" }, StringSplitOptions.None);

                Runnable runnableShowHeadlines = new Runnable(() =>
                {
                    try
                    {
                        lblNewsLastUpdate.Text = arrNewsHeadline[arrNewsHeadline.Length - 1];
                        // A refreshed list may be shorter than the last one, so its rotation
                        // starts again from the first headline.
                        iNewsCnt = 0;
                        NewsHeadLineBlinking();
                    }
                    catch (Exception ex)
                    {
                    }
                });

                clsStatic.mHandler.Post(runnableShowHeadlines);
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Shows element iNewsCnt, then advances and wraps when the counter reaches Length - 2.
        /// With four elements, Length - 2 is 2, so indices 0 and 1 are shown, then 0 again.
        /// </summary>
        private void Anim_AnimationRepeat(object sender, AnimationRepeatEventArgs e)
        {
            // A single element holds only the update text, so there is nothing to rotate.
            if (arrNewsHeadline.Length > 1)
            {
                Runnable runnableNextHeadline = new Runnable(() =>
                {
                    try
                    {
                        lblNewsHeadline.Text = arrNewsHeadline[iNewsCnt].Replace("&amp;#039;", "'");
                        iNewsCnt++;
                        if (iNewsCnt == arrNewsHeadline.Length - 2)
                        {
                            iNewsCnt = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                });

                clsStatic.mHandler.Post(runnableNextHeadline);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutStringArray("arrnews", arrNewsHeadline);
            // Stores the adapter object itself. The restore path in OnCreate casts it back to
            // WebSiteAdapter to recover the rows.
            outState.PutParcelable("datasource", objGridRowAdapter);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
        }

        /// <summary>
        /// Runs before OnResume. The order matters: any old socket and keep-alive loop are closed
        /// first, then a new socket gets its handlers before ConnectSync, so messages from the
        /// connect reach Wsc_OnWSMessage.
        /// </summary>
        protected override void OnStart()
        {
            //  Package link open returns back from settoken method which will call OnStart()
            // ensuring that all the initial steps taken - update the UI
            objGridRowAdapter.NotifyDataSetChanged();

            // Also cancels ctsAlive, so a keep-alive loop from an earlier socket stops at its next
            // check.
            CloseConnection();
            wsc = new clsQUADELIOSocket();
            wsc.OnWSMessage += Wsc_OnWSMessage;
            wsc.OnWSOpen += Wsc_OnWSOpen;
            wsc.OnWSClose += Wsc_OnWSClose;
            wsc.SetWebSocketSharpEvents();
            wsc.ConnectSync();
            base.OnStart();
        }

        protected override void OnStop()
        {
            // Drops the socket while the screen is not visible. OnStart builds a new one when the
            // screen returns.
            CloseConnection();
            base.OnStop();
        }

        protected override void OnPause()
        {
            // Closes the socket but keeps the object and its handlers, so OnResume can reconnect
            // the same instance.
            wsc.CloseWebsocketConnection();
            isOnPause = true;
            base.OnPause();
        }

        /// <summary>
        /// Keeps the first OnResume after OnStart from connecting again, because OnStart has
        /// already connected.
        /// </summary>
        bool isOnPause = false;
        protected override void OnResume()
        {
            if (isOnPause)
            {
                wsc.ConnectSync();
                isOnPause = false;
            }
            base.OnResume();
        }

        /// <summary>
        /// Cancels the keep-alive token and the adapter's task. Only a connected socket is
        /// unhooked, closed and set to null. Handlers are removed before the close so closing sends
        /// no more events into this activity.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                ctsAlive.Cancel();
                objGridRowAdapter.CancelTask();
                if (wsc != null && wsc.IsConnected)
                {
                    UpdateConnetionLabel();
                    wsc.OnWSMessage -= Wsc_OnWSMessage;
                    wsc.OnWSOpen -= Wsc_OnWSOpen;
                    wsc.OnWSClose -= Wsc_OnWSClose;
                    wsc.CloseWebsocketConnection();
                    wsc = null;
                }
            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// The socket state is read inside the posted runnable. The label therefore reflects wsc
        /// when the runnable runs, not when this method was called.
        /// </summary>
        void UpdateConnetionLabel()
        {
            Runnable runnable = new Runnable(() =>
            {
                try
                {
                    if (wsc != null && wsc.IsConnected)
                    {
                        lblConnectionStatus.SetText("Connected", TextView.BufferType.Normal);
                        lblConnectionStatus.SetTextColor(Color.DarkGreen);
                        imgConnectionStatus.Visibility = ViewStates.Visible;
                        progConnectionStatusWebSite.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        lblConnectionStatus.SetText("Connecting...", TextView.BufferType.Normal);
                        lblConnectionStatus.SetTextColor(Color.Red);
                        imgConnectionStatus.Visibility = ViewStates.Gone;
                        progConnectionStatusWebSite.Visibility = ViewStates.Visible;
                    }
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                }
            });

            clsStatic.mHandler.Post(runnable);
        }

        /// <summary>
        /// Both handlers are empty. The label changes come from the "connected" message and the
        /// keep-alive loop's polling.
        /// </summary>
        private void Wsc_OnWSClose(string text)
        {
        }
        private void Wsc_OnWSOpen(string text)
        {
        }

        /// <summary>
        /// Live Rate Parsing
        /// </summary>
        /// <param name="message"></param>
        ConcurrentDictionary<string,string> cDictPrevLiveRate = new ConcurrentDictionary<string,string>();
        /// <summary>
        /// Runs on the socket's thread. Any message containing "connected" refreshes the label and
        /// restarts the keep-alive loop. Every other message splits on "^^^" into ID, price, day
        /// change, time and date. For example, "7^^^1234^^^+5^^^10:15^^^d" is cached under ID 7,
        /// and the row with SymbolID 7 is updated on the handler.
        /// </summary>
        private void Wsc_OnWSMessage(string message)
        {
            try
            {
                if (message.IndexOf("connected") >= 0)
                {
                    UpdateConnetionLabel();
                    StartAliveTask();
                }
                else
                {
                    string delimiter = "^^^";
                    var arrdata = message.Split(new string[] { delimiter }, StringSplitOptions.None);
                    // A message with fewer than five fields is dropped and not cached.
                    if (arrdata.Length < 5)
                    {
                        return;
                    }
                    string symbolID = arrdata[0];
                    string symbolPrice = arrdata[1];
                    string symbolDayChange = arrdata[2];
                    string time = arrdata[3];
                    string date = arrdata[4];

                    // Keeps only the latest full message per ID. The loader replays these messages
                    // after rebuilding the rows.
                    cDictPrevLiveRate.AddOrUpdate(symbolID, message, (key, val) => val = message);




                    // A non-numeric ID makes Convert.ToInt32 throw, and the outer catch logs it.
                    // IDs with no matching row are cached but change no view.
                    var gridSymbol = lstGridRowValues.FirstOrDefault(c => c.SymbolID == Convert.ToInt32(symbolID));

                    if (gridSymbol != null)
                    {
                        Runnable runnable = new Runnable(() =>
                        {
                            try
                            {
                                lblUpdateTime.SetText(time, TextView.BufferType.Normal);
                                // Child views exist only for visible rows, so the position is
                                // offset by the first visible one. For example, SymbolIndex 12
                                // with first visible 9 gives child 3. An off-screen row yields a
                                // null view.
                                View viewRow = lstViewRows.GetChildAt(gridSymbol.SymbolIndex - lstViewRows.FirstVisiblePosition);
                                objGridRowAdapter.UpdateView(gridSymbol.SymbolIndex, viewRow, message);
                            }
                            catch (Exception ex)
                            {
                                Android.Util.Log.Error("WELTEVIA", ex.Message + ex.StackTrace);
                            }
                        });
                        clsStatic.mHandler.Post(runnable);
                    }
                }

            }
            catch (Exception ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }

        }

        #region Alive Task

        /// <summary>
        /// Counts 2-second cycles between pings.
        /// </summary>
        int cntKeepAlive = 0;
        
        CancellationTokenSource ctsAlive = new CancellationTokenSource();
        Task tskAlive;

        /// <summary>
        /// Cancels the current token unless it is already cancelled, then installs a fresh source.
        /// AliveTask checks the ctsAlive field on every pass, so a loop that is still running
        /// carries on under the new source and is not started again. A new loop starts only when
        /// none exists or the previous one has completed.
        /// </summary>
        private void StartAliveTask()
        {
            try
            {
                if (ctsAlive.IsCancellationRequested)
                {
                    ctsAlive = new CancellationTokenSource();
                }
                else
                { 
                    ctsAlive.Cancel();
                    ctsAlive = new CancellationTokenSource();
                }
                if (tskAlive == null)
                {
                    // If the token is already cancelled when the task is scheduled, the task does
                    // not run.
                    tskAlive = Task.Factory.StartNew(AliveTask, ctsAlive.Token);
                }
                else if (tskAlive.IsCompleted)
                {
                    tskAlive = tskAlive.ContinueWith(tsk1 =>
                    {
                        AliveTask();
                    }, ctsAlive.Token);
                }
            }
            catch (ThreadStateException ex)
            {
                WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
            }
        }

        int iFechNews = 0;

        /// <summary>
        /// Loops every 2 seconds until ctsAlive is cancelled. It pings when the counter exceeds 3;
        /// because the counter goes back to 0 and then 1 after each ping, that is every fourth
        /// cycle, about 8 seconds. It refetches news roughly every 151 pings, about 20 minutes, and
        /// reconnects whenever the socket reports it is not connected.
        /// </summary>
        void AliveTask()
        {
            while (!ctsAlive.IsCancellationRequested)
            {
                try
                {
                    if (cntKeepAlive > 3 && wsc.IsConnected)
                    {
                        wsc.Send("alive");
                        cntKeepAlive = 0;

                        // Fetch Latest news
                        if (iFechNews > 150)
                        {
                            iFechNews = 0;
                            GetNewsHeadlines();
                        }

                        iFechNews++;
                    }

                    // Closes the socket before reconnecting so ConnectSync starts from a closed
                    // state. If the reconnect fails, the next cycle tries again.
                    if (!wsc.IsConnected)
                    {
                        UpdateConnetionLabel();
                        wsc.CloseWebsocketConnection();
                        Connecting();
                    }

                    cntKeepAlive += 1;
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                }

                // Cancellation is noticed only after this sleep, so a cancelled loop can run up to
                // 2 more seconds.
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Reconnects only when the internet check passes and a socket exists and is not connected.
        /// Otherwise it does nothing, and AliveTask tries again on its next cycle.
        /// </summary>
        private void Connecting()
        {
            if (clsConfigReader.CheckInternet() && wsc != null && !wsc.IsConnected)
            {
                wsc.ConnectSync();
            }
        }

        #endregion
    }
}

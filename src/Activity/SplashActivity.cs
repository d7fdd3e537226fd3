/*
 * Holds a loading screen until clsStatic.objDownload reports IsCompleted. CheckDownload polls
 * every 500 ms through clsStatic.mHandler, and when the download is complete it raises
 * SplashCompleted and finishes. The OnFinishChildActivity event can close the screen earlier, and
 * back presses only show a toast. isClosed lets only the first close act and stops polling after
 * OnDestroy.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using WELTEVIA.APP.Classes;
using WELTEVIAGlobalObject;

namespace WELTEVIA.APP.Activity
{
    [Activity(Label = "QUADELIO Spot", Theme = "@style/AppTheme_NoActionBar")]
    public class SplashActivity : AppCompatActivity
    {
        BackInvokeCallback callBack13;
        /// <summary>
        /// A single runnable is reused for every re-post.
        /// </summary>
        Java.Lang.Runnable objCheckTask;
        /// <summary>
        /// Set by whichever close happens first; both CheckDownload and the event handler test it.
        /// </summary>
        bool isClosed = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_splash);
                clsEventObjects.objEvent.OnFinishChildActivity += ObjEvent_OnFinishChildActivity;

                if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                {
                    OnBackPressedDispatcher.AddCallback(this, new BackPressedCallback(this));
                }
                else
                {
                    callBack13 = new BackInvokeCallback(this);
                }

                // The login thread lowers IsCompleted just after it posts this screen, so the first
                // check waits a little.
                objCheckTask = new Java.Lang.Runnable(CheckDownload);
                clsStatic.mHandler.PostDelayed(objCheckTask, 500);
            }
            catch (System.Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        private void CheckDownload()
        {
            if (isClosed)
            {
                return;
            }
            // A null download object counts as not done, so polling continues.
            if (clsStatic.objDownload != null && clsStatic.objDownload.IsCompleted)
            {
                isClosed = true;
                clsEventObjects.objEvent.RaiseSplashCompleted();
                Finish();
            }
            else
            {
                clsStatic.mHandler.PostDelayed(objCheckTask, 500);
            }
        }

        /// <summary>
        /// Posts the close to clsStatic.mHandler; isClosed prevents a second Finish and stops later
        /// polling.
        /// </summary>
        private void ObjEvent_OnFinishChildActivity()
        {
            clsStatic.mHandler.Post(new Java.Lang.Runnable(() =>
            {
                if (!isClosed)
                {
                    isClosed = true;
                    Finish();
                }
            }));
        }

        public void OnBackPressed1()
        {
            Toast.MakeText(this, "Loading data. Please wait...", ToastLength.Short).Show();
        }

        protected override void OnDestroy()
        {
            // Set here as well so that a poll already queued does nothing after the activity is
            // destroyed.
            isClosed = true;
            clsEventObjects.objEvent.OnFinishChildActivity -= ObjEvent_OnFinishChildActivity;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                callBack13?.UnRegister();
            }
            base.OnDestroy();
        }
    }
}

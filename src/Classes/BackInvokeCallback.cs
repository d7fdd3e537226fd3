/*
 * Hooks into Android's OnBackInvokedDispatcher at priority 0 and forwards each back gesture to the
 * host activity's own OnBackPressed1, or finishes an AboutUsActivity. Both public constructors
 * register at once, so creating an instance is enough to take over back handling, and UnRegister
 * removes it from the same activity. The fragment constructor registers on the fragment's host
 * activity.
 */
using Android.App;
using Android.Runtime;
using Android.Window;
using AndroidX.Fragment.App;
using WELTEVIA.APP.Activity;
using Java.Interop;

namespace WELTEVIA.APP.Classes
{
    public class BackInvokeCallback : Java.Lang.Object, IOnBackInvokedCallback
    {
        private Android.App.Activity activity;
        private AndroidX.Fragment.App.Fragment fragment;

        /// <summary>
        /// Used by the Java binding layer; activity stays null here, so OnBackInvoked does nothing
        /// and UnRegister throws.
        /// </summary>
        protected BackInvokeCallback(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public BackInvokeCallback(Android.App.Activity activity)
        {
            this.activity = activity;
            this.activity.OnBackInvokedDispatcher.RegisterOnBackInvokedCallback(0, this);
        }
        public BackInvokeCallback(AndroidX.Fragment.App.Fragment fragment)
        {
            this.fragment = fragment;
            // The fragment must be attached; otherwise Activity is null and the registration below
            // throws.
            this.activity = fragment.Activity;
            activity.OnBackInvokedDispatcher.RegisterOnBackInvokedCallback(0, this);
        }

        public void OnBackInvoked()
        {
            // An activity of any other type gets no reaction, yet the gesture is still consumed by
            // this callback.
            if (activity is WebSiteActivity)
            {
                ((WebSiteActivity)activity).OnBackPressed1();
            }
            else if (activity is LoginActivity)
            {
                ((LoginActivity)activity).OnBackPressed1();
            }
            else if (activity is MDIActivity)
            {
                ((MDIActivity)activity).OnBackPressed1();
            }
            else if (activity is ExplorerActivity)
            {
                ((ExplorerActivity)activity).OnBackPressed1();
            }
            else if (activity is AboutUsActivity)
                activity.Finish();
            else if (activity is SettingsActivity)
                ((SettingsActivity)activity).OnBackPressed1();
            else if (activity is NewsActivity)
                ((NewsActivity)activity).OnBackPressed1();
            else if (activity is SplashActivity)
                ((SplashActivity)activity).OnBackPressed1();
        }

        /// <summary>
        /// Must be called with the same instance that registered, before the activity is gone.
        /// </summary>
        public void UnRegister()
        {
            activity.OnBackInvokedDispatcher.UnregisterOnBackInvokedCallback(this);
        }
    }
}

/*
 * AndroidX back-press callback, enabled from construction, that sends back presses to the same
 * per-activity handlers as BackInvokeCallback. The constructor does not register it, so it only
 * takes effect once added to an OnBackPressedDispatcher.
 */
using Android.App;
using AndroidX.Activity;
using WELTEVIA.APP.Activity;

namespace WELTEVIA.APP.Classes
{
    public class BackPressedCallback : OnBackPressedCallback
    {
        private readonly Android.App.Activity activity;

        /// <summary>
        /// Passing true makes the callback enabled, so it intercepts back presses as soon as it is
        /// added.
        /// </summary>
        public BackPressedCallback(Android.App.Activity activity) : base(true)
        {
            this.activity = activity;
        }

        public override void HandleOnBackPressed()
        {
            // Only these activity types respond; on any other activity the back press is
            // consumed and nothing happens.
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
    }
}

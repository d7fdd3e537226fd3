/*
 * Shows the About screen. It inflates the layout, sets the toolbar as the action bar and prints
 * the app version from a string resource. Back handling is set up differently depending on the
 * Android version.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using AndroidX.AppCompat.App;
using WELTEVIA.APP.Classes;
using WELTEVIAGlobalObject;
using System;

namespace WELTEVIA.APP.Activity
{
    [Activity(Label = "About Us", Theme = "@style/AppTheme")]
    public class AboutUsActivity : AppCompatActivity
    {
        /// <summary>
        /// Set only on Android 13 and later, so that OnDestroy can unregister it. It stays null on
        /// older versions, or if OnCreate fails before reaching the assignment.
        /// </summary>
        BackInvokeCallback callBack13;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            try
            {
                SetContentView(Resource.Layout.AboutUsLayout);
                
                AndroidX.AppCompat.Widget.Toolbar toolBar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolBar);
                
                Android.Widget.TextView txtVesrion = FindViewById<Android.Widget.TextView>(Resource.Id.txtVesrion);
                txtVesrion.Text = "QUADELIO Spot Version " + GetString(Resource.String.AppVersion);
               
                // Below API 33 the callback goes to the dispatcher with this activity as lifecycle
                // owner. From API 33 on, a BackInvokeCallback is built and kept in the field
                // instead.
                if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                {
                    OnBackPressedDispatcher.AddCallback(this, new BackPressedCallback(this));
                }
                else
                {
                    callBack13 = new BackInvokeCallback(this);
                }
            }
            catch (System.Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }


        protected override void OnDestroy()
        {
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                // The null-conditional call covers the case where an exception in OnCreate left
                // the field unset.
                callBack13?.UnRegister();
            }
            base.OnDestroy();
        }
    }
}

/*
 * Hosts a ViewPager2 of tab pages under a TabLayout, where each tab shows a title and an icon.
 * OnCreateView builds the pager and stores each page's title string resource id in the static
 * lstTabPageTitles list. TabStrategy and OnPageChangeCallback both read that list by position: the
 * first uses it for tab text, the second for the action bar title and SelectedFragment. Custom tab
 * views are attached in a runnable posted to clsStatic.mHandler. Back handling is registered in
 * OnResume and removed in OnStop and OnDestroyView, using the dispatcher below Tiramisu and
 * BackInvokeCallback from Tiramisu on.
 */
using System;
using System.Collections.Generic;

using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Widget;

using Google.Android.Material.Tabs;
using WELTEVIA.APP.Classes;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.App;
using Android.Content;
using Android.Graphics;
using WELTEVIA.APP.ViewHolder.TabPagerHolders;



namespace WELTEVIA.APP.Activity
{
    public class WELTEVIATabFragment : AndroidX.Fragment.App.Fragment
    {
        ViewPager2 pager;
        TabLayout tabLayout;
        BackInvokeCallback callBack13;
        BackPressedCallback callBack;
        /// <summary>
        /// Tab icons are indexed by tab position, in the same order as GetPageTitleFromIndex for
        /// positions 0 to 4.
        /// </summary>
        int[] imageResId = new int[]{
                    Resource.Drawable.room,
                    Resource.Drawable.my_equipment_inactive ,
                    Resource.Drawable.sav_inactive,
                    Resource.Drawable.leave_inactive,
                    Resource.Drawable.rr_inactive,
                };
        /// <summary>
        /// Holds the title string resource id of the last selected page, not its index.
        /// </summary>
        public static int SelectedFragment { get; private set; }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override void OnDestroyView()
        {
            this.UnRegister();
            base.OnDestroyView();
        }
        /// <summary>
        /// Static so the nested callback classes can read it. Each index maps a page position to a
        /// string resource id.
        /// </summary>
        static List<int> lstTabPageTitles = new List<int>();
        public override void OnResume()
        {
            // A fresh callback is created on every resume, and the matching UnRegister in OnStop
            // removes it.
            this.Register();
            base.OnResume();
        }
        public override void OnStop()
        {
            this.UnRegister();
            base.OnStop();
        }
        public void Register()
        {

            if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
            {
                callBack = new BackPressedCallback(RequireActivity());
                // With the fragment as lifecycle owner, the dispatcher also drops the callback
                // when the fragment is destroyed.
                RequireActivity().OnBackPressedDispatcher.AddCallback(this, callBack);
            }
            else
            {
                callBack13 = new BackInvokeCallback(RequireActivity());
            }
        }

        public void UnRegister()
        {
            // Uses the same version bound as Register, so it removes whichever kind of callback
            // Register created.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                callBack13?.UnRegister();
            }
            else
            {
                callBack?.Remove();
            }
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.tabpager, container, false);

            pager = view.FindViewById<ViewPager2>(Resource.Id.Fragmentpager);
            tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabs);
            // The pages belong to this fragment, so they go with it and are not left in the
            // activity when its view is made again.
            pager.Adapter = new TabPagerAdaptor(ChildFragmentManager, Lifecycle);
            // One title id is added per page the adapter reports.
            for (int i = 0; i < pager.Adapter.ItemCount; i++)
            {
                lstTabPageTitles.Add(GetPageTitleFromIndex(i));
            }
            // Runs later, when the handler processes the post, rather than inside OnCreateView.
            // Attach creates the tabs and sets their text through TabStrategy, then the loop
            // replaces each tab with an inflated title-and-icon view.
            Java.Lang.Runnable rnAttachTabs = new Java.Lang.Runnable(() =>
            {
                try
                {
                    new TabLayoutMediator(tabLayout, pager, new TabStrategy((AppCompatActivity)Activity)).Attach();
                    for (int i = 0; i < tabLayout.TabCount; i++)
                    {
                        var tabView = LayoutInflater.From(Activity.BaseContext).Inflate(Resource.Layout.layout_tabtitle, null);
                        TextView textview = tabView.FindViewById<TextView>(Resource.Id.layout_tabtitle_text);
                        // The int overload of SetText resolves the string resource id.
                        textview.SetText(GetPageTitleFromIndex(i));
                        textview.SetTextColor(Color.LightGray);
                        tabView.FindViewById<ImageView>(Resource.Id.layout_tabtitle_img).SetImageResource(imageResId[i]);
                        tabLayout.GetTabAt(i).SetCustomView(tabView);
                    }
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                }
            });
            clsStatic.mHandler.Post(rnAttachTabs);
            pager.Orientation = ViewPager2.OrientationHorizontal;
            // Keeps pages up to four positions from the current one created while off screen.
            pager.OffscreenPageLimit = 4;
            pager.RegisterOnPageChangeCallback(new OnPageChangeCallback(this.Activity));
            return view;
        }

        /// <summary>
        /// Maps positions 0 to 5 to title string ids, and any other position falls back to the room
        /// title.
        /// </summary>
        private int GetPageTitleFromIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return Resource.String.tabtitle_room;
                case 1:
                    return Resource.String.tabtitle_equipment;
                case 2:
                    return Resource.String.tabtitle_sav;
                case 3:
                    return Resource.String.tabtitle_leave;
                case 4:
                    return Resource.String.tabtitle_routinereport;
                case 5:
                    return Resource.String.tabtitle_routinereport;
                default:
                    return Resource.String.tabtitle_room;
            }
        }


        /// <summary>
        /// The stored activity is never read here; tab text comes only from the static title list.
        /// </summary>
        internal class TabStrategy : Java.Lang.Object, TabLayoutMediator.ITabConfigurationStrategy
        {
            private AppCompatActivity activity;

            public TabStrategy(AppCompatActivity activity)
            {
                this.activity = activity;
            }
            public void OnConfigureTab(TabLayout.Tab tab, int position)
            {
                tab.SetText(lstTabPageTitles[position]);
            }
        }

        private class OnPageChangeCallback : ViewPager2.OnPageChangeCallback
        {
            readonly Context context;

            public OnPageChangeCallback(Context context)
            {
                this.context = context;
            }
            /// <summary>
            /// For example, position 1 stores tabtitle_equipment's id in clsStatic.iActionBarTitle
            /// and SelectedFragment, then shows it as the action bar title. The cast assumes the
            /// context is the hosting AppCompatActivity passed in by OnCreateView.
            /// </summary>
            public override void OnPageSelected(int position)
            {
                try
                {
                    var mActivity = (AppCompatActivity)context;
                    clsStatic.iActionBarTitle = WELTEVIATabFragment.lstTabPageTitles[position];
                    WELTEVIATabFragment.SelectedFragment = clsStatic.iActionBarTitle;
                    mActivity.SupportActionBar.SetTitle(clsStatic.iActionBarTitle);
                }
                catch (Exception ex)
                {
                    WELTEVIAGlobalObject.clsErrorWrite.WriteLogFiles(ex);
                }
            }
        }
    }
}

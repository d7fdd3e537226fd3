// Stand-in for the Android platform: Google.Android.Material (dialog builder, NavigationView with its menu, TabLayout and TabLayoutMediator).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using AndroidX.ViewPager2.Widget;

namespace Google.Android.Material.Dialog
{
    public class MaterialAlertDialogBuilder : AndroidX.AppCompat.App.AlertDialog.Builder
    {
        public MaterialAlertDialogBuilder(Context context) : base(context) { }
        public MaterialAlertDialogBuilder(Context context, int overrideThemeResId) : base(context, overrideThemeResId) { }
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationView : global::Android.Widget.FrameLayout
    {
        public NavigationView(Context context) : base(context) { Menu = new MenuBuilder(context); }

        public IMenu Menu { get; }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        internal void Select(IMenuItem item)
        {
            var e = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, e);
            if (NavigationItemSelected != null && e.Handled && item.IsCheckable) item.SetChecked(true);
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }
}

namespace Google.Android.Material.Tabs
{
    public class TabLayout : global::Android.Widget.HorizontalScrollView
    {
        internal readonly List<Tab> Tabs = new List<Tab>();
        internal int Selected = -1;
        internal event Action<int> TabSelected;

        public TabLayout(Context context) : base(context) { }

        public int TabCount => Tabs.Count;
        public Tab GetTabAt(int index) => index >= 0 && index < Tabs.Count ? Tabs[index] : null;

        internal void Select(int position)
        {
            if (position == Selected) return;
            Selected = position;
            TabSelected?.Invoke(position);
        }

        public class Tab : Java.Lang.Object
        {
            readonly TabLayout parent;

            internal Tab(TabLayout parent) { this.parent = parent; }

            public string Text { get; private set; }
            public View CustomView { get; private set; }
            public Tab SetText(int resId) { Text = parent.Context.GetString(resId); return this; }
            public Tab SetCustomView(View view) { CustomView = view; return this; }
        }
    }

    public class TabLayoutMediator : Java.Lang.Object
    {
        readonly TabLayout tabs;
        readonly ViewPager2 pager;
        readonly ITabConfigurationStrategy strategy;

        public TabLayoutMediator(TabLayout tabLayout, ViewPager2 viewPager, ITabConfigurationStrategy strategy)
        {
            tabs = tabLayout;
            pager = viewPager;
            this.strategy = strategy;
        }

        public void Attach()
        {
            if (pager.Adapter == null) throw new InvalidOperationException("TabLayoutMediator attached before ViewPager2 has an adapter");
            tabs.Tabs.Clear();
            // Tabs are built once, at attach, while the Material mediator by default rebuilds them
            // when the adapter's data changes, so later adapter changes leave this tab list as it
            // was.
            for (int i = 0; i < pager.Adapter.ItemCount; i++)
            {
                var tab = new TabLayout.Tab(tabs);
                strategy.OnConfigureTab(tab, i);
                tabs.Tabs.Add(tab);
            }
            tabs.Selected = pager.CurrentItem;
            tabs.TabSelected += p => pager.CurrentItem = p;
            pager.RegisterOnPageChangeCallback(new PageCallback(tabs));
        }

        class PageCallback : ViewPager2.OnPageChangeCallback
        {
            readonly TabLayout tabs;
            public PageCallback(TabLayout tabs) { this.tabs = tabs; }
            public override void OnPageSelected(int position) => tabs.Select(position);
        }

        public interface ITabConfigurationStrategy
        {
            void OnConfigureTab(TabLayout.Tab tab, int position);
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    internal class BottomNavigationPlaceholder { }
}

namespace Xamarin.Google.Android.Material.Internal
{
    internal class MaterialInternalPlaceholder { }
}

// Stand-in for the Android platform: AndroidX ViewPager2 with FragmentStateAdapter, RecyclerView.Adapter, DrawerLayout and AndroidX.Core.View menus.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public RecyclerView(Context context) : base(context) { }

        public abstract class Adapter : Java.Lang.Object
        {
            public abstract int ItemCount { get; }
        }
    }
}

namespace AndroidX.ViewPager2.Adapter
{
    public abstract class FragmentStateAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        internal readonly FragmentManager Manager;

        /// <summary>
        /// The lifecycle argument is ignored here, unlike AndroidX, where it drives the lifecycle
        /// of the pages.
        /// </summary>
        protected FragmentStateAdapter(FragmentManager fragmentManager, AndroidX.Lifecycle.Lifecycle lifecycle) { Manager = fragmentManager; }

        public abstract AndroidX.Fragment.App.Fragment CreateFragment(int position);
    }
}

namespace AndroidX.ViewPager2.Widget
{
    using AndroidX.RecyclerView.Widget;
    using AndroidX.ViewPager2.Adapter;

    public class ViewPager2 : ViewGroup
    {
        public const int OrientationHorizontal = 0, OrientationVertical = 1;
        RecyclerView.Adapter adapter;
        readonly List<OnPageChangeCallback> callbacks = new List<OnPageChangeCallback>();
        readonly List<AndroidX.Fragment.App.Fragment> pages = new List<AndroidX.Fragment.App.Fragment>();
        int current;

        public ViewPager2(Context context) : base(context) { }

        public int Orientation { get; set; }
        public int OffscreenPageLimit { get; set; } = -1;
        internal View CurrentPageView => current < pages.Count ? pages[current].View : null;

        public RecyclerView.Adapter Adapter
        {
            get => adapter;
            set
            {
                var fsa = adapter as FragmentStateAdapter;
                pages.ForEach(f => fsa.Manager.Remove(f));
                pages.Clear();
                adapter = value;
                current = 0;
                fsa = value as FragmentStateAdapter;
                // Every page's fragment is created and added here as soon as the adapter is set,
                // whatever OffscreenPageLimit says, unlike AndroidX, which creates pages as they
                // come near the screen.
                for (int i = 0; fsa != null && i < fsa.ItemCount; i++)
                {
                    var f = fsa.CreateFragment(i);
                    pages.Add(f);
                    f.MaxState = i == current ? FragmentManager.Resumed : FragmentManager.Started;
                    fsa.Manager.Add(f, this, Id);
                }
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                {
                    if (adapter == value && pages.Count > 0) callbacks.ToList().ForEach(c => c.OnPageSelected(current));
                });
            }
        }

        public int CurrentItem
        {
            get => current;
            set
            {
                // Out-of-range values are ignored here, unlike AndroidX, which clamps them to the
                // first or last page.
                if (value == current || value < 0 || value >= pages.Count) return;
                var manager = ((FragmentStateAdapter)adapter).Manager;
                manager.SetMaxState(pages[current], FragmentManager.Started);
                current = value;
                manager.SetMaxState(pages[value], FragmentManager.Resumed);
                callbacks.ToList().ForEach(c => c.OnPageSelected(value));
            }
        }

        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => callbacks.Add(callback);

        public abstract class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageSelected(int position) { }
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        readonly HashSet<bool> open = new HashSet<bool>();

        public DrawerLayout(Context context) : base(context) { }

        static bool IsStart(int gravity) => (gravity & 7) == 3 || gravity == 8388611;
        internal static bool IsStart(string layoutGravity) => layoutGravity == "start" || layoutGravity == "left";
        internal bool HasDrawer => Children.Any(c => c.LayoutGravity != null);
        internal bool IsOpen(View child) => child.LayoutGravity == null || open.Contains(IsStart(child.LayoutGravity));

        public bool IsDrawerOpen(int gravity) => open.Contains(IsStart(gravity));
        /// <summary>
        /// This records the side as open even when no drawer has that gravity, unlike AndroidX,
        /// which throws in that case and animates the drawer open.
        /// </summary>
        public void OpenDrawer(int gravity) => open.Add(IsStart(gravity));
        public void CloseDrawer(int gravity) => open.Remove(IsStart(gravity));
        public void CloseDrawers() => open.Clear();
    }
}

namespace AndroidX.Core.View
{
    public interface IMenuProvider
    {
        void OnCreateMenu(IMenu menu, MenuInflater menuInflater);
        bool OnMenuItemSelected(IMenuItem menuItem);
        void OnPrepareMenu(IMenu menu) { }
    }

    public interface IMenuHost
    {
        void AddMenuProvider(IMenuProvider provider, ILifecycleOwner owner, AndroidX.Lifecycle.Lifecycle.State state);
    }

    public class GravityCompat : Java.Lang.Object
    {
        public const int Start = 8388611;
        public const int End = 8388613;
    }
}

// Stand-in for the Android platform: AndroidX activity classes (back dispatcher, lifecycle, FragmentActivity, AppCompatActivity).
using System.Collections.Generic;
using Android.App;
using Android.OS;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;

namespace AndroidX.Lifecycle
{
    public interface ILifecycleOwner
    {
    }

    public abstract class Lifecycle : Java.Lang.Object
    {
        public sealed class State : Java.Lang.Object
        {
            private readonly int level;

            private State(int level)
            {
                this.level = level;
            }

            public static State Destroyed { get; } = new State(0);
            public static State Created { get; } = new State(1);
            public static State Started { get; } = new State(2);
            public static State Resumed { get; } = new State(3);
        }

        public abstract State CurrentState { get; }
    }

    internal sealed class ActivityLifecycle : Lifecycle
    {
        private readonly Android.App.Activity owner;

        internal ActivityLifecycle(Android.App.Activity owner)
        {
            this.owner = owner;
        }

        public override State CurrentState => owner.State switch
        {
            < 0 => State.Destroyed,
            3 => State.Resumed,
            2 or 4 => State.Started,
            _ => State.Created
        };
    }
}

namespace AndroidX.Activity
{
    public abstract class OnBackPressedCallback : Java.Lang.Object
    {
        internal OnBackPressedDispatcher Dispatcher;

        protected OnBackPressedCallback(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; set; }
        public abstract void HandleOnBackPressed();
        public void Remove() => Dispatcher?.Callbacks.RemoveAll(c => c.Callback == this);
    }

    public sealed class OnBackPressedDispatcher : Java.Lang.Object
    {
        internal readonly List<(ILifecycleOwner Owner, OnBackPressedCallback Callback)> Callbacks = new List<(ILifecycleOwner, OnBackPressedCallback)>();

        public void AddCallback(ILifecycleOwner owner, OnBackPressedCallback callback)
        {
            callback.Dispatcher = this;
            Callbacks.Add((owner, callback));
        }


        /// <summary>
        /// A callback here stays active until its owner is destroyed, unlike AndroidX, which also
        /// takes it out while the owner's lifecycle is below Started and puts it back on start.
        /// </summary>
        private static bool Alive(ILifecycleOwner owner) => owner switch
        {
            Android.App.Activity a => !a.IsDestroyed,
            AndroidX.Fragment.App.Fragment f => f.IsAlive,
            _ => true
        };

        internal bool Dispatch()
        {
            Callbacks.RemoveAll(c => !Alive(c.Owner));
            for (int i = Callbacks.Count - 1; i >= 0; i--)
                if (Callbacks[i].Callback.Enabled)
                {
                    Callbacks[i].Callback.HandleOnBackPressed();
                    return true;
                }
            return false;
        }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity, ILifecycleOwner, IMenuHost
    {
        private FragmentManager fragments;
        private AndroidX.Lifecycle.Lifecycle lifecycle;
        internal readonly List<(IMenuProvider Provider, ILifecycleOwner Owner)> MenuProviders = new List<(IMenuProvider, ILifecycleOwner)>();

        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);
        public AndroidX.Lifecycle.Lifecycle Lifecycle => lifecycle ??= new ActivityLifecycle(this);
        public AndroidX.Activity.OnBackPressedDispatcher OnBackPressedDispatcher { get; } = new AndroidX.Activity.OnBackPressedDispatcher();

        /// <summary>
        /// The state argument is ignored here, unlike AndroidX, which only shows the provider's
        /// menu while the owner's lifecycle is at least that state.
        /// </summary>
        public void AddMenuProvider(IMenuProvider provider, ILifecycleOwner owner, AndroidX.Lifecycle.Lifecycle.State state) => MenuProviders.Add((provider, owner));

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.DispatchState(1);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.DispatchState(2);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.DispatchState(3);
        }

        protected override void OnPause()
        {
            SupportFragmentManager.DispatchState(2);
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.DispatchState(1);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.DispatchState(0);
            MenuProviders.Clear();
            base.OnDestroy();
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
        private ActionBar actionBar;

        // The app's themes have no window action bar, so there is none until a toolbar is set.
        public ActionBar SupportActionBar => actionBar;
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => actionBar = new ActionBar(this, toolbar);
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly Android.App.Activity activity;
        private readonly AndroidX.AppCompat.Widget.Toolbar toolbar;

        internal ActionBar(Android.App.Activity activity, AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            this.activity = activity;
            this.toolbar = toolbar;
            if (toolbar != null && !string.IsNullOrEmpty(toolbar.Title))
                activity.Title = toolbar.Title;
        }

        public string Title
        {
            get => activity.Title;
            set
            {
                activity.Title = value;
                if (toolbar != null)
                    toolbar.Title = value;
            }
        }

        public void SetTitle(int resId) => Title = resId == 0 ? null : activity.GetString(resId);
    }
}

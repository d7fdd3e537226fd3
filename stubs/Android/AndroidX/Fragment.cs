// Stand-in for the Android platform: AndroidX fragments (Fragment, FragmentManager, FragmentTransaction) following their host's lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Lifecycle;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object, ILifecycleOwner
    {
        internal FragmentManager Manager;
        internal int State;
        internal int MaxState = FragmentManager.Resumed;
        internal int ContainerId;
        internal ViewGroup Container;
        internal bool Destroyed;
        FragmentManager childManager;
        AndroidX.Lifecycle.Lifecycle lifecycle;

        public FragmentActivity Activity => Manager?.Host;
        public Context Context => Activity;
        public View View { get; private set; }
        public bool HasOptionsMenu { get; set; }
        public bool IsResumed => State == FragmentManager.Resumed;
        internal bool IsAlive => Manager != null && !Destroyed;
        /// <summary>
        /// This returns the fragment itself, unlike AndroidX, which gives a separate owner whose
        /// lifecycle ends at OnDestroyView, before the fragment's own lifecycle does.
        /// </summary>
        public ILifecycleOwner ViewLifecycleOwner => this;
        public AndroidX.Lifecycle.Lifecycle Lifecycle => lifecycle ??= new FragmentLifecycle(this);
        // Fragments added here follow this fragment's state: after it on the way up, before it on the way down.
        public FragmentManager ChildFragmentManager => childManager ??= new FragmentManager(RequireActivity());
        public Android.Content.Res.Resources Resources => RequireActivity().Resources;

        public FragmentActivity RequireActivity() => Activity ?? throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to an activity.");
        public void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);
        public void RegisterForContextMenu(View view) => view.ContextMenuOwner = this;

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        internal void MoveTo(int target)
        {
            while (State < target)
            {
                if (++State == FragmentManager.Started) OnStart();
                else if (State == FragmentManager.Resumed) OnResume();
                else
                {
                    // OnCreate and OnCreateView always get a null bundle here, so no saved state
                    // is restored, unlike AndroidX, which passes saved state back after a
                    // re-creation.
                    OnCreate(null);
                    View = OnCreateView(LayoutInflater.From(Activity), Container, null);
                    if (View == null) continue;
                    if (View.Parent == null) Container?.AddView(View);
                    OnViewCreated(View, null);
                }
                childManager?.DispatchState(State);
            }
            while (State > target)
            {
                childManager?.DispatchState(State - 1);
                if (State-- == FragmentManager.Resumed) OnPause();
                else if (State == FragmentManager.Created) OnStop();
                else
                {
                    if (View != null)
                    {
                        OnDestroyView();
                        (View.Parent as ViewGroup)?.RemoveView(View);
                        View = null;
                    }
                    Destroyed = true;
                    OnDestroy();
                }
            }
        }
    }

    internal sealed class FragmentLifecycle : AndroidX.Lifecycle.Lifecycle
    {
        readonly Fragment owner;

        internal FragmentLifecycle(Fragment owner) { this.owner = owner; }

        public override State CurrentState => owner.Destroyed ? State.Destroyed : owner.State switch
        {
            FragmentManager.Resumed => State.Resumed,
            FragmentManager.Started => State.Started,
            _ => State.Created
        };
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal const int Created = 1, Started = 2, Resumed = 3;
        internal readonly FragmentActivity Host;
        int state;

        internal FragmentManager(FragmentActivity host) { Host = host; }

        public IList<Fragment> Fragments { get; } = new List<Fragment>();
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void DispatchState(int value)
        {
            state = value;
            foreach (var f in Fragments.ToList()) f.MoveTo(Math.Min(state, f.MaxState));
        }

        internal void Add(Fragment f, ViewGroup container, int containerId)
        {
            if (Fragments.Contains(f)) throw new InvalidOperationException("Fragment already added: " + f.GetType().Name);
            f.Manager = this;
            f.Container = container;
            f.ContainerId = containerId;
            f.Destroyed = false;
            Fragments.Add(f);
            f.MoveTo(Math.Min(state, f.MaxState));
        }

        internal void Remove(Fragment f)
        {
            if (Fragments.Remove(f)) f.MoveTo(0);
        }

        internal void SetMaxState(Fragment f, int max)
        {
            f.MaxState = max;
            if (Fragments.Contains(f)) f.MoveTo(Math.Min(state, max));
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> ops = new List<Action>();
        bool committed;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        ViewGroup ContainerOf(int id) => manager.Host.FindViewById<ViewGroup>(id) ?? throw new ArgumentException("No view found for id 0x" + id.ToString("x") + " for fragment");

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            ops.Add(() => manager.Add(fragment, ContainerOf(containerViewId), containerViewId));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            ops.Add(() =>
            {
                foreach (var f in manager.Fragments.Where(f => f.ContainerId == containerViewId && f != fragment).ToList()) manager.Remove(f);
                if (!manager.Fragments.Contains(fragment)) manager.Add(fragment, ContainerOf(containerViewId), containerViewId);
            });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            ops.Add(() => manager.Remove(fragment));
            return this;
        }

        /// <summary>
        /// The queued operations run at once, inside Commit, unlike AndroidX, which schedules a
        /// committed transaction to run later on the main thread.
        /// </summary>
        public int Commit()
        {
            if (committed) throw new InvalidOperationException("commit already called");
            committed = true;
            ops.ForEach(op => op());
            return -1;
        }
    }
}

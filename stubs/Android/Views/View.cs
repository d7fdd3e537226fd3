// Stand-in for the Android platform: Android.Views View, ViewGroup and Window (views keep state and raise events; nothing is drawn).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterHorizontal = 1, CenterVertical = 16, Center = 17, Start = 8388611, End = 8388613 }

    public interface IViewParent { }

    public class View : Java.Lang.Object
    {
        Animation animation;
        internal object Background;
        internal string LayoutGravity;
        internal AndroidX.Fragment.App.Fragment ContextMenuOwner;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public virtual int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public IViewParent Parent { get; internal set; }
        /// <summary>
        /// Gives the activity's Window whenever the root view's context is an Activity, even for a
        /// view that was never attached, whereas Android returns null for a detached view.
        /// </summary>
        public IBinder WindowToken => (Root.Context as Android.App.Activity)?.Window;
        public event EventHandler Click;

        internal View Root
        {
            get
            {
                View v = this;
                while (v.Parent is View p) v = p;
                return v;
            }
        }

        public virtual bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;

        public void SetBackgroundColor(Color color) => Background = color;
        public void SetBackgroundResource(int resId) => Background = resId;

        public bool RequestFocus()
        {
            // Succeeds for any view under an Activity context, without the focusable, visibility
            // or attachment checks Android makes before granting focus.
            if (!(Root.Context is Android.App.Activity a)) return false;
            a.Window.CurrentFocus = this;
            return true;
        }

        public void StartAnimation(Animation value)
        {
            animation?.Cancel();
            animation = value;
            value.Start(this);
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        internal IEnumerable<View> Children => children;
        public virtual int ChildCount => children.Count;
        public virtual View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, -1);
        public void AddView(View child, int index)
        {
            // Throws System.InvalidOperationException, not the Java.Lang.IllegalStateException
            // Android raises, so handlers catching the Java type will not see it.
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent.");
            child.Parent = this;
            children.Insert(index < 0 ? children.Count : index, child);
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child)) child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var c in children) c.Parent = null;
            children.Clear();
        }

        internal override View Find(int id)
        {
            if (Id == id) return this;
            foreach (var c in children)
                if (c.Find(id) is View v) return v;
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class Window : Java.Lang.Object, IBinder
    {
        internal Window(Context context) { }
        public View CurrentFocus { get; internal set; }
        public int Width { get; private set; } = ViewGroup.LayoutParams.MatchParent;
        public int Height { get; private set; } = ViewGroup.LayoutParams.WrapContent;
        public void SetLayout(int width, int height) { Width = width; Height = height; }
    }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
    }
}

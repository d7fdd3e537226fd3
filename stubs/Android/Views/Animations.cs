// Stand-in for the Android platform: Android.Views.Animations (nothing is drawn; a repeating animation raises its repeat event on the looper) and InputMethods.
using System;
using System.Linq;
using Android.App;
using Android.OS;

namespace Android.Views.Animations
{
    public enum RepeatMode { Restart = 1, Reverse = 2 }

    public abstract class Animation : Java.Lang.Object
    {
        int run;

        public long Duration { get; set; }
        public long StartOffset { get; set; }
        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
        public int RepeatCount { get; set; }
        public event EventHandler<AnimationRepeatEventArgs> AnimationRepeat;

        internal void Start(View view) => Cycle(new Handler(Looper.MainLooper), view, ++run, 0);
        public void Cancel() => run++;

        void Cycle(Handler handler, View view, int me, int done)
        {
            handler.PostDelayed(new Java.Lang.Runnable(() =>
            {
                var activity = view.Root.Context as Activity;
                if (me != run || activity != null && !AppHost.Activities.Contains(activity) || RepeatCount >= 0 && done >= RepeatCount) return;
                bool shown = activity == null || AppHost.TopActivity == activity;
                if (shown) AnimationRepeat?.Invoke(this, new AnimationRepeatEventArgs(this));
                Cycle(handler, view, me, shown ? done + 1 : done);
            }), StartOffset + Duration);
        }

        public class AnimationRepeatEventArgs : EventArgs
        {
            public AnimationRepeatEventArgs(Animation animation) { Animation = animation; }
            public Animation Animation { get; }
        }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { FromAlpha = fromAlpha; ToAlpha = toAlpha; }
        public float FromAlpha { get; }
        public float ToAlpha { get; }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Any non-null token gives true here; Android returns true only when the keyboard was
        /// actually hidden.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}

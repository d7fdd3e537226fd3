// Stand-in for the Android platform: Android.App.Activity with its lifecycle, run on the main looper by AppHost.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Activity : ContextWrapper
    {
        private Android.Views.Window window;
        private string title;
        private readonly Android.Window.OnBackInvokedDispatcher backInvoked = new Android.Window.OnBackInvokedDispatcher();
        internal View ContentView;
        internal int State;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;

        public Activity() : base(null)
        {
        }

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsDestroyed => State < 0;
        public Android.Views.Window Window => window ??= new Android.Views.Window(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public Android.Window.IOnBackInvokedDispatcher OnBackInvokedDispatcher => backInvoked;

        public string Title
        {
            get => title ?? AppHost.LabelOf(GetType());
            set => title = value;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        public virtual void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState) => OnRestoreInstanceState(savedInstanceState);

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Every requested permission comes back Granted, and the result is posted to the looper
        /// without any prompt; on Android the user is asked and may deny, so code paths for a
        /// denied permission never run in this stub.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            AppHost.Post(() => OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, p => Permission.Granted)));

        public void SetContentView(int layoutResID) => ContentView = LayoutInflater.From(this).Inflate(layoutResID, null);
        public View FindViewById(int id) => ContentView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public override void StartActivity(Intent intent) => AppHost.StartActivity(this, intent, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => AppHost.StartActivity(this, intent, requestCode);
        public virtual void Finish() => AppHost.Finish(this);

        public virtual void OnBackPressed()
        {
            if (!(this is AndroidX.Fragment.App.FragmentActivity f && f.OnBackPressedDispatcher.Dispatch()))
                Finish();
        }

        internal bool BackInvoked() => backInvoked.Dispatch();

        internal void Perform(int step, Bundle bundle = null)
        {
            switch (step)
            {
                case 1: OnCreate(bundle); break;
                case 2: OnStart(); break;
                case 3: OnResume(); break;
                case 4: OnPause(); break;
                case 5: OnStop(); break;
                case 6: OnDestroy(); break;
                case 7: OnRestart(); break;
            }
        }

        internal void PerformResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}

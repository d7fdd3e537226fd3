// Stand-in for the Android platform: Android.Content contexts, intents, dialog callbacks and file-backed shared preferences.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";
        public const string ActivityService = "activity";

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            ConnectivityService => new Android.Net.ConnectivityManager(),
            NotificationService => NotificationManager.Instance,
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            ActivityService => new ActivityManager(),
            _ => null
        };

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);
        public AssetManager Assets => AssetManager.Instance;
        public Resources Resources => Resources.Instance;
        public Java.IO.File FilesDir => Dir(AppHost.FilesDir);
        public PackageManager PackageManager => PackageManager.Instance;
        public string PackageName => PackageManager.Instance.Name;
        public string GetString(int resId) => Resources.GetString(resId);
        public virtual void SetTheme(int resId) => Theme = resId;
        internal int Theme;
        /// <summary>
        /// Always Granted in this stub; Android returns Denied for a runtime permission the user
        /// has not granted.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;
        public abstract void StartActivity(Intent intent);

        private static Java.IO.File Dir(string path)
        {
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class ContextWrapper : Context
    {
        private readonly Context baseContext;

        public ContextWrapper(Context baseContext)
        {
            this.baseContext = baseContext;
        }

        /// <summary>
        /// A wrapper built with a null base context reports itself here, whereas Android's
        /// getBaseContext returns the stored base context, which may be null.
        /// </summary>
        public Context BaseContext => baseContext ?? this;

        public override void StartActivity(Intent intent)
        {
            if (baseContext == null)
                AppHost.StartActivity(null, intent, -1);
            else
                baseContext.StartActivity(intent);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Type Component { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }
        private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v : null;

        public override string ToString()
        {
            var text = Component != null ? Component.Name : Action + (Data != null ? " " + Data : "");
            foreach (var kv in extras)
                text += " " + kv.Key + "=" + kv.Value;
            return text;
        }
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public class DialogMultiChoiceClickEventArgs : EventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked)
        {
            Which = which;
            IsChecked = isChecked;
        }

        public int Which { get; }
        public bool IsChecked { get; }
    }
}

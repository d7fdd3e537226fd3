// Stand-in for the Android platform: Android.Util (Log to standard error, display metrics), Android.Media and Android.Window.
using System;
using System.Collections.Generic;

namespace Android.Util
{
    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7
    }

    public sealed class Log : Java.Lang.Object
    {
        /// <summary>
        /// This writes to standard error only when AppHost.Logging is set, and always returns 0,
        /// unlike Android, which writes to logcat and returns the number of bytes written.
        /// </summary>
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            if (App.AppHost.Logging)
                Console.Error.WriteLine("{0}/{1}: {2}", "VDIWEA"[Math.Clamp((int)priority - 2, 0, 5)], tag, msg);
            return 0;
        }

        public static int Info(string tag, string msg) => WriteLine(LogPriority.Info, tag, msg);
        public static int Error(string tag, string msg) => WriteLine(LogPriority.Error, tag, msg);
    }

    public sealed class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// The density is fixed here, unlike Android, where it comes from the actual display.
        /// </summary>
        public float Density { get; } = 2.625f;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public sealed class TypedValue : Java.Lang.Object
    {
        /// <summary>
        /// Sp is scaled by Density in this stub, unlike Android, which uses ScaledDensity and so
        /// follows the user's font scale.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip ? value * metrics.Density : unit == ComplexUnitType.Sp ? value * metrics.Density : value;
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4
    }

    public sealed class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }
}

namespace Android.Window
{
    public interface IOnBackInvokedCallback
    {
        void OnBackInvoked();
    }

    public interface IOnBackInvokedDispatcher
    {
        void RegisterOnBackInvokedCallback(int priority, IOnBackInvokedCallback callback);
        void UnregisterOnBackInvokedCallback(IOnBackInvokedCallback callback);
    }

    internal sealed class OnBackInvokedDispatcher : Java.Lang.Object, IOnBackInvokedDispatcher
    {
        private readonly List<(int Priority, IOnBackInvokedCallback Callback)> callbacks = new List<(int, IOnBackInvokedCallback)>();

        public void RegisterOnBackInvokedCallback(int priority, IOnBackInvokedCallback callback)
        {
            callbacks.RemoveAll(c => c.Callback == callback);
            callbacks.Add((priority, callback));
        }

        public void UnregisterOnBackInvokedCallback(IOnBackInvokedCallback callback) => callbacks.RemoveAll(c => c.Callback == callback);

        internal bool Dispatch()
        {
            if (callbacks.Count == 0)
                return false;
            int top = 0;
            for (int i = 1; i < callbacks.Count; i++)
                if (callbacks[i].Priority >= callbacks[top].Priority)
                    top = i;
            callbacks[top].Callback.OnBackInvoked();
            return true;
        }
    }
}

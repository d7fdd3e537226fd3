// Stand-in for the Android platform: Android.App notifications (recorded), pending intents and the activity manager.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        internal string Id, Name;
        internal NotificationImportance Importance;
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        internal string ChannelId, Title, Text, BigText, Ticker;
        internal PendingIntent ContentIntent;
        internal bool AutoCancel;

        public override string ToString() => (Title + ": " + (BigText ?? Text ?? Ticker)).Trim(':', ' ');
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        private readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        internal readonly Dictionary<int, Notification> Active = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Active)
                channels[channel.Id] = channel;
        }

        /// <summary>
        /// The notification is only kept in Active and its text recorded; unlike Android, nothing
        /// is shown to the user.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (Active)
                Active[id] = notification;
            AppHost.Record("notification", notification.ToString());
        }

        public void Cancel(int id)
        {
            lock (Active)
                Active.Remove(id);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x04000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        internal Intent Intent { get; }
        /// <summary>
        /// Request code and flags are ignored here, while Android uses both when matching and
        /// creating pending intents.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }

    public class ActivityManager : Java.Lang.Object
    {
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            // Totals come from the .NET GC memory info, not from device RAM figures.
            var info = GC.GetGCMemoryInfo();
            outInfo.TotalMem = info.TotalAvailableMemoryBytes;
            outInfo.AvailMem = Math.Max(0, info.TotalAvailableMemoryBytes - info.MemoryLoadBytes);
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long TotalMem { get; internal set; }
            public long AvailMem { get; internal set; }
        }
    }
}

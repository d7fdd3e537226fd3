// Stand-in for the Android platform: AndroidX.Core compat helpers (notifications, permissions, package info) and Xamarin.Essentials.Platform.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public abstract class Style : Java.Lang.Object
        {
            internal string Text;
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification n = new Notification();

            public Builder(Context context, string channelId)
            {
                n.ChannelId = channelId;
            }

            /// <summary>
            /// The icon, sound and time arguments are ignored and return the builder unchanged,
            /// unlike AndroidX, which stores them on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetWhen(long when) => this;

            public Builder SetTicker(string text)
            {
                n.Ticker = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                n.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                n.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                n.Text = text;
                return this;
            }

            /// <summary>
            /// A null style throws here, unlike AndroidX, which accepts null to clear the style.
            /// </summary>
            public Builder SetStyle(Style style)
            {
                n.BigText = style.Text;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                n.ContentIntent = intent;
                return this;
            }

            public Notification Build() => n;
        }
    }
}

namespace AndroidX.Core.Content.PM
{
    public static class PackageInfoCompat
    {
        public static long GetLongVersionCode(PackageInfo info) => info.VersionCode;
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static readonly System.Collections.Generic.Dictionary<string, Permission> Results = new System.Collections.Generic.Dictionary<string, Permission>();

        internal static Android.App.Activity CurrentActivity;

        public static void Init(Android.App.Activity activity, Bundle bundle) => CurrentActivity = activity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            lock (Results)
                for (int i = 0; i < permissions.Length; i++)
                    Results[permissions[i]] = grantResults[i];
        }
    }
}

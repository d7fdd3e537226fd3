// Stand-in for the Android platform: Android.OS bundles, parcels, build info, process and storage.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();

        public void PutStringArray(string key, string[] value) => Map[key] = value;
        public string[] GetStringArray(string key) => Map.TryGetValue(key, out var v) ? v as string[] : null;
    }

    public class Bundle : BaseBundle
    {
        public void PutParcelable(string key, IParcelable value) => Map[key] = value;
        public Java.Lang.Object GetParcelable(string key) => Map.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
        public void PutSerializable(string key, Java.IO.ISerializable value) => Map[key] = value;
    }

    public sealed class PersistableBundle : BaseBundle
    {
    }

    public interface IParcelable
    {
        int DescribeContents();
        void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
    }

    public interface IParcelableCreator
    {
        Java.Lang.Object CreateFromParcel(Parcel source);
        Java.Lang.Object[] NewArray(int size);
    }

    [Flags]
    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1
    }

    public sealed class Parcel : Java.Lang.Object
    {
        private readonly List<object> values = new List<object>();
        private int read;

        public void WriteInt(int value) => values.Add(value);
        public int ReadInt() => (int)values[read++];
        public void WriteString(string value) => values.Add(value);
        public string ReadString() => (string)values[read++];
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33
    }

    public class Build : Java.Lang.Object
    {
        /// <summary>
        /// Brand is fixed here, unlike Android, where Build.BRAND reports the device's brand.
        /// </summary>
        public static string Brand => "standin";
        public static string Model => "Stand-in " + System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string CpuAbi => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture switch
        {
            System.Runtime.InteropServices.Architecture.Arm64 => "arm64-v8a",
            System.Runtime.InteropServices.Architecture.X86 => "x86",
            _ => "x86_64"
        };

        public static class VERSION
        {
            /// <summary>
            /// This always gives API 33 and release "13", unlike Android, which reports the running
            /// device's version.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public sealed class Process : Java.Lang.Object
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>
        /// This only ends the current process and ignores any other pid, unlike Android, which can
        /// also kill other processes of the same app user.
        /// </summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                App.AppHost.Kill();
        }
    }

    public class Environment : Java.Lang.Object
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(App.AppHost.ExternalStorageDir);
    }
}

// Stand-in for the Android platform: Android.Content.Res (assets beside the build, strings from values/*.xml) and Android.Content.PM.
using System;
using System.IO;
using Android.App;
using Android.Util;

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Assets");

        public Stream Open(string fileName)
        {
            string path = Path.Combine(Root, fileName);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }

        public string[] List(string path)
        {
            string dir = Path.Combine(Root, path);
            return Directory.Exists(dir) ? Array.ConvertAll(Directory.GetFileSystemEntries(dir), Path.GetFileName) : new string[0];
        }
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public sealed class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// Always Portrait in this stub; Android reports the device's current orientation, which
        /// can be Landscape.
        /// </summary>
        public Orientation Orientation => Orientation.Portrait;
    }

    public sealed class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public Configuration Configuration { get; } = new Configuration();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public string GetString(int id)
        {
            string name = AppHost.ResName(id);
            return (name == null ? null : AppHost.ValueText("String", name)) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        internal long VersionCode;
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        private System.Xml.Linq.XElement manifest;

        private System.Xml.Linq.XElement Manifest
        {
            get
            {
                if (manifest == null)
                {
                    string path = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
                    manifest = File.Exists(path) ? System.Xml.Linq.XDocument.Load(path).Root : new System.Xml.Linq.XElement("manifest");
                }
                return manifest;
            }
        }

        private string Attr(string name) => (string)Manifest.Attribute(name) ?? (string)Manifest.Attribute(System.Xml.Linq.XName.Get(name, "http://schemas.android.com/apk/res/android"));
        internal string Name => Attr("package") ?? AppHost.AppName;

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // Only this app's own package is known, and the flags are ignored; any other name
            // throws NameNotFoundException, while Android answers for every installed package.
            if (packageName != Name)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = Name, VersionName = Attr("versionName") ?? "1.0", VersionCode = long.TryParse(Attr("versionCode"), out var c) ? c : 1 };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, (int)flags.Value);

        public sealed class PackageInfoFlags : Java.Lang.Object
        {
            internal long Value;
            public static PackageInfoFlags Of(long value) => new PackageInfoFlags { Value = value };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

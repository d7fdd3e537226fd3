// Stand-in for the Android platform: shared preferences kept as XML files under <dataDir>/shared_prefs.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        private readonly string path;
        private readonly Dictionary<string, string> values;

        private SharedPreferences(string path)
        {
            this.path = path;
            values = File.Exists(path) ? XDocument.Load(path).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value) : new Dictionary<string, string>();
        }

        internal static ISharedPreferences Open(string name)
        {
            string path = Path.Combine(AppHost.DataDir, "shared_prefs", name);
            lock (open)
            {
                if (!open.TryGetValue(path, out var p))
                    open[path] = p = new SharedPreferences(path);
                return p;
            }
        }

        internal static void Forget()
        {
            lock (open)
                open.Clear();
        }

        public string GetString(string key, string defValue)
        {
            lock (values)
                return values.TryGetValue(key, out var v) ? v : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private void Save(Dictionary<string, string> changes)
        {
            lock (values)
            {
                foreach (var kv in changes)
                    values[kv.Key] = kv.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "<?xml version='1.0' encoding='utf-8' standalone='yes' ?>\n" +
                    new XElement("map", values.Select(kv => new XElement("string", new XAttribute("name", kv.Key), kv.Value))) + "\n");
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences owner;
            private readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            internal Editor(SharedPreferences owner)
            {
                this.owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                // A null value is stored as an entry here, so GetString then gives null rather
                // than the default; Android treats putString with null as removing the key.
                changes[key] = value;
                return this;
            }

            public bool Commit()
            {
                owner.Save(changes);
                // Always true; a failed write throws from Save instead of making Commit return
                // false as on Android.
                return true;
            }
        }
    }
}

// Stand-in for the Android platform: the launcher (starts the MainLauncher activity, runs the back stack, records what the screen shows).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public static partial class AppHost
    {
        private static readonly object sync = new object();
        private static readonly List<Activity> activities = new List<Activity>();
        private static readonly List<Dialog> dialogs = new List<Dialog>();
        private static readonly List<string> toasts = new List<string>(), notifications = new List<string>();
        private static readonly List<Intent> intents = new List<Intent>();
        private static readonly List<Exception> errors = new List<Exception>();
        private static Dictionary<int, (string Kind, string Name)> resById = new Dictionary<int, (string, string)>();
        private static Dictionary<(string Kind, string Name), int> resByName = new Dictionary<(string, string), int>();
        private static Dictionary<(string Kind, string Name), string> values;

        internal static string DataDir, FilesDir, ExternalStorageDir, AppName;
        internal static bool Offline;

        public static event Action<string, string> Shown;
        public static event Action Exited;

        public static bool Killed { get; private set; }
        public static Activity TopActivity => Snapshot(activities).LastOrDefault();
        public static IReadOnlyList<Activity> Activities => Snapshot(activities);
        public static IReadOnlyList<Dialog> OpenDialogs => Snapshot(dialogs);
        public static IReadOnlyList<string> Toasts => Snapshot(toasts);
        public static IReadOnlyList<Intent> StartedIntents => Snapshot(intents);
        public static IReadOnlyList<string> Notifications => Snapshot(notifications);
        public static IReadOnlyList<Exception> Errors => Snapshot(errors);

        public static bool Logging { get; set; } = true;

        private static T[] Snapshot<T>(List<T> list)
        {
            lock (sync)
                return list.ToArray();
        }

        public static void Start(Assembly app, string dataDir, bool offline = false)
        {
            Stop();
            DataDir = Path.GetFullPath(dataDir);
            FilesDir = Path.Combine(DataDir, "files");
            ExternalStorageDir = Path.Combine(DataDir, "storage", "emulated", "0");
            Directory.CreateDirectory(FilesDir);
            Directory.CreateDirectory(ExternalStorageDir);
            Offline = offline;
            AppName = app.GetName().Name;
            LoadResources(app);
            lock (sync)
            {
                Killed = false;
                toasts.Clear();
                notifications.Clear();
                intents.Clear();
                errors.Clear();
            }
            SharedPreferences.Forget();
            lock (NotificationManager.Instance.Active)
                NotificationManager.Instance.Active.Clear();
            ResetUi();
            Looper.MainLooper.Start();
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No activity with MainLauncher = true in " + AppName);
            StartActivity(null, new Intent(null, launcher), -1);
        }

        public static void Stop()
        {
            if (!Killed && Looper.MainLooper.IsRunning)
                Run(() =>
                {
                    foreach (var a in Activities.Reverse())
                    {
                        if (a.State == 3)
                            Step(a, 4, 4);
                        if (a.State == 4)
                            Step(a, 5, 5);
                        Step(a, -1, 6);
                    }
                });
            Looper.MainLooper.Quit();
            lock (sync)
            {
                activities.Clear();
                dialogs.Clear();
            }
            ResetUi();
        }

        public static bool WaitIdle(int timeoutMs = 10000) => Looper.MainLooper.WaitIdle(timeoutMs);

        public static void Run(Action action) => Run<object>(() =>
        {
            action();
            return null;
        });

        public static T Run<T>(Func<T> f)
        {
            if (Looper.MainLooper.IsCurrentThread)
                return f();
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            if (!Looper.MainLooper.Enqueue(() =>
            {
                try
                {
                    result = f();
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            }, 0))
                throw new InvalidOperationException("The app is not running.");
            if (!done.Wait(60000))
                throw new TimeoutException("The main looper did not run the action within 60 s.");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public static void Back() => Run(() =>
        {
            if (UiBack())
                return;
            var top = TopActivity;
            if (top != null && !top.BackInvoked())
                top.OnBackPressed();
        });

        public static int IdOf(string name) => ResId("Id", name);

        public static string NameOfId(int id) => resById.TryGetValue(id, out var r) && r.Kind == "Id" ? r.Name : null;

        internal static string ResName(int value) => resById.TryGetValue(value, out var r) ? r.Name : null;

        internal static int ResId(string kind, string name) => resByName.TryGetValue((kind, name.Replace('.', '_')), out var v) ? v : 0;

        internal static string ValueText(string kind, string name)
        {
            if (values == null)
            {
                var map = new Dictionary<(string, string), string>();
                // Only the unqualified values folder is read, so qualified folders such as
                // per-language ones never apply, unlike Android's resource selection.
                string dir = Path.Combine(AppContext.BaseDirectory, "Resources", "values");
                if (Directory.Exists(dir))
                    foreach (var file in Directory.GetFiles(dir, "*.xml"))
                        foreach (var e in XDocument.Load(file).Root.Elements())
                            if ((string)e.Attribute("name") is string n)
                                map[(char.ToUpperInvariant(e.Name.LocalName[0]) + e.Name.LocalName.Substring(1), n.Replace('.', '_'))] = Unescape(e.Value);
                values = map;
            }
            return values.TryGetValue((kind, name.Replace('.', '_')), out var v) ? v : null;
        }

        /// <summary>
        /// Only these four escapes are undone, while Android also handles others, such as tab and
        /// unicode escapes, and collapses runs of white space in resource strings.
        /// </summary>
        private static string Unescape(string s) => s.Trim().Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");

        private static void LoadResources(Assembly app)
        {
            var byId = new Dictionary<int, (string, string)>();
            var byName = new Dictionary<(string, string), int>();
            foreach (var kind in app.GetTypes().Where(t => t.DeclaringType?.Name == "Resource" && t.DeclaringType.DeclaringType == null))
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                {
                    int v = (int)f.GetRawConstantValue();
                    byId[v] = (kind.Name, f.Name);
                    byName[(kind.Name, f.Name)] = v;
                }
            resById = byId;
            resByName = byName;
            values = null;
        }

        internal static string LabelOf(Type type)
        {
            string label = type.GetCustomAttribute<ActivityAttribute>()?.Label;
            return label != null && label.StartsWith("@string/") ? ValueText("String", label.Substring(8)) : label;
        }

        internal static void Post(Action action) => Looper.MainLooper.Enqueue(action, 0);

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (Java.Lang.InterruptedException)
            {
            }
            catch (Exception e)
            {
                lock (sync)
                    errors.Add(e);
                Shown?.Invoke("error", e.ToString());
            }
        }

        internal static void Record(string kind, string text)
        {
            lock (sync)
                (kind == "toast" ? toasts : notifications).Add(text);
            Shown?.Invoke(kind, text);
        }

        internal static void DialogShown(Dialog d, string text)
        {
            lock (sync)
            {
                if (dialogs.Contains(d))
                    return;
                dialogs.Add(d);
            }
            Shown?.Invoke("dialog", text);
        }

        internal static void DialogClosed(Dialog d)
        {
            lock (sync)
                dialogs.Remove(d);
        }

        internal static void StartActivity(Activity from, Intent intent, int requestCode)
        {
            // An intent with no component is only recorded, while Android resolves it to a
            // matching activity, possibly of another app, or throws ActivityNotFoundException when
            // none matches.
            if (intent.Component == null)
            {
                lock (sync)
                    intents.Add(intent);
                Shown?.Invoke("intent", intent.ToString());
                return;
            }
            Post(() =>
            {
                var below = TopActivity;
                var a = (Activity)Activator.CreateInstance(intent.Component);
                a.Intent = intent;
                a.Caller = from;
                a.RequestCode = requestCode;
                if (below != null && below.State == 3)
                    Step(below, 4, 4);
                lock (sync)
                    activities.Add(a);
                Step(a, 1, 1);
                if (a.State == 1)
                    Step(a, 2, 2);
                if (a.State == 2 && TopActivity == a)
                    Step(a, 3, 3);
                if (below != null && below.State == 4)
                    Step(below, 5, 5);
            });
        }

        internal static void Finish(Activity a)
        {
            a.IsFinishing = true;
            Post(() =>
            {
                if (a.State < 0 || !Activities.Contains(a))
                    return;
                bool top = TopActivity == a;
                if (a.State == 3)
                    Step(a, 4, 4);
                lock (sync)
                    activities.Remove(a);
                var below = TopActivity;
                if (top && below != null)
                {
                    if (below.State == 5)
                    {
                        Step(below, 5, 7);
                        Step(below, 2, 2);
                    }
                    // The result reaches the caller only if it sits directly below the finishing
                    // activity, while Android delivers it to the starting activity wherever that
                    // is in the task.
                    if (a.RequestCode >= 0 && a.Caller == below)
                        below.PerformResult(a.RequestCode, a.ResultCode, a.ResultData);
                    if (below.State == 2 || below.State == 4)
                        Step(below, 3, 3);
                }
                if (a.State != 5 && a.State != 1)
                    Step(a, 5, 5);
                Step(a, -1, 6);
                lock (sync)
                    dialogs.RemoveAll(d => d.Context == a);
                // Finishing the last activity kills the whole host and quits the looper, while on
                // Android the process usually lives on after its last activity finishes.
                if (Activities.Count == 0)
                    Kill();
            });
        }

        private static void Step(Activity a, int state, int callback)
        {
            a.State = state;
            a.Perform(callback);
        }

        internal static void Kill()
        {
            lock (sync)
            {
                if (Killed)
                    return;
                Killed = true;
            }
            Looper.MainLooper.Quit();
            Exited?.Invoke();
        }
    }
}

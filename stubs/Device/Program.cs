// Stand-in for the phone: starts the app on the platform stand-in and takes the user's touches as typed lines.
using System;
using System.IO;
using Android.App;

namespace Device
{
    internal static class Program
    {
        private static readonly object output = new object();

        private static void Print(string kind, string text)
        {
            lock (output)
                Console.WriteLine(kind + ": " + text.Replace("\r", "").Replace("\n", " | "));
        }

        private static int Main(string[] args)
        {
            bool offline = false;
            string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".weltevia-device");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--offline")
                    offline = true;
                else if (args[i] == "--data" && i + 1 < args.Length)
                    dataDir = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: Device [--offline] [--data DIR]");
                    return 2;
                }
            }
            AppHost.Shown += (kind, text) =>
            {
                if (kind == "error")
                {
                    Console.Error.WriteLine(text);
                    text = text.Split('\n')[0];
                }
                Print(kind, text);
            };
            AppHost.Exited += () =>
            {
                Print("exit", "the app has ended");
                Environment.Exit(0);
            };
            Console.Error.WriteLine("data folder: " + Path.GetFullPath(dataDir));
            AppHost.Start(typeof(WELTEVIA.APP.Activity.MainActivity).Assembly, dataDir, offline);
            AppHost.WaitIdle();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line == "quit")
                    break;
                try
                {
                    Execute(line);
                }
                catch (Exception e)
                {
                    Print("error", e.Message);
                }
                AppHost.WaitIdle();
            }
            AppHost.Stop();
            Environment.Exit(0);
            return 0;
        }

        private static void Execute(string line)
        {
            var p = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string arg = p.Length > 1 ? p[1] : null;
            int? row = p.Length > 2 && int.TryParse(p[2], out var r) ? r : null;
            switch (p[0])
            {
                case "screen":
                    lock (output)
                        Console.WriteLine(AppHost.Screen().TrimEnd());
                    break;
                case "tap":
                    AppHost.Tap(Need(arg), row);
                    break;
                case "type":
                    AppHost.Type(Need(arg), p.Length > 2 ? p[2] : "");
                    break;
                case "check":
                    AppHost.Check(Need(arg), row);
                    break;
                case "menu":
                    AppHost.Menu(line.Substring(4).Trim());
                    break;
                case "long":
                    AppHost.LongPress(Need(arg), row ?? throw new ArgumentException("usage: long ID ROW"));
                    break;
                case "button":
                    AppHost.Button(Need(arg));
                    break;
                case "pick":
                    AppHost.Pick(int.Parse(Need(arg)));
                    break;
                case "back":
                    AppHost.Back();
                    break;
                case "wait":
                    System.Threading.Thread.Sleep(int.Parse(Need(arg)));
                    break;
                default:
                    throw new ArgumentException("unknown command '" + p[0] + "' (screen, tap, type, check, menu, long, button, pick, back, wait, quit)");
            }
        }

        private static string Need(string arg) => arg ?? throw new ArgumentException("missing argument");
    }
}

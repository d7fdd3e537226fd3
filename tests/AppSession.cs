using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using BackEnd;
using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using WELTEVIAGlobalObject;
using Xunit;

namespace WELTEVIA.Tests
{
    /// <summary>
    /// One run of the app on the platform stand-in, started through its launcher activity, with the back-end
    /// replacement on the loopback. Each session has a fresh files folder unless one is handed on.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public readonly string DataDir;
        readonly bool bOwnsServer;

        public AppSession(bool offline = false, string dataDir = null, bool startServer = true)
        {
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "weltevia-test-" + Guid.NewGuid().ToString("N"));
            bOwnsServer = startServer;
            if (startServer)
                ServerHost.Start(null, Path.Combine(DataDir, "mail"));
            AppHost.Logging = false;
            AppHost.Start(typeof(MainActivity).Assembly, DataDir, offline);
            AppHost.WaitIdle();
        }

        public static string Screen => AppHost.Screen();

        public static void WaitFor(Func<bool> condition, string what, int timeoutMs = 20000)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(timeoutMs);
            while (true)
            {
                AppHost.WaitIdle();
                if (AppHost.Run(condition))
                    return;
                if (DateTime.Now > dtEnd)
                    Assert.Fail("Timed out waiting for " + what + "\n" + Screen);
                Thread.Sleep(100);
            }
        }

        public static void WaitForText(string text, int timeoutMs = 20000) => WaitFor(() => Screen.Contains(text), "\"" + text + "\"", timeoutMs);

        public static void WaitForActivity<T>(int timeoutMs = 20000) => WaitFor(() => AppHost.TopActivity is T && AppHost.OpenDialogs.Count == 0, typeof(T).Name, timeoutMs);

        public static void WaitForToast(string text, int timeoutMs = 20000) => WaitFor(() => AppHost.Toasts.Any(t => t.Contains(text)), "toast " + text, timeoutMs);

        public static void FillLogin(string user, string password, string adminId)
        {
            AppHost.Tap("btnLogin_web");
            WaitForActivity<LoginActivity>();
            AppHost.Type("txtUserName", user);
            AppHost.Type("txtPassword", password);
            AppHost.Type("txtMiniAdminID", adminId);
        }

        /// <summary>Logs in from the public rates screen and waits for the main screen after the start-up download.</summary>
        public static void Login(string user = "1001", string password = "gold123", string adminId = "ADM01", bool autoLogin = false)
        {
            FillLogin(user, password, adminId);
            if (autoLogin)
                AppHost.Check("chkAutoLogin");
            AppHost.Tap("btnLogin");
            WaitForActivity<MDIActivity>(30000);
        }

        /// <summary>
        /// The app keeps its session in statics and background threads, which a real process end would take with it:
        /// stop them and empty the stores, so the next session starts as a new process would.
        /// </summary>
        public void Dispose()
        {
            clsStatic.contextMainActivity?.CancelKeepAliveTimer();
            clsLIBGlobalVar.CurLoginStateVar = (byte)clsLIBGlobalVar.LoginState.Logout;
            clsLIBGlobalVar.objTcpSocket?.DisconnectClient(clsLIBGlobalVar.objTcpState);
            clsStatic.cDictOrderBook.Clear();
            clsStatic.cDictTradeBook.Clear();
            clsSymbolRegistration.ClearAll();
            clsStatic.isTradingSwitchON = false;
            AppHost.Stop();
            if (bOwnsServer)
                ServerHost.Stop();
        }
    }
}

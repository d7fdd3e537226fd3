using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Android.App;
using BackEnd;
using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using WELTEVIACommonLIB.DataHolder;
using WELTEVIAStruct;
using Xunit;
using static WELTEVIAStruct.StructureDataType;

namespace WELTEVIA.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void DroppedLinkShowsReconnectionDialogThenRelogsOnAndTicksResume()
        {
            using var app = new AppSession();
            AppSession.Login();
            var lstShown = new List<string>();
            int iTicks = 0;
            // The screen is captured the moment a dialog is shown, because a polling check could
            // miss a reconnection dialog that closes between polls.
            System.Action<string, string> onShown = (kind, text) =>
            {
                if (kind == "dialog")
                    lstShown.Add(AppHost.Screen());
            };
            clsEventObjects.objEvent.OnBroadCastReceived += (clsLiveRateHolder r) => iTicks++;
            AppSession.WaitFor(() => iTicks > 0, "ticks after login");
            AppHost.Shown += onShown;
            try
            {
                ServerHost.DropConnections();
                AppSession.WaitFor(() => lstShown.Any(s => s.Contains("Reconnecting...")), "the reconnection dialog");
            }
            finally
            {
                // Detaching in finally keeps the handler off AppHost.Shown even when the wait
                // fails.
                AppHost.Shown -= onShown;
            }
            AppSession.WaitForActivity<MDIActivity>();
            int iBefore = iTicks;
            // At least three ticks beyond the count taken after the relogon must arrive, which
            // shows the feed resumed rather than one late tick landing.
            AppSession.WaitFor(() => iTicks > iBefore + 2, "ticks after the relogon");
            // Each line of the server's users listing starts with the user ID and a space, so the
            // line for 1001 is picked out and must report it online.
            Assert.Contains("online=1", ServerHost.Execute("users").Split('\n').First(l => l.StartsWith("1001 ")));
        }

        [Fact]
        public void SecondLogonOfSameUserSendsFirstToPublicRatesWithStoresEmpty()
        {
            using var app = new AppSession();
            AppSession.Login();
            // A second logon for the same user is sent straight to the server on port 8014,
            // bypassing the app, as another device would.
            LogonRequestClient req = new LogonRequestClient() { iUserID = 1001, sPassword = "gold123", sAdminID = "ADM01", sDeviceInfo = "", iAppType = 2 };
            req.structMessageHeader.shMessageCode = 153;
            // The header size is the marshalled size of the whole struct, so the server reads it
            // as one complete frame.
            req.structMessageHeader.shMessageSize = (ushort)Marshal.SizeOf(req);
            using var tcp = new TcpClient("127.0.0.1", 8014);
            tcp.GetStream().Write(clsStructOperation.StructToBytes(req));
            Assert.Equal(1, clsStructOperation.BytesToStruct<LogonResponseClient>(clsStructOperation.ReadFrame(tcp.GetStream())).shLogonStatus);
            AppSession.WaitForToast("You have logged on somewhere else.");
            AppSession.WaitForActivity<WebSiteActivity>();
            // A user ID of zero marks the session as cleared, so the stores are checked only after
            // it.
            AppSession.WaitFor(() => clsStatic.iUserID == 0, "session cleared");
            Assert.Empty(clsStatic.cDictSpotSymbol);
            Assert.Empty(clsStatic.cDictTradeBook);
            Assert.Empty(clsStatic.cDictNetPositionAll);
            Assert.Empty(clsStatic.lstSurveillance);
            Assert.DoesNotContain(AppHost.Activities, a => a is MDIActivity);
        }

        [Fact]
        public void LogOffThenLogInAgainShowsSurveillanceAgain()
        {
            using var app = new AppSession();
            AppSession.Login();
            AppHost.Menu("nav_logoff");
            AppHost.Button("positive");
            AppSession.WaitForActivity<WebSiteActivity>();
            // Waiting for the surveillance list to empty makes sure the old session is gone before
            // the second login.
            AppSession.WaitFor(() => clsStatic.lstSurveillance.Count == 0, "session cleared");
            AppSession.Login();
            AppHost.Tap("tabs", 4);
            AppSession.WaitForText("txtBhav0=\"1001\" txtBhav1=\"Ravi Mehta\"");
            // Exactly one surveillance entry after logging in again shows the list was reloaded,
            // not appended to the old one.
            Assert.Single(clsStatic.lstSurveillance);
            Assert.Single(AppHost.Activities, a => a is MDIActivity);
        }
    }
}

/*
 * Drives the settings screen. It tests the SMS and voice alert switches against server-side
 * permissions, the order notification sent while voice alerts are on, turning off order
 * confirmation, and choosing a log folder with the directory explorer. StartChooser creates
 * folders on external storage with known write times, logs in and opens the explorer. The tests
 * then check list order, item counts, navigation, and that the chosen folder receives the
 * application log.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Widget;
using BackEnd;
using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using WELTEVIAGlobalObject;
using Xunit;

namespace WELTEVIA.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Reads the checked state on the UI thread.
        /// </summary>
        static bool IsChecked(string id) => AppHost.Run(() => ((CompoundButton)AppHost.FindView(id)).Checked);

        static void OpenSettings()
        {
            AppHost.Menu("nav_settings");
            AppSession.WaitForActivity<SettingsActivity>();
        }

        [Fact]
        public void SmsAlertTurnedOnStaysOnAfterServerEchoAndDisallowedAlertCannotSwitch()
        {
            using var app = new AppSession();
            AppSession.Login();
            // After these three server commands, the next wait requires the client's logon
            // response to show SMS alerts allowed but off, and voice alerts not allowed.
            ServerHost.Execute("alert 1001 sms off");
            ServerHost.Execute("alert 1001 sms on");
            ServerHost.Execute("alert 1001 voice off");
            AppSession.WaitFor(() => clsStatic.objLogonResponseClient.bIsSmsAlertAllowed && !clsStatic.objLogonResponseClient.bIsSmsAlertOn && !clsStatic.objLogonResponseClient.bIsVoiceAlertAllowed, "the alert permissions");
            OpenSettings();
            Assert.False(IsChecked("swSmsAlert"));
            AppHost.Check("swSmsAlert");
            // Turning the switch on counts only once the server echoes it back into the logon
            // response.
            AppSession.WaitFor(() => clsStatic.objLogonResponseClient.bIsSmsAlertOn, "the server's echo");
            // Checking the voice switch must throw, because its alert is not allowed.
            Assert.Throws<InvalidOperationException>(() => AppHost.Check("swVoiceAlert"));
            AppHost.Back();
            AppSession.WaitForActivity<MDIActivity>();
            // Reopening the screen shows the switches built again from the stored state.
            OpenSettings();
            Assert.True(IsChecked("swSmsAlert"));
            Assert.False(IsChecked("swVoiceAlert"));
        }

        [Fact]
        public void TradeWithVoiceAlertOnPostsOrderConfirmedNotification()
        {
            using var app = new AppSession();
            AppSession.Login();
            PositionTests.MarketBuy();
            // The highest order number in the trade book is taken as the order just bought.
            ulong orderNo = clsStatic.cDictTradeBook.Values.Max(t => t.OrderNo);
            AppSession.WaitFor(() => AppHost.Notifications.Any(n => n.Contains("Order Confirmed") && n.Contains("'" + orderNo + "'")), "the notification");
            OpenSettings();
            // Checking the switch here turns voice alerts off, as the next wait requires.
            AppHost.Check("swVoiceAlert");
            AppSession.WaitFor(() => !clsStatic.objLogonResponseClient.bIsVoiceAlertOn, "voice off");
            AppHost.Back();
            AppSession.WaitForActivity<MDIActivity>();
            int iCount = AppHost.Notifications.Count;
            PositionTests.MarketBuy();
            // Waits for the app to go idle so that a late notification would be counted before
            // comparing.
            AppHost.WaitIdle();
            Assert.Equal(iCount, AppHost.Notifications.Count);
        }

        [Fact]
        public void OrderGoesWithoutConfirmationBoxOnceConfirmationIsOff()
        {
            using var app = new AppSession();
            AppSession.Login();
            OpenSettings();
            AppHost.Check("chkOrderConfirmation");
            AppSession.WaitForToast("Information successfully saved.");
            // The setting is saved to ob.xml in the app's files folder.
            Assert.Contains("OrderCofirmationRequired=\"False\"", File.ReadAllText(Path.Combine(app.DataDir, "files", "ob.xml")));
            AppHost.Back();
            AppSession.WaitForActivity<MDIActivity>();
            // No confirmation button is pressed, so MarketBuy succeeds only if the order goes
            // straight through.
            PositionTests.MarketBuy(confirm: false);
        }

        /// <summary>
        /// Each folder gets a write time of 08:00, 09:00 and so on by its index. The times are set
        /// after all folders exist, so creating a subfolder cannot change its parent's time.
        /// Returns the external storage root where the explorer starts.
        /// </summary>
        static string StartChooser(params string[] folders)
        {
            string sRoot = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            foreach (string sFolder in folders)
                Directory.CreateDirectory(Path.Combine(sRoot, sFolder));
            for (int i = 0; i < folders.Length; i++)
                Directory.SetLastWriteTime(Path.Combine(sRoot, folders[i]), DateTime.Today.AddHours(8 + i));
            AppSession.Login();
            OpenSettings();
            AppHost.Tap("txtLogFolder");
            AppSession.WaitForActivity<ExplorerActivity>();
            return sRoot;
        }

        static string Path0 => AppHost.Run(() => ((TextView)AppHost.FindView("tvCurrentPathExporer")).Text);

        [Fact]
        public void ChosenFolderBecomesLogFolderAndTakesTheNextError()
        {
            using var app = new AppSession();
            // The single new folder, logs, is expected at row 0.
            string sPath = Path.Combine(StartChooser("logs"), "logs");
            AppHost.Tap("lstViewFileExplorer", 0);
            AppSession.WaitFor(() => Path0 == sPath, "the logs folder");
            AppHost.Menu("action_select_dir");
            AppSession.WaitForActivity<SettingsActivity>();
            Assert.Equal(sPath, clsLIBGlobalVar.LogFileDirPath);
            AppSession.WaitForText("txtLogFolder TextView \"" + sPath + "\"");
            AppHost.Back();
            AppSession.WaitForActivity<MDIActivity>();
            AppHost.Tap("tabs", 3);
            // Deleting np.xml makes the next position save fail, which must write an error naming
            // that file into ApplicationLog/yyyyMMdd.txt under the chosen folder.
            File.Delete(Path.Combine(app.DataDir, "files", "np.xml"));
            AppHost.Menu("mnu_save");
            AppSession.WaitForText("An error occured to saving data.");
            Assert.Contains("np.xml", File.ReadAllText(Path.Combine(sPath, "ApplicationLog", DateTime.Now.ToString("yyyyMMdd") + ".txt")));
        }

        [Fact]
        public void ChooserCountsSubfoldersShowsNewestFirstAndClimbsOnBack()
        {
            using var app = new AppSession();
            // Write times: a/x at 08:00, a at 09:00 and b at 10:00, so b is listed first with 0
            // items and a second with its one subfolder.
            string sRoot = StartChooser(Path.Combine("a", "x"), "a", "b");
            AppSession.WaitForText("[0] txtExplorerDirName=\"b\" txtExplorerDirItemCount=\"0 items\"");
            Assert.Contains("[1] txtExplorerDirName=\"a\" txtExplorerDirItemCount=\"1 item\"", AppSession.Screen);
            AppHost.Tap("lstViewFileExplorer", 1);
            AppSession.WaitFor(() => Path0 == Path.Combine(sRoot, "a"), "folder a");
            AppHost.Back();
            AppSession.WaitFor(() => Path0 == sRoot, "back in the start folder");
            // b is removed while its row is still listed, and tapping that row must leave the path
            // at the root.
            Directory.Delete(Path.Combine(sRoot, "b"));
            AppHost.Tap("lstViewFileExplorer", 0);
            Assert.Equal(sRoot, Path0);
            // Each Back climbs one folder from the root, through emulated and then storage, and
            // one more Back leaves the explorer.
            foreach (string sUp in new[] { "emulated", "storage" })
            {
                AppHost.Back();
                AppSession.WaitFor(() => Path0.EndsWith(Path.DirectorySeparatorChar + sUp), sUp);
            }
            AppHost.Back();
            AppSession.WaitForActivity<SettingsActivity>();
        }
    }
}

/*
 * Drives the logged-in main screen through the AppHost harness against a ServerHost backend:
 * password change, log-off, error reports, flash messages, market status and About. Each test logs
 * in through AppSession, opens a menu item and waits for text, toasts or an activity. Server state
 * is then read back with ServerHost.Execute, and the mail folder is checked to confirm what the
 * app sent. Field errors are read from the live TextView on the UI thread.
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
    public class MainScreenTests
    {
        /// <summary>
        /// Reads a field's Error on the UI thread through AppHost.Run; null means the field shows
        /// no error.
        /// </summary>
        static string Error(string id) => AppHost.Run(() => ((TextView)AppHost.FindView(id)).Error);

        /// <summary>
        /// Fills all three password fields and submits, so each call replaces whatever the previous
        /// attempt typed.
        /// </summary>
        static void ChangePassword(string oldPwd, string newPwd, string confirm)
        {
            AppHost.Type("txtOldChangePassword", oldPwd);
            AppHost.Type("txtNewChangePassword", newPwd);
            AppHost.Type("txtConfirmChangePassword", confirm);
            AppHost.Tap("btnChangePassword");
        }

        [Fact]
        public void ChangePasswordAcceptedThenRefusedByServer()
        {
            using var app = new AppSession();
            AppSession.Login();
            AppHost.Menu("nav_change_password");
            ChangePassword("gold123", "gold456", "gold456");
            AppSession.WaitForToast("Password successfully changed.");
            Assert.Equal("gold456", clsStatic.sPassword);
            Assert.Contains("1001 Ravi Mehta password=gold456", ServerHost.Execute("users"));
            // A second change to the same password is refused by the server, and the locally kept
            // password must stay unchanged.
            AppHost.Menu("nav_change_password");
            ChangePassword("gold456", "gold456", "gold456");
            AppSession.WaitForToast("Unable to change password. Please try again.");
            Assert.Equal("gold456", clsStatic.sPassword);
        }

        [Fact]
        public void ChangePasswordChecksStopTheRequest()
        {
            using var app = new AppSession();
            AppSession.Login();
            AppHost.Menu("nav_change_password");
            // Each following step clears one mistake and triggers the next check, so exactly one
            // rule is tested per submit.
            AppHost.Tap("btnChangePassword");
            Assert.Equal("Required field.", Error("txtOldChangePassword"));
            ChangePassword("gold123", "", "");
            Assert.Equal("Required field.", Error("txtNewChangePassword"));
            ChangePassword("gold123", "abcd", "");
            Assert.Equal("Required field.", Error("txtConfirmChangePassword"));
            ChangePassword("gold12", "abcd", "abcd");
            Assert.Equal("Current password is incorrect.", Error("txtOldChangePassword"));
            ChangePassword("gold123", "abcd", "abce");
            Assert.Equal("Passwords do not match.", Error("txtConfirmChangePassword"));
            ChangePassword("gold123", "abc", "abc");
            Assert.Equal("Password must be at least 4 characters.", Error("txtNewChangePassword"));
            // Fixing the mismatch clears the confirm field's error even though the length check
            // now fails.
            Assert.Null(Error("txtConfirmChangePassword"));
            // The dialog stays open, no "Changing password" toast appears and the server still
            // holds the old password, so no rule failure let a request through.
            Assert.Single(AppHost.OpenDialogs);
            Assert.DoesNotContain(AppHost.Toasts, t => t.StartsWith("Changing password"));
            Assert.Contains("password=gold123", ServerHost.Execute("users"));
        }

        [Fact]
        public void LogOffReturnsToPublicRates()
        {
            using var app = new AppSession();
            AppSession.Login();
            AppHost.Menu("nav_logoff");
            AppSession.WaitForText("You want to logoff?");
            // Cancelling keeps the main screen; the Back key must raise the same confirmation.
            AppHost.Button("negative");
            AppSession.WaitForActivity<MDIActivity>();
            AppHost.Back();
            AppSession.WaitForText("You want to logoff?");
            AppHost.Button("positive");
            AppSession.WaitForActivity<WebSiteActivity>();
            AppSession.WaitForToast("Logging Off Please Wait...");
            // Log-off must empty the symbol store and reset the user ID, not only switch screens.
            AppSession.WaitFor(() => clsStatic.cDictSpotSymbol.IsEmpty && clsStatic.iUserID == 0, "session cleared");
            Assert.DoesNotContain(AppHost.Activities, a => a is MDIActivity);
        }

        [Fact]
        public void ReportAnErrorMailsTheNewestThreeLogFiles()
        {
            using var app = new AppSession();
            AppSession.Login();
            // Writes a real log entry so today's log file exists.
            clsErrorWrite.WriteLogFiles(new InvalidOperationException("probe"));
            string sDir = Path.Combine(clsLIBGlobalVar.LogFileDirPath, "ApplicationLog");
            // Three older logs dated 1, 2 and 3 days back; with today's file they make four
            // candidates for the report.
            for (int i = 1; i <= 3; i++)
            {
                string sFile = Path.Combine(sDir, "old" + i + ".txt");
                File.WriteAllText(sFile, "old log " + i);
                File.SetLastWriteTime(sFile, DateTime.Now.AddDays(-i));
            }
            AppHost.Menu("nav_error");
            AppSession.WaitForToast("Sending report.");
            AppSession.WaitForToast("Report sent.", 30000);
            // Exactly one mail must be sent.
            string sMail = File.ReadAllText(Directory.GetFiles(ServerHost.MailDir, "*.eml").Single());
            Assert.Contains("Error From Android Client ID :: 1001", sMail);
            // Only the three newest files by write time are attached: today's log, old1 and old2,
            // while old3 is left out.
            Assert.Contains("filename=" + Path.GetFileName(clsErrorWrite.GetLogFilePath(DateTime.Now)), sMail);
            Assert.Contains("filename=old1.txt", sMail);
            Assert.Contains("filename=old2.txt", sMail);
            Assert.DoesNotContain("old3.txt", sMail);
        }

        [Fact]
        public void FlashMessageFromServerShowsItsBox()
        {
            using var app = new AppSession();
            AppSession.Login();
            // The server pushes a flash message, which must open its own dialog over the main
            // screen.
            ServerHost.Execute("flash Gold delivery window extended");
            AppSession.WaitForText("dialog \"Flash Message\"");
            Assert.Contains("Gold delivery window extended", AppSession.Screen);
            AppHost.Button("positive");
            AppSession.WaitForActivity<MDIActivity>();
        }

        [Fact]
        public void MarketCloseFromServerTurnsLabelClosed()
        {
            using var app = new AppSession();
            AppSession.Login();
            AppSession.WaitForText("lblMarketStatus TextView \"Open\"");
            // Closing the market on the server must update the status label and show a toast.
            ServerHost.Execute("market close");
            AppSession.WaitForText("lblMarketStatus TextView \"Closed\"");
            AppSession.WaitForToast("Trading Server : Closed");
        }

        [Fact]
        public void AboutUsShowsVersionAndBackLeavesIt()
        {
            using var app = new AppSession();
            AppSession.Login();
            AppHost.Menu("nav_abtus");
            AppSession.WaitForActivity<AboutUsActivity>();
            // The About screen text starts with the product name and version; Back returns to the
            // main screen.
            AppSession.WaitForText("QUADELIO Spot Version ");
            AppHost.Back();
            AppSession.WaitForActivity<MDIActivity>();
        }
    }
}

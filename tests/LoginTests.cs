/*
 * Drives the Android app's login paths end to end through the AppHost UI harness, against a local
 * backend controlled by ServerHost. Each test opens an AppSession, fills and taps screen controls
 * by id, and waits for on-screen text, toasts or a given activity before going on.
 * ServerHost.Execute commands change server-side users, versions and data between steps, so one
 * session can meet several server answers. Where a test stops or restarts the server itself, the
 * session is created with startServer false and the server is stopped in a finally block. DataWith
 * writes a changed copy of the server's data file so that config-server failures can be staged.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.App;
using BackEnd;
using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using Xunit;

namespace WELTEVIA.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Logs off through the menu, confirms the dialog and waits for the public WebSiteActivity,
        /// so the next step starts logged out.
        /// </summary>
        static void LogOff()
        {
            AppHost.Menu("nav_logoff");
            AppHost.Button("positive");
            AppSession.WaitForActivity<WebSiteActivity>();
        }

        /// <summary>
        /// Taps login again with the fields already filled and waits for the message, used after
        /// the server or input has changed between attempts.
        /// </summary>
        static void Retry(string message)
        {
            AppHost.Tap("btnLogin");
            AppSession.WaitForText(message);
        }

        [Fact]
        public void GoodLoginReachesMainScreenWithStoresFilledAndAgainAfterLogOff()
        {
            using var app = new AppSession();
            // Two rounds check that a second login after log-off fills every store again, not only
            // the first one.
            for (int i = 0; i < 2; i++)
            {
                AppSession.Login();
                // Toasts pile up across rounds, so each login must add exactly one expiry toast:
                // round 0 expects 1, round 1 expects 2.
                AppSession.WaitFor(() => AppHost.Toasts.Count(t => t.StartsWith("Account Expiry Date")) == i + 1, "expiry toast");
                Assert.NotEmpty(clsStatic.cDictMeasurementUnit);
                // The two symbol dictionaries are keyed differently but must hold the same number
                // of symbols.
                Assert.Equal(clsStatic.cDictSpotSymbol.Count, clsStatic.cDictSpotSymbolNew.Count);
                Assert.NotEmpty(clsStatic.cDictSpotSymbol);
                Assert.NotEmpty(clsStatic.lstLotDesc);
                Assert.NotEmpty(clsStatic.lstBrokerage);
                Assert.NotEmpty(clsStatic.cDictSymbolTradingSession);
                Assert.NotEmpty(clsStatic.cDictNetPositionPrev);
                AppSession.WaitFor(() => clsStatic.lstSurveillance.Count == 1, "surveillance");
                if (i == 0)
                {
                    LogOff();
                    // Log-off must empty the surveillance list, so the second round's single entry
                    // comes from the new login.
                    Assert.Empty(clsStatic.lstSurveillance);
                }
            }
        }

        [Fact]
        public void AutoLoginAtRestartUsesSavedCredentialsAfterPasswordChange()
        {
            // The server is started once, outside both sessions, so the changed password lasts
            // across the app restart.
            ServerHost.Start();
            try
            {
                string dir;
                using (var first = new AppSession(startServer: false))
                {
                    // The data folder is kept so the second session starts from the credentials
                    // the first one saved.
                    dir = first.DataDir;
                    AppSession.Login(autoLogin: true);
                    AppHost.Menu("nav_change_password");
                    AppHost.Type("txtOldChangePassword", "gold123");
                    AppHost.Type("txtNewChangePassword", "gold456");
                    AppHost.Type("txtConfirmChangePassword", "gold456");
                    AppHost.Tap("btnChangePassword");
                    AppSession.WaitForToast("Password successfully changed.");
                    AppSession.WaitForActivity<MDIActivity>();
                    // Changing the password does not trigger a fresh login, so there is still only
                    // one expiry toast.
                    Assert.Single(AppHost.Toasts, t => t.StartsWith("Account Expiry Date"));
                    LogOff();
                }
                // Same data folder, new app: tapping the web login button must log in with the
                // saved credentials, without typing them.
                using (new AppSession(dataDir: dir, startServer: false))
                {
                    AppHost.Tap("btnLogin_web");
                    AppSession.WaitForActivity<MDIActivity>(30000);
                    Assert.Equal("gold456", clsStatic.sPassword);
                }
            }
            finally
            {
                ServerHost.Stop();
            }
        }

        [Fact]
        public void ForgotPasswordChecksDetailsAndSendsSms()
        {
            using var app = new AppSession();
            AppHost.Tap("btnLogin_web");
            AppSession.WaitForActivity<LoginActivity>();
            AppHost.Tap("btnForgotPassword");
            AppHost.Type("txtUserNameOrAddress", "1001");
            // A five-digit mobile is refused on the form before any request is sent.
            AppHost.Type("txtMobile", "98200");
            AppHost.Tap("txtresetOk");
            AppSession.WaitForText("error \"Invalid mobile no.\"");
            // A well-formed number that does not belong to the user reaches the server and is
            // refused.
            AppHost.Type("txtMobile", "9999999999");
            AppHost.Tap("txtresetOk");
            AppSession.WaitForText("Unable to reset password.");
            AppHost.Button("positive");
            AppHost.Tap("btnForgotPassword");
            AppHost.Type("txtUserNameOrAddress", "1001");
            AppHost.Type("txtMobile", "9820012345");
            AppHost.Tap("txtresetOk");
            AppSession.WaitForText("Password SMS set to your mobile.");
            // The server's user list shows user 1001 now marked for password reset.
            Assert.Contains("reset-password", ServerHost.Execute("users").Split('\n').First(l => l.StartsWith("1001")));
            AppHost.Button("positive");
            // With the server stopped, the same valid request must fail with the connection
            // message.
            ServerHost.Stop();
            AppHost.Tap("btnForgotPassword");
            AppHost.Type("txtUserNameOrAddress", "1001");
            AppHost.Type("txtMobile", "9820012345");
            AppHost.Tap("txtresetOk");
            AppSession.WaitForText("Please check internet connection.");
            AppHost.Button("positive");
            // The server is restarted with its mail folder inside the app's data folder, and a
            // normal login must still reach the main screen.
            ServerHost.Start(null, Path.Combine(app.DataDir, "mail"));
            AppHost.Type("txtUserName", "1001");
            AppHost.Type("txtPassword", "gold123");
            AppHost.Type("txtMiniAdminID", "ADM01");
            AppHost.Tap("btnLogin");
            AppSession.WaitForActivity<MDIActivity>(30000);
        }

        [Fact]
        public void FirstLoginWithResetFlagCompletesAfterNewPassword()
        {
            using var app = new AppSession();
            // User 1004 has the reset flag, so a correct login opens the Reset Password dialog
            // instead of the main screen.
            AppSession.FillLogin("1004", "welcome1", "ADM02");
            AppHost.Tap("btnLogin");
            AppSession.WaitForText("Reset Password");
            AppHost.Type("txtNewResetPassword", "abcd");
            AppHost.Type("txtConfirmResetPassword", "abce");
            AppHost.Tap("btnChangePasswordOk");
            // A mismatch is caught on the form; the next attempt reuses the current password and
            // is refused by the server.
            AppSession.WaitForText("error \"Passwords do not match.\"");
            AppHost.Type("txtNewResetPassword", "welcome1");
            AppHost.Type("txtConfirmResetPassword", "welcome1");
            AppHost.Tap("btnChangePasswordOk");
            AppSession.WaitForText("Unable to change password.");
            AppHost.Button("positive");
            AppHost.Type("txtNewResetPassword", "fresh44");
            AppHost.Type("txtConfirmResetPassword", "fresh44");
            AppHost.Tap("btnChangePasswordOk");
            AppSession.WaitForActivity<MDIActivity>(30000);
            // After the accepted reset the login completes, and both the app and the server hold
            // the new password.
            Assert.Equal("fresh44", clsStatic.sPassword);
            Assert.Contains("1004 Meera Iyer password=fresh44", ServerHost.Execute("users"));
        }

        [Fact]
        public void EmptyFieldsAndNonNumericUserAreRefused()
        {
            using var app = new AppSession();
            AppHost.Tap("btnLogin_web");
            AppSession.WaitForActivity<LoginActivity>();
            AppHost.Tap("btnLogin");
            // Splitting on the error text and subtracting one counts its occurrences: all three
            // empty fields must be flagged.
            Assert.Equal(3, AppSession.Screen.Split("error \"This field is required.\"").Length - 1);
            // A non-numeric user ID is refused as an invalid login, and the screen shows the Login
            // Failed title.
            AppHost.Type("txtUserName", "abc");
            AppHost.Type("txtPassword", "gold123");
            AppHost.Type("txtMiniAdminID", "ADM01");
            AppHost.Tap("btnLogin");
            AppSession.WaitForText("Invalid username or password.");
            Assert.Contains("Login Failed", AppSession.Screen);
        }

        [Fact]
        public void RefusedLogonsShowTheirReasonAndNeverReachMainScreen()
        {
            using var app = new AppSession();
            AppSession.FillLogin("1001", "nope", "ADM01");
            AppHost.Tap("btnLogin");
            AppSession.WaitForText("Invalid password.");
            AppHost.Button("positive");
            AppHost.Type("txtUserName", "1003");
            AppHost.Type("txtPassword", "copper123");
            AppHost.Type("txtMiniAdminID", "ADM02");
            Retry("Your account is blocked. Please contact your dealer.");
            AppHost.Button("positive");
            AppHost.Type("txtUserName", "1005");
            AppHost.Type("txtPassword", "old123");
            AppHost.Type("txtMiniAdminID", "ADM01");
            Retry("Account expired. Please contact your dealer.");
            AppHost.Button("positive");
            // After each refusal is dismissed the app stays on LoginActivity, with no splash or
            // main screen ever started.
            AppHost.WaitIdle();
            Assert.IsType<LoginActivity>(AppHost.TopActivity);
            Assert.DoesNotContain(AppHost.Activities, a => a is SplashActivity || a is MDIActivity);
        }

        [Fact]
        public void NewerVersionForcesUpdateAndNearExpiryAlertsFirst()
        {
            using var app = new AppSession();
            // Server version 4 is newer than the app, so login must stop at a forced-update
            // dialog.
            ServerHost.Execute("version 4");
            AppSession.FillLogin("1001", "gold123", "ADM01");
            AppHost.Tap("btnLogin");
            AppSession.WaitForText("You must update to continue.");
            Assert.Contains("dialog \"Update\"", AppSession.Screen);
            AppHost.Button("positive");
            AppSession.WaitForActivity<WebSiteActivity>();
            // Accepting the update starts an intent for the app's store page and closes the login
            // flow back to the public screen.
            Assert.Contains(AppHost.StartedIntents, i => i.ToString().Contains("play.google.com/store/apps/details?id=weltevia.app.djplspot"));
            Assert.DoesNotContain(AppHost.Activities, a => a is LoginActivity || a is SplashActivity || a is MDIActivity);
            // Back on version 3, user 1002 is three days from expiry, so an alert shows while
            // still on LoginActivity and the main screen follows only after it is dismissed.
            ServerHost.Execute("version 3");
            AppSession.FillLogin("1002", "silver123", "ADM01");
            AppHost.Tap("btnLogin");
            AppSession.WaitForText("Your account is going to expire after 3 day(s).");
            Assert.IsType<LoginActivity>(AppHost.TopActivity);
            AppHost.Button("positive");
            AppSession.WaitForActivity<MDIActivity>(30000);
        }

        [Fact]
        public void UnreachableServersAndBrokenConfigShowTheirMessages()
        {
            // No server at start-up, so the app first shows its no-internet message.
            using var app = new AppSession(startServer: false);
            try
            {
                AppSession.WaitForText("Internet may not working.");
                AppHost.Button("positive");
                AppSession.FillLogin("1001", "gold123", "ADM01");
                AppHost.Tap("btnLogin");
                AppSession.WaitForText("Please check internet connection.");
                AppHost.Button("positive");
                // An empty DataServers list makes the config server answer with no data servers.
                ServerHost.Start(DataWith(app, "[]"));
                Retry("Configuration server not connecting.");
                AppHost.Button("positive");
                // A list holding only "::1" gives a data server the app cannot connect to.
                ServerHost.Start(DataWith(app, "[\"::1\"]"));
                Retry("Server not connecting.");
                AppHost.Button("positive");
                // A corrupt config.ini must give the load error instead of a connection error.
                File.WriteAllText(Path.Combine(app.DataDir, "files", "config.ini"), "broken");
                Retry("Unable to load application.");
            }
            finally
            {
                ServerHost.Stop();
            }
        }

        /// <summary>
        /// Copies the server's data.json from the test output folder with DataServers swapped out
        /// and returns the path of the copy. The unique file name lets one test write several
        /// variants. Comments and trailing commas are allowed because the source file may contain
        /// them.
        /// </summary>
        static string DataWith(AppSession app, string dataServers)
        {
            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), documentOptions: new System.Text.Json.JsonDocumentOptions() { CommentHandling = System.Text.Json.JsonCommentHandling.Skip, AllowTrailingCommas = true });
            data["DataServers"] = JsonNode.Parse(dataServers);
            string file = Path.Combine(app.DataDir, "data-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(file, data.ToJsonString());
            return file;
        }
    }
}

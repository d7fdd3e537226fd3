/*
 * Checks app start-up: the launcher screen, UTF-8 read-back through clsXmlParser, and the offline
 * path where a network error dialog ends the app.
 */
using System.IO;
using System.Threading;
using Android.App;
using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using Xunit;

namespace WELTEVIA.Tests
{
    public class StartTests
    {
        [Fact]
        public void LauncherShowsPublicRatesWithLoginButton()
        {
            using var app = new AppSession();
            AppSession.WaitForActivity<WebSiteActivity>();
            Assert.Contains("btnLogin_web", AppSession.Screen);
        }

        [Fact]
        public void FileReadBackKeepsMultibyteTextAcrossReads()
        {
            using var app = new AppSession();
            // 700 copies of a character that UTF-8 stores in three bytes make a 2,100-byte body,
            // and the read must return the text unchanged.
            string sText = "<News>" + new string('\u20B9', 700) + "</News>";
            File.WriteAllText(Path.Combine(app.DataDir, "files", "utf8.xml"), sText);
            Assert.Equal(sText, new clsXmlParser().ReadFromFile(AppHost.TopActivity, "utf8.xml"));
        }

        [Fact]
        public void OfflineStartShowsNetworkErrorAndOkEndsApp()
        {
            using var app = new AppSession(offline: true);
            AppSession.WaitFor(() => AppHost.OpenDialogs.Count > 0, "network error dialog");
            Assert.IsType<MainActivity>(AppHost.TopActivity);
            Assert.Contains("Network Error", AppSession.Screen);
            Assert.Contains("Please check internet connection.", AppSession.Screen);
            AppHost.Button("positive");
            // The app must be killed within 20 seconds of pressing OK.
            Assert.True(SpinWait.SpinUntil(() => AppHost.Killed, 20000));
        }
    }
}

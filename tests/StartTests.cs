using System.Threading;
using Android.App;
using WELTEVIA.APP.Activity;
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
        public void OfflineStartShowsNetworkErrorAndOkEndsApp()
        {
            using var app = new AppSession(offline: true);
            AppSession.WaitFor(() => AppHost.OpenDialogs.Count > 0, "network error dialog");
            Assert.IsType<MainActivity>(AppHost.TopActivity);
            Assert.Contains("Network Error", AppSession.Screen);
            Assert.Contains("Please check internet connection.", AppSession.Screen);
            AppHost.Button("positive");
            Assert.True(SpinWait.SpinUntil(() => AppHost.Killed, 20000));
        }
    }
}

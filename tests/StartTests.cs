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
    }
}

using Android.App;
using BackEnd;
using WELTEVIA.APP.Activity;
using Xunit;

namespace WELTEVIA.Tests
{
    public class NewsTests
    {
        [Fact]
        public void NewsScreenListsServerItemsWithCategoryAddsPushedOnesAndToastsFlash()
        {
            using var app = new AppSession();
            AppSession.Login();
            AppHost.Menu("nav_news");
            AppSession.WaitForActivity<NewsActivity>();
            AppSession.WaitForText("lstNews ListView (2 rows)");
            Assert.Contains("txtBhav0=\"Economy\" txtBhav1=\"Rupee opens flat against dollar\"", AppSession.Screen);
            Assert.Contains("txtBhav0=\"Bullion\" txtBhav1=\"Gold steady ahead of Fed minutes\"", AppSession.Screen);
            ServerHost.Execute("news 2 normal Silver rallies | Industrial demand rises.");
            AppSession.WaitForText("[0] txtBhav0=\"Economy\" txtBhav1=\"Silver rallies\"");
            Assert.Contains("lstNews ListView (3 rows)", AppSession.Screen);
            ServerHost.Execute("news 1 flash Gold at record | Gold crossed its high.");
            AppSession.WaitForToast("News Arriverd ::   Gold at record");
            AppHost.Back();
            AppSession.WaitForActivity<MDIActivity>();
        }
    }
}

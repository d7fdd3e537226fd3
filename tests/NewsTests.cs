/*
 * Drives the news screen end to end. After login it opens the news list and checks the two items
 * the server starts with. It then pushes more items through the server console and through a
 * broadcast NewsDownload message, and watches the list grow. Each row carries the category in
 * txtBhav0 and the title in txtBhav1, and a flash item is expected to raise a toast with its
 * title.
 */
using System.Collections.Generic;
using Android.App;
using BackEnd;
using WELTEVIA.APP.Activity;
using WELTEVIACommonLIB;
using WELTEVIAGlobalObject.Network;
using WELTEVIAStruct;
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
            // A pushed item lands at row 0, ahead of the existing ones, and category 2 is expected
            // to show as Economy, as in the starting list.
            AppSession.WaitForText("[0] txtBhav0=\"Economy\" txtBhav1=\"Silver rallies\"");
            Assert.Contains("lstNews ListView (3 rows)", AppSession.Screen);
            ServerHost.Execute("news 1 flash Gold at record | Gold crossed its high.");
            AppSession.WaitForToast("News Arriverd ::   Gold at record");
            Trading.ToAll(Trading.Json(enumMessageCode.NewsDownload, new List<clsNews>()
            {
                new clsNews() { NewsID = 10, CategoryID = 1, Title = "Silver at record", Time = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(System.DateTime.Now), IsFlash = true },
                new clsNews() { NewsID = 11, CategoryID = 2, Title = "Rupee firms", Time = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(System.DateTime.Now), IsFlash = false }
            }), "news 10 (flash), 11");
            AppSession.WaitForText("txtBhav1=\"Rupee firms\"");
            // Count trace: 2 starting rows, plus the normal and flash pushes, make 4, and the two
            // broadcast items make 6.
            Assert.Contains("lstNews ListView (6 rows)", AppSession.Screen);
            AppHost.Back();
            AppSession.WaitForActivity<MDIActivity>();
        }
    }
}

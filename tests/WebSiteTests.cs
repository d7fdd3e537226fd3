/*
 * Tests the public rates screen shown before login. It covers the rows built from the web
 * service's symbol sequence, live ticks updating the price and last-update time, the adapter's
 * tick parsing, and exiting with a double Back.
 */
using System.Linq;
using System.Net.Http;
using System.Threading;
using Android.App;
using Android.Widget;
using WELTEVIA.APP.Activity;
using WELTEVIA.APP.ViewHolder.WebSiteHolders;
using Xunit;

namespace WELTEVIA.Tests
{
    public class WebSiteTests
    {
        static string Text(string id, int? row = null) => AppHost.Run(() => ((TextView)AppHost.FindView(id, row)).Text);

        [Fact]
        public void RowsFollowSymbolSequenceAndTicksUpdatePriceAndTime()
        {
            using var app = new AppSession();
            // The sequence is a comma-separated list of dash-separated fields; field 0 is the
            // symbol and field 2 is the lot text, shown in brackets.
            string[][] arrSeq = new HttpClient().GetStringAsync("http://127.0.0.1:8015/AppWebService/GetSymbolSeq").Result.Split(',').Select(s => s.Split('-')).ToArray();
            AppSession.WaitForText("listRows_WebSite ListView (" + arrSeq.Length + " rows)");
            for (int i = 0; i < arrSeq.Length; i++)
            {
                Assert.Equal(arrSeq[i][0], Text("txtWebSymbol", i));
                Assert.Equal("[" + arrSeq[i][2] + "]", Text("txtWebLotDesc", i));
            }
            AppSession.WaitForText("\"Connected\"");
            AppSession.WaitFor(() => Text("txtWebPrice", 0) != "0", "first tick");
            string sPrice = Text("txtWebPrice", 0), sTime = Text("lblLastUpdated_web");
            // Needs a later tick that changes both the price and the last-updated label.
            AppSession.WaitFor(() => Text("txtWebPrice", 0) != sPrice && Text("lblLastUpdated_web") != sTime, "a tick changing the price and time");
        }

        [Fact]
        public void TickParserDropsMessageWithFewerThanFiveFields()
        {
            using var app = new AppSession();
            AppSession.WaitFor(() => ((ListView)AppHost.FindView("listRows_WebSite")).Count > 0, "rows");
            AppHost.Run(() =>
            {
                var lst = (ListView)AppHost.FindView("listRows_WebSite");
                var adapter = (WebSiteAdapter)lst.Adapter;
                string sPrice = Text("txtWebPrice", 0);
                // A four-field ^^^ message is dropped and leaves the price as it was. With a fifth
                // field, field 1 becomes the price and field 2 the bracketed day change.
                adapter.UpdateView(0, lst.GetChildAt(0), "1^^^99999^^^5^^^10:00:00");
                Assert.Equal(sPrice, Text("txtWebPrice", 0));
                adapter.UpdateView(0, lst.GetChildAt(0), "1^^^99999^^^5^^^10:00:00^^^01 Jan 2026");
                Assert.Equal("99999", Text("txtWebPrice", 0));
                Assert.Equal("[5]", Text("txtWebDayChange", 0));
            });
        }

        [Fact]
        public void SecondBackWithinTwoSecondsEndsAppLaterOnlyWarns()
        {
            using var app = new AppSession();
            AppSession.WaitForActivity<WebSiteActivity>();
            AppHost.Back();
            AppSession.WaitForToast("Press BACK again to exit.");
            // 2.5 seconds is longer than the two-second window, so the next Back only warns again.
            Thread.Sleep(2500);
            AppHost.Back();
            AppSession.WaitFor(() => AppHost.Toasts.Count(t => t.Contains("Press BACK again to exit.")) == 2, "second warning");
            Assert.False(AppHost.Killed);
            // This Back comes within two seconds of the last warning, so the app ends.
            AppHost.Back();
            Assert.True(SpinWait.SpinUntil(() => AppHost.Killed, 20000));
        }
    }
}

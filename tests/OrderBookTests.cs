/*
 * Exercises the order book tab (tab index 1) against the running app and server. It covers placing
 * limit orders, cancelling one or all of them through the confirmation dialog, keeping a hidden
 * column across a restart, and the sorting, colouring and status filtering of rows. Orders are
 * read back by OrderUi.WaitForOrders as "price status" pairs. The seeded-rows test skips the
 * server and writes straight into the shared order dictionary.
 */
using System;
using System.Linq;
using Android.App;
using Android.Widget;
using BackEnd;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using Xunit;

namespace WELTEVIA.Tests
{
    public class OrderBookTests
    {
        [Fact]
        public void CancelledLimitLeavesOnlyThePendingOneUnderPendingFilter()
        {
            using var app = new AppSession();
            OrderUi.LoginAndTradeGold();
            OrderUi.PlaceLimit("60000");
            OrderUi.PlaceLimit("60001");
            AppHost.Tap("tabs", 1);
            OrderUi.WaitForOrders("60000 Pending", "60001 Pending");
            // Finds the row by its price cell rather than by position, so the test does not depend
            // on row order; the same index then reads the order number from txtBhav0.
            int iRow = Array.IndexOf(OrderUi.Cells("lstViewRows", "txtBhav4"), "60001");
            string sOrderNo = OrderUi.Cells("lstViewRows", "txtBhav0")[iRow];
            AppHost.LongPress("lstViewRows", iRow);
            AppHost.Menu("Cancel Order");
            AppSession.WaitForText("Do you want to cancel order no. '" + sOrderNo + "'?");
            AppHost.Button("positive");
            OrderUi.WaitForOrders("60000 Pending", "60001 Cancelled");
            // With the pending filter on, the cancelled 60001 must drop out and only 60000 remain.
            AppHost.Menu("mSubMenuPending");
            OrderUi.WaitForOrders("60000 Pending");
        }

        [Fact]
        public void CancelAllCancelsEveryPendingOrder()
        {
            using var app = new AppSession();
            OrderUi.LoginAndTradeGold();
            OrderUi.PlaceLimit("60000");
            OrderUi.PlaceLimit("60001");
            AppHost.Tap("tabs", 1);
            OrderUi.WaitForOrders("60000 Pending", "60001 Pending");
            AppHost.Menu("mCancelAll");
            AppSession.WaitForText("Do you want to cancel all pending order(s)?");
            AppHost.Button("positive");
            OrderUi.WaitForOrders("60000 Cancelled", "60001 Cancelled");
            // Cross-checks the server side: the orders listing for account 1001 must hold exactly
            // two limit lines at a 6000x price whose last column is C.
            Assert.Equal(2, ServerHost.Execute("orders 1001").Split('\n').Count(l => l.Contains(" L@6000") && l.TrimEnd().EndsWith(" C")));
        }

        [Fact]
        public void HiddenColumnStaysHiddenAfterSaveAndRestart()
        {
            string sDir;
            using (var app = new AppSession())
            {
                sDir = app.DataDir;
                AppSession.Login();
                AppHost.Tap("tabs", 1);
                AppHost.Menu("mAdd_Remove_Symbol");
                // Picks entry 10 in the add/remove column dialog, which the next wait shows is the
                // Remark column.
                AppHost.Pick(10);
                AppHost.Button("positive");
                AppSession.WaitFor(() => !AppSession.Screen.Contains("TextView \"Remark\""), "the Remark column to go");
                AppHost.Menu("mSaveOrderBook");
                AppSession.WaitForText("Information successfully saved.");
                AppHost.Button("positive");
            }
            // A new session on the same data directory reloads whatever the save wrote, and this
            // is what proves the setting persists.
            using var app2 = new AppSession(dataDir: sDir);
            AppSession.Login();
            AppHost.Tap("tabs", 1);
            // Waiting for the Reason header makes sure the grid is drawn before checking that
            // Remark is absent; otherwise the negative assert could pass on an empty screen.
            AppSession.WaitForText("TextView \"Reason\"");
            Assert.DoesNotContain("TextView \"Remark\"", AppSession.Screen);
        }

        [Fact]
        public void RowsNewestFirstColouredAndFilteredByStatus()
        {
            using var app = new AppSession();
            AppSession.Login();
            AppHost.Tap("tabs", 1);
            // Each status and side pair has its own expected text colour, and the two Pending rows
            // differ only by side. The times cross a year boundary, so sorting must go by date and
            // not by string.
            var arrRows = new (string Status, string Side, string Time, int Colour)[]
            {
                ("Executed", "Buy", "31 Dec 2026 10:00:00", -16751616), ("Submitted", "Buy", "09 Jan 2027 10:00:00", -16777088),
                ("Cancelled", "Sell", "31 Dec 2026 09:00:00", -8355712), ("Rejected", "Buy", "01 Jan 2027 10:00:00", -8388608),
                ("Pending", "Buy", "31 Dec 2026 11:00:00", -16776961), ("Pending", "Sell", "02 Jan 2027 10:00:00", -65536),
                ("Placed", "Buy", "30 Dec 2026 10:00:00", -16777216), ("Updating", "Sell", "01 Jan 2027 09:00:00", -23296)
            };
            AppHost.Run(() =>
            {
                // Runs on the UI thread. Order numbers 100 to 107 and prices 60000 to 60007 follow
                // the array index, and the filter step below relies on that.
                for (int i = 0; i < arrRows.Length; i++)
                    clsStatic.cDictOrderBook[(ulong)(100 + i)] = new clsOrderEntryHolder() { OrderNo = (ulong)(100 + i), Symbol = "GOLD", Qty = 1, Price = 60000 + i, Status = arrRows[i].Status, BuyOrSell = arrRows[i].Side,
                        OrderType = "Limit", UpdateTime = arrRows[i].Time, SubmissionTime = arrRows[i].Time, ExpireDate = "", Remark = "", Reason = "" };
                // One change event is raised after all eight entries are in place, so a single
                // refresh must pick them all up.
                clsEventObjects.objEvent.RaiseOrderEntryChanged(100);
            });
            // Invariant culture parses the "dd MMM yyyy HH:mm:ss" text; for example, 09 Jan 2027
            // sorts first and 30 Dec 2026 sorts last.
            var arrNewestFirst = arrRows.OrderByDescending(r => DateTime.Parse(r.Time, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            AppSession.WaitFor(() => OrderUi.Cells("lstViewRows", "txtBhav7").SequenceEqual(arrNewestFirst.Select(r => r.Time)), "rows newest first");
            int[] arrColours = AppHost.Run(() =>
            {
                var l = (AdapterView)AppHost.FindView("lstViewRows");
                // Reads the rendered text colour of the status cell in each visible child, in
                // display order.
                return Enumerable.Range(0, l.ChildCount).Select(i => ((TextView)l.GetChildAt(i).FindViewById(AppHost.IdOf("txtBhav6"))).CurrentTextColor).ToArray();
            });
            Assert.Equal(arrNewestFirst.Select(r => r.Colour), arrColours);
            foreach (string sStatus in new[] { "Pending", "Executed", "Submitted", "Rejected", "Cancelled" })
            {
                AppHost.Menu(sStatus);
                // Builds the expected "price status" list from the seed; for Pending this gives
                // 60004 Pending and 60005 Pending. Placed and Updating have no filter here.
                OrderUi.WaitForOrders(arrRows.Select((r, i) => (60000 + i) + " " + r.Status).Where(c => c.EndsWith(" " + sStatus)).ToArray());
            }
            AppHost.Menu("All");
            // Choosing All must bring back all eight rows.
            AppSession.WaitFor(() => OrderUi.Cells("lstViewRows", "txtBhav6").Length == arrRows.Length, "all rows back");
        }
    }
}

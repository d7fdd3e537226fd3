/*
 * Tests the market watch, symbol info, order form, order and trade books and the net-position and
 * brokerage helpers against a ServerHost backend. OrderUi holds the shared UI steps: reading cell
 * texts out of list rows, adding symbols, switching trading on, placing a limit order and waiting
 * for the order rows to match. Tests check both what the lists show and the app's static stores in
 * clsStatic. ServerHost.Execute changes symbols, brokerage and trades from the server side while
 * the app runs. Restart tests reuse one data folder across two AppSession instances to check what
 * is saved.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Widget;
using BackEnd;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIA.APP.DataOperation;
using WELTEVIAGlobalObject;
using Xunit;

namespace WELTEVIA.Tests
{
    internal static class OrderUi
    {
        /// <summary>
        /// Reads one named TextView from each child row of a list on the UI thread. ChildCount
        /// covers only the rows the AdapterView currently has as children, so long lists may show
        /// only part.
        /// </summary>
        public static string[] Cells(string list, string cell) => AppHost.Run(() =>
        {
            var l = (AdapterView)AppHost.FindView(list);
            return Enumerable.Range(0, l.ChildCount).Select(i => ((TextView)l.GetChildAt(i).FindViewById(AppHost.IdOf(cell))).Text).ToArray();
        });

        /// <summary>
        /// Picks are positions in the Select Symbol list, confirmed together with the positive
        /// button.
        /// </summary>
        public static void AddSymbols(params int[] picks)
        {
            AppHost.Menu("action_addsymbol");
            AppSession.WaitForText("Select Symbol");
            foreach (int i in picks)
                AppHost.Pick(i);
            AppHost.Button("positive");
        }

        /// <summary>
        /// Logs in, turns the trading switch on and waits until the ask buttons show on screen, so
        /// orders can be placed.
        /// </summary>
        public static void LoginAndTradeGold()
        {
            AppSession.Login();
            AppHost.Check("swTradingSwitch");
            AppSession.WaitForText("btnAsk=");
        }

        /// <summary>
        /// Uses the ask button of the first watch row, so the order is a buy on that symbol; it
        /// waits until no dialog is open, meaning the form has closed.
        /// </summary>
        public static void PlaceLimit(string price)
        {
            AppHost.Tap("btnAsk", 0);
            AppHost.Type("txtOrderPrice", price);
            AppHost.Tap("btnOrderPlace");
            AppHost.Button("positive");
            AppSession.WaitFor(() => AppHost.OpenDialogs.Count == 0, "the order form to close");
        }

        /// <summary>
        /// Joins each row's price and status cells as "price status" and compares them, sorted,
        /// with the expected pairs, so row order does not matter. For example, "60000 Pending" must
        /// be the only row when one pair is given.
        /// </summary>
        public static void WaitForOrders(params string[] priceAndStatus) => AppSession.WaitFor(() =>
            Cells("lstViewRows", "txtBhav4").Zip(Cells("lstViewRows", "txtBhav6"), (p, s) => p + " " + s).OrderBy(c => c).SequenceEqual(priceAndStatus.OrderBy(c => c)),
            "orders " + string.Join(", ", priceAndStatus));
    }

    public class MarketWatchTests
    {
        [Fact]
        public void AddedSymbolGetsRowAndLiveTicks()
        {
            using var app = new AppSession();
            AppSession.Login();
            // Position 1 in the picker adds GOLDM, which goes to the end after the two symbols
            // already on the list.
            OrderUi.AddSymbols(1);
            Assert.Equal(new[] { "GOLD", "SILVER", "GOLDM" }, OrderUi.Cells("MarketWatchList", "txtSymbol"));
            // Waits until every row has a non-zero bid, then until the first row's time changes,
            // showing that ticks keep coming after the first one.
            AppSession.WaitFor(() => OrderUi.Cells("MarketWatchList", "txtBid").All(b => b != "0"), "first ticks");
            string sTime = OrderUi.Cells("MarketWatchList", "txtTime")[0];
            AppSession.WaitFor(() => OrderUi.Cells("MarketWatchList", "txtTime")[0] != sTime, "a later tick");
            Assert.DoesNotContain("High : 0", OrderUi.Cells("MarketWatchList", "txtHigh"));
        }

        [Fact]
        public void MovedSymbolsKeepTheirOrderAfterSaveAndRestart()
        {
            string sDir;
            using (var app = new AppSession())
            {
                sDir = app.DataDir;
                AppSession.Login();
                OrderUi.AddSymbols(1);
                AppHost.Menu("action_trademove");
                // Selects SILVER (position 1) and moves it up one place, ahead of GOLD.
                AppHost.Tap("listMovingSymbols", 1);
                AppHost.Tap("btnMoveUp");
                AppHost.Tap("btnMoveOk");
                AppSession.WaitFor(() => OrderUi.Cells("MarketWatchList", "txtSymbol").SequenceEqual(new[] { "SILVER", "GOLD", "GOLDM" }), "SILVER moved to the top");
                AppHost.Menu("action_tradesave");
                AppSession.WaitForText("Information successfully saved.");
                AppHost.Button("positive");
            }
            // A new app on the same data folder must load the saved order and subscribe again for
            // ticks.
            using var app2 = new AppSession(dataDir: sDir);
            AppSession.Login();
            Assert.Equal(new[] { "SILVER", "GOLD", "GOLDM" }, OrderUi.Cells("MarketWatchList", "txtSymbol"));
            AppSession.WaitFor(() => OrderUi.Cells("MarketWatchList", "txtBid").All(b => b != "0"), "ticks after the restart");
        }

        [Fact]
        public void UnreadableWorkspaceStartsEmptyAndSaveWritesItAnew()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "weltevia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(sDir, "files"));
            // An empty ws.xml cannot be read as a workspace, so the watch list must start with 0
            // rows rather than fail.
            File.WriteAllText(Path.Combine(sDir, "files", "ws.xml"), "");
            using var app = new AppSession(dataDir: sDir);
            AppSession.Login();
            AppSession.WaitForText("MarketWatchList ListView (0 rows)");
            OrderUi.AddSymbols(1);
            AppSession.WaitFor(() => OrderUi.Cells("MarketWatchList", "txtSymbol").SequenceEqual(new[] { "GOLDM" }), "GOLDM added");
            AppHost.Menu("action_tradesave");
            AppSession.WaitForText("Information successfully saved.");
            // Saving replaces the unreadable file with one that lists the added symbol.
            Assert.Contains("Name=\"GOLDM\"", File.ReadAllText(Path.Combine(sDir, "files", "ws.xml")));
        }

        [Fact]
        public void SymbolInfoShowsLotAndBrokerage()
        {
            using var app = new AppSession();
            AppSession.Login();
            AppHost.Menu("action_symbolinfo");
            AppHost.Tap("txtInfoSymbol");
            // Position 3 in the symbol picker is SILVER.
            AppHost.Pick(3);
            AppSession.WaitForText("Symbol : SILVER");
            Assert.Contains("\"Max Lot : 5\"", AppSession.Screen);
            Assert.Contains("\"Lot : 30 KG, price per 1 KG\"", AppSession.Screen);
            Assert.Contains("\"Brokerage : Buy 0.02, Sell 0.02 (Percent)\"", AppSession.Screen);
            // A brokerage change on the server must update the open info screen without reopening
            // it.
            ServerHost.Execute("brokerage 2 P P,B,0.05");
            AppSession.WaitForText("Brokerage : Buy 0.05, Sell 0.05 (Percent)");
            // GUINEA is removed from both local stores first, so the server's symbol update must
            // add it back to both with its new MaxLotSize.
            clsStatic.cDictSpotSymbolNew.TryRemove(5, out _);
            clsStatic.cDictSpotSymbol.TryRemove("GUINEA", out _);
            ServerHost.Execute("symbol 5 MaxLotSize=40");
            AppSession.WaitFor(() => clsStatic.cDictSpotSymbol.TryGetValue("GUINEA", out var s) && s.MaxLotSize == 40 && clsStatic.cDictSpotSymbolNew.ContainsKey(5), "GUINEA added");
        }

        [Fact]
        public void MarketBuyFromAskEndsInTradeBookUntilServerDeletesIt()
        {
            using var app = new AppSession();
            OrderUi.LoginAndTradeGold();
            AppHost.Tap("btnAsk", 0);
            AppSession.WaitForText("\"Buy GOLD\"");
            AppHost.Tap("rbOrderMarket");
            AppHost.Tap("btnOrderPlace");
            AppSession.WaitForText("Buy 1 lot(s) GOLD @ Market");
            AppHost.Button("positive");
            // Tab 2 is the trade book, where the filled market buy shows as a GOLD row.
            AppHost.Tap("tabs", 2);
            AppSession.WaitFor(() => OrderUi.Cells("lstViewRows", "txtBhav1").SequenceEqual(new[] { "GOLD" }), "the trade");
            Assert.Equal("Buy", OrderUi.Cells("lstViewRows", "txtBhav2")[0]);
            Assert.Equal("25", OrderUi.Cells("lstViewRows", "txtBhav9")[0]);
            string sOrderNo = OrderUi.Cells("lstViewRows", "txtBhav11")[0];
            // The server deletes the trade by its order number, and the app must drop the row,
            // keep the order book empty and zero GOLD's buy quantity and value for today.
            Assert.StartsWith("deleted order " + sOrderNo, ServerHost.Execute("trade delete " + sOrderNo));
            AppSession.WaitFor(() => OrderUi.Cells("lstViewRows", "txtBhav1").Length == 0, "the trade to go");
            Assert.Empty(clsStatic.cDictOrderBook);
            AppSession.WaitFor(() => clsStatic.cDictNetPositionToday.TryGetValue("GOLD", out var p) && p.BuyQty == 0 && p.BuyValue == 0, "GOLD's Today position to empty");
        }

        [Fact]
        public void ModifiedPendingLimitShowsNewPrice()
        {
            using var app = new AppSession();
            OrderUi.LoginAndTradeGold();
            OrderUi.PlaceLimit("60000");
            AppHost.Tap("tabs", 1);
            OrderUi.WaitForOrders("60000 Pending");
            // Long-press on the pending row opens its menu, and Modify opens the form filled with
            // the current price.
            AppHost.LongPress("lstViewRows", 0);
            AppHost.Menu("Modify Order");
            AppSession.WaitForText("txtOrderPrice EditText \"60000\"");
            AppHost.Type("txtOrderPrice", "60010");
            AppHost.Type("txtOrderQty", "2");
            AppHost.Tap("btnOrderPlace");
            AppSession.WaitForText("to 2 lot(s) @ 60010?");
            AppHost.Button("positive");
            OrderUi.WaitForOrders("60010 Pending");
            Assert.Equal("2", OrderUi.Cells("lstViewRows", "txtBhav3")[0]);
            // Both the list and the server's order line must show the new quantity and price.
            Assert.Contains("B 2 x 1 L@60010 P", ServerHost.Execute("orders 1001"));
        }

        [Fact]
        public void OrderFormRefusesQuantityOverMaxLotAndPriceOffStep()
        {
            using var app = new AppSession();
            OrderUi.LoginAndTradeGold();
            AppHost.Tap("btnAsk", 0);
            // 11 lots is over GOLD's limit of 10, and 60000.5 is off the 1-rupee step; each submit
            // shows only the current error.
            AppHost.Type("txtOrderQty", "11");
            AppHost.Type("txtOrderPrice", "60000");
            AppHost.Tap("btnOrderPlace");
            Assert.Contains("\"11\" error \"Quantity must be 1 to 10 lot(s).\"", AppSession.Screen);
            AppHost.Type("txtOrderQty", "10");
            AppHost.Type("txtOrderPrice", "60000.5");
            AppHost.Tap("btnOrderPlace");
            Assert.Contains("\"60000.5\" error \"Price must be in steps of 1.\"", AppSession.Screen);
            Assert.DoesNotContain("error \"Quantity", AppSession.Screen);
            // The form stays open and the order book stays empty, so neither refused submit sent
            // an order.
            Assert.Single(AppHost.OpenDialogs);
            Assert.Empty(clsStatic.cDictOrderBook);
        }

        [Fact]
        public void LotValueAndBrokerageByClientType()
        {
            using var app = new AppSession();
            AppSession.Login();
            // Value is lots × price × a factor from the symbol's lot description: 2 × 72000 × 100
            // = 14400000 for GOLD, 1 × 85000 × 30 = 2550000 for SILVER (30 KG lot, price per 1
            // KG), 3 × 72000 × 10 = 2160000 for GOLDM. Zero lots gives 0.
            Assert.Equal(14400000, clsNetPositionManager.CalculateLotValue(2, 72000, clsNetPositionManager.GetLotDescriptionBySymbol("GOLD")));
            Assert.Equal(2550000, clsNetPositionManager.CalculateLotValue(1, 85000, clsNetPositionManager.GetLotDescriptionBySymbol("SILVER")));
            Assert.Equal(2160000, clsNetPositionManager.CalculateLotValue(3, 72000, clsNetPositionManager.GetLotDescriptionBySymbol("GOLDM")));
            Assert.Equal(0, clsNetPositionManager.CalculateLotValue(0, 72000, clsNetPositionManager.GetLotDescriptionBySymbol("GOLD")));

            // Rounds to six decimals so floating-point noise cannot break the string compare.
            string Brokerage(clsSpotSymbolHolder s)
            {
                clsBrokerageCalc.GetBrokerageDisplay(s, out double dBuy, out double dSell, out string sType);
                return System.Math.Round(dBuy, 6) + "/" + System.Math.Round(dSell, 6) + " " + sType;
            }
            clsSpotSymbolHolder objSilver = clsStatic.cDictSpotSymbol["SILVER"];
            Assert.Equal("25/25 Lot", Brokerage(clsStatic.cDictSpotSymbol["GOLD"]));
            Assert.Equal("0.02/0.02 Percent", Brokerage(objSilver));
            Assert.Equal("7/6 Lot", Brokerage(clsStatic.cDictSpotSymbol["GOLDM"]));
            // Hand-built holders show how the client brokerage type and EffectiveBrokerage
            // combine: results can differ from the client's own value, and an unknown effective
            // type gives zeros and an empty type name.
            Assert.Equal("0.03/0.03 Percent", Brokerage(new clsSpotSymbolHolder() { Symbol = "SILVER", BrokerageTypeOfClient = 'P', BrokerageValueOfClient = 0.01, EffectiveBrokerage = 'L' }));
            Assert.Equal("0/0 Default", Brokerage(new clsSpotSymbolHolder() { Symbol = "SILVER", BrokerageTypeOfClient = 'L', BrokerageValueOfClient = 1, EffectiveBrokerage = 'P' }));
            Assert.Equal("0/0 ", Brokerage(new clsSpotSymbolHolder() { Symbol = "GOLD", BrokerageTypeOfClient = 'D', EffectiveBrokerage = 'X' }));
        }
    }
}

/*
 * Covers the positions screen (tab 3) and the surveillance screen (tab 4) through the live app,
 * and checks the net-position and surveillance calculations directly. The live tests value a GOLD
 * buy at the symbol's bid and wait for ticks to move the figures. The direct tests seed the shared
 * static dictionaries with a TST symbol and lot descriptions, call the managers, and compare the
 * results with worked numbers. SettingsTests reuses MarketBuy.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Android.App;
using Android.Widget;
using BackEnd;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIACommonLIB.DataHolder;
using WELTEVIACommonLIB.Network;
using WELTEVIAStruct;
using Xunit;

namespace WELTEVIA.Tests
{
    public class PositionTests
    {
        static void WaitForGold() => AppSession.WaitForText("txtSymbol=\"GOLD\"");

        /// <summary>
        /// Switches trading on only if the ask button is not already showing, so it can be called
        /// more than once in a session. It records the trade book size first and returns once a new
        /// trade arrives. With confirm false no dialog button is pressed, so a confirmation dialog
        /// would leave the wait to time out.
        /// </summary>
        internal static void MarketBuy(bool confirm = true)
        {
            if (!AppSession.Screen.Contains("btnAsk="))
            {
                WaitForGold();
                AppHost.Check("swTradingSwitch");
            }
            int iTrades = clsStatic.cDictTradeBook.Count;
            AppSession.WaitForText("btnAsk=");
            AppHost.Tap("btnAsk", 0);
            AppHost.Tap("rbOrderMarket");
            AppHost.Type("txtOrderQty", "1");
            AppHost.Tap("btnOrderPlace");
            if (confirm)
                AppHost.Button("positive");
            AppSession.WaitFor(() => clsStatic.cDictTradeBook.Count > iTrades, "the trade");
        }

        /// <summary>
        /// Returns null when FindView throws ArgumentException for a missing view, so callers can
        /// poll before the row exists.
        /// </summary>
        static string Cell(string id)
        {
            try
            {
                return ((TextView)AppHost.FindView(id, 0)).Text;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        static double Num(string id) => double.Parse(Cell(id));

        static int Rows() => ((ListView)AppHost.FindView("lstViewRows")).Count;

        /// <summary>
        /// True only when the list holds one GOLD row with quantity 1, a price equal to the bid of
        /// symbol ID 1, a value of price × 100, and txtBhav13 equal to value plus txtBhav9. Once
        /// the row checks pass, the value is written to mtm whether or not the price checks hold.
        /// </summary>
        static bool GoldRowByRule(ref double mtm)
        {
            if (Rows() != 1 || Cell("txtBhav0") != "GOLD" || Cell("txtBhav8") != "1")
                return false;
            double price = Num("txtBhav11"), value = Num("txtBhav12");
            bool ok = price == double.Parse(clsStatic.cDictSymbolWithLiveRate[1].BidPrice) && Math.Abs(value - price * 100) < 0.01
                && Math.Abs(Num("txtBhav13") - (value + Num("txtBhav9"))) < 0.01;
            mtm = value;
            return ok;
        }

        [Fact]
        public void MarketBuyShowsTodayWithMtmFollowingTicksAndAllDaysAddsPreviousDays()
        {
            using var app = new AppSession();
            AppSession.Login();
            MarketBuy();
            AppHost.Tap("tabs", 3);
            double mtm = 0;
            AppSession.WaitFor(() => GoldRowByRule(ref mtm), "GOLD 1 valued at the bid");
            double last = mtm;
            // The second wait needs a new value, so it passes only after a tick changes the
            // figures.
            AppSession.WaitFor(() => GoldRowByRule(ref mtm) && mtm != last, "the MTM to move with a tick");
            AppHost.Menu("mnu_alldays");
            // All days adds a SILVER row with quantity 3, which makes two rows.
            AppSession.WaitFor(() => Rows() == 2 && AppSession.Screen.Contains("txtBhav0=\"SILVER\"") && AppSession.Screen.Contains("txtBhav8=\"3\""), "all days rows");
        }

        [Fact]
        public void HiddenColumnStaysHiddenAfterSaveAndRestart()
        {
            string sDir;
            using (var app = new AppSession())
            {
                sDir = app.DataDir;
                AppSession.Login();
                AppHost.Tap("tabs", 3);
                AppSession.WaitForText("txtBhav1 TextView \"Name\"");
                AppHost.Menu("mnu_column");
                // Item 1 is the Name column, which the next wait confirms when its header
                // disappears.
                AppHost.Pick(1);
                AppHost.Button("positive");
                AppSession.WaitFor(() => !AppSession.Screen.Contains("txtBhav1 TextView"), "the Name column to hide");
                AppHost.Menu("mnu_save");
                AppSession.WaitForText("Information successfully saved.");
                AppHost.Button("positive");
            }
            // Restarting on the same data directory checks the saved layout, and the BuyQty header
            // wait makes sure the grid is drawn first.
            using (var app = new AppSession(dataDir: sDir))
            {
                AppSession.Login();
                AppHost.Tap("tabs", 3);
                AppSession.WaitForText("txtBhav2 TextView \"BuyQty\"");
                Assert.DoesNotContain("txtBhav1 TextView", AppSession.Screen);
            }
        }

        [Fact]
        public void SurveillanceShowsServerBalanceAndMarginLimitFollowsMtm()
        {
            using var app = new AppSession();
            AppSession.Login();
            // Reads the balance from the server's users listing: it takes the line for account
            // 1001 and the text after "balance=" up to the next space.
            double balance = double.Parse(ServerHost.Execute("users").Split('\n').First(l => l.StartsWith("1001 ")).Split("balance=")[1].Split(' ')[0]);
            WaitForGold();
            AppHost.Tap("tabs", 4);
            double mtm = 0, last = double.NaN;
            // Matches a single row for account 1001 that shows the server balance, with txtBhav3
            // equal to balance + MTM − total brokerage. Because last starts as NaN, the first
            // match accepts any MTM; the second needs the MTM to change.
            Func<bool> byRule = () =>
            {
                if (Rows() != 1 || Cell("txtBhav0") != "1001" || Num("txtBhav2") != balance)
                    return false;
                mtm = Num("txtBhav6");
                return mtm != last && Math.Abs(Num("txtBhav3") - (balance + mtm - clsStatic.cDictNetPositionAll.Values.Sum(c => c.Brokerage))) < 0.01;
            };
            AppSession.WaitFor(byRule, "the balance and margin limit");
            last = mtm;
            AppSession.WaitFor(byRule, "the margin limit to follow the MTM");
        }

        /// <summary>
        /// Wraps one TST position in a new dictionary, revalues it with LiveRateNetPosition, and
        /// returns the same holder it updated.
        /// </summary>
        static clsNetPositionHolder Revalue(int netQty, double netValue, double mtmVPos = 0, double mtmPAndL = 0)
        {
            var cDict = new ConcurrentDictionary<string, clsNetPositionHolder>();
            var objNet = new clsNetPositionHolder() { Symbol = "TST", NetQty = netQty, NetValue = netValue, MTMVPos = mtmVPos, MTMPAndL = mtmPAndL };
            cDict["TST"] = objNet;
            clsNetPositionManager.LiveRateNetPosition("TST", cDict, false);
            return objNet;
        }

        /// <summary>
        /// Seeds TST with bid 100 and ask 102, sets KG to 1000 and GM to 1, and replaces the TST
        /// lot descriptions with ones that start the given number of days from today.
        /// </summary>
        static void Market(params (int days, short size, string unit, short quo, string quoUnit)[] lots)
        {
            MySystemTime.DateTime = DateTime.Now;
            clsStatic.cDictSpotSymbol["TST"] = new clsSpotSymbolHolder() { SymbolID = 901, Symbol = "TST" };
            clsStatic.cDictSymbolWithLiveRate[901] = new clsLiveRateHolder() { SymbolID = 901, Symbol = "TST", BidPrice = "100", AskPrice = "102" };
            clsStatic.cDictMeasurementUnit["KG"] = new clsMeasurementUnit() { Unit = "KG", Value = 1000 };
            clsStatic.cDictMeasurementUnit["GM"] = new clsMeasurementUnit() { Unit = "GM", Value = 1 };
            clsStatic.lstLotDesc.RemoveAll(l => l.Symbol == "TST");
            foreach (var l in lots)
                clsStatic.lstLotDesc.Add(new clsLotDescription() { Symbol = "TST", StartDate = DateTime.Today.AddDays(l.days), LotSize = l.size, LotSizeUnit = l.unit, PriceQuo = l.quo, PriceQuoUnit = l.quoUnit });
        }

        [Fact]
        public void MtmValuesLongAtBidShortAtAskAndFlatAtNetValue()
        {
            // A lot of 1 KG priced per 10 GM gives a multiplier of 1000/10 = 100. Long 2 at the
            // bid: 2 × 100 × 100 = 20000, and P&L is 20000 + (−19000) = 1000. Short 3 at the ask:
            // −3 × 102 × 100 = −30600, and P&L is −30600 + 31000 = 400. Flat: no price, and P&L is
            // the net value 250.
            Market((-10, 1, "KG", 10, "GM"));
            var objLong = Revalue(2, -19000);
            Assert.Equal((100.0, 20000.0, 1000.0), (objLong.MarketPrice, objLong.MTMVPos, objLong.MTMPAndL));
            var objShort = Revalue(-3, 31000);
            Assert.Equal((102.0, -30600.0, 400.0), (objShort.MarketPrice, objShort.MTMVPos, objShort.MTMPAndL));
            var objFlat = Revalue(0, 250);
            Assert.Equal((0.0, 0.0, 250.0), (objFlat.MarketPrice, objFlat.MTMVPos, objFlat.MTMPAndL));
        }

        [Fact]
        public void LotDescriptionInForceIsTheLatestStartedOneAndWithoutOneValuesStay()
        {
            // The only lot starts tomorrow, so none is in force and the preset 5 and 7 stay
            // unchanged.
            Market((1, 1, "KG", 10, "GM"));
            var objNet = Revalue(2, -19000, 5, 7);
            Assert.Equal((5.0, 7.0), (objNet.MTMVPos, objNet.MTMPAndL));
            // Of the three lots, yesterday's (5 KG per 1 KG, multiplier 5) is the latest one
            // already started, and tomorrow's is ignored. So 2 × 100 × 5 = 1000, and P&L is 1000 −
            // 900 = 100.
            Market((-10, 1, "KG", 10, "GM"), (-1, 5, "KG", 1, "KG"), (1, 100, "GM", 10, "GM"));
            objNet = Revalue(2, -900);
            Assert.Equal((1000.0, 100.0), (objNet.MTMVPos, objNet.MTMPAndL));
        }

        [Fact]
        public void MarginLimitIsBalancePlusMtmLessBrokerageAndMtmLimitItsPercent()
        {
            clsStatic.objLogonResponseClient = new StructureDataType.LogonResponseClient() { fMTMLimit = 20, sName = "Tester" };
            int iRaised = 0;
            // Creates the event object only if none exists yet, and removes the handler in finally
            // so later tests see no extra subscriber.
            clsEventObjects.objEvent ??= new clsEvents();
            clsEvents.DelUpdateSurvellance handler = () => iRaised++;
            clsEventObjects.objEvent.OnUpdateSurvellance += handler;
            try
            {
                // First case: 10000 + 600.004 − 100 − 50 brokerage = 10450.004, expected as 10450,
                // and the MTM limit is 20% of that, 2090. Second case: 1000 − 1200 − 300 − 50 =
                // −550, with a limit of −110.
                foreach (var (balance, mtmA, mtmB, margin, mtmLimit) in new[] { (10000.0, 600.004, -100.0, 10450.0, 2090.0), (1000.0, -1200.0, -300.0, -550.0, -110.0) })
                {
                    clsStatic.lstSurveillance.Clear();
                    clsStatic.lstSurveillance.Add(new clsSurveillanceHolder() { CurrentBalance = balance });
                    clsStatic.cDictNetPositionAll.Clear();
                    clsStatic.cDictNetPositionAll["A"] = new clsNetPositionHolder() { Symbol = "A", MTMPAndL = mtmA, Brokerage = 30 };
                    clsStatic.cDictNetPositionAll["B"] = new clsNetPositionHolder() { Symbol = "B", MTMPAndL = mtmB, Brokerage = 20 };
                    clsSurvielanceManager.UpdateSurvielance();
                    var s = clsStatic.lstSurveillance[0];
                    Assert.Equal((margin, Math.Round(mtmA + mtmB, 2), mtmLimit, "Tester"), (s.MarginLimit, s.MTMPAndL, s.MTMLimit, s.Name));
                }
                // Expects one surveillance update event for each call.
                Assert.Equal(2, iRaised);
            }
            finally
            {
                clsEventObjects.objEvent.OnUpdateSurvellance -= handler;
                clsStatic.cDictNetPositionAll.Clear();
                clsStatic.lstSurveillance.Clear();
            }
        }

        [Fact]
        public void PriceFormatRoundsToAtMostTwoDecimals()
        {
            // The inputs include an int, a string and a float; 0.004 rounds to 0, and the float
            // 10450.004f rounds to 10450.
            foreach (var (value, expected) in new (object, double)[] { (12.346, 12.35), (7, 7), (0, 0), (-3.456, -3.46), ("2.5", 2.5), (1234567.891, 1234567.89), (0.004, 0), (10450.004f, 10450) })
                Assert.Equal(expected, clsNetPositionManager.PriceFormat(value));
        }
    }
}

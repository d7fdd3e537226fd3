// Stand-in for the maker's back-end: the host that starts and stops every listener, its data and its log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using WELTEVIACommonLIB;
using WELTEVIACommonLIB.Network;
using WELTEVIAGlobalObject.Network;

namespace BackEnd
{
    public static class ServerHost
    {
        internal static readonly object Sync = new object();
        static readonly object objHostLock = new object();
        static bool bStarted;
        internal static ServerData Data;
        internal static bool LogTicks;

        public static string MailDir { get; private set; }

        public static void Start(string dataFile = null, string mailDir = null)
        {
            lock (objHostLock)
            {
                if (bStarted)
                    Stop();
                string sFile = dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json");
                Data = JsonSerializer.Deserialize<ServerData>(File.ReadAllBytes(sFile), new JsonSerializerOptions() { PropertyNameCaseInsensitive = true, IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
                Data.Prepare();
                MailDir = Path.GetFullPath(mailDir ?? Path.Combine(Path.GetTempPath(), "weltevia-mail"));
                Directory.CreateDirectory(MailDir);
                Log("data " + sFile + ": " + Data.Users.Count + " users, " + Data.Symbols.Count + " symbols");
                bStarted = true;
                try
                {
                    Trading.Start();
                    Web.Start();
                }
                catch
                {
                    Stop();
                    throw;
                }
            }
        }

        public static void Stop()
        {
            lock (objHostLock)
            {
                Web.Stop();
                Trading.Stop();
                if (bStarted)
                    Log("stopped");
                bStarted = false;
            }
        }

        public static string Execute(string commandLine)
        {
            lock (Sync)
            {
                try
                {
                    return Admin.Execute(commandLine.Trim());
                }
                catch (Exception ex)
                {
                    return "error: " + ex.Message;
                }
            }
        }

        public static void DropConnections()
        {
            Trading.DropAll();
        }

        internal static void Log(string text)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + text);
        }

        internal static DateTime Day(string text)
        {
            if (text.StartsWith("+") || text.StartsWith("-"))
                return DateTime.Today.AddDays(int.Parse(text, CultureInfo.InvariantCulture));
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        internal static uint Sec(DateTime dt) => clsLIBFunction.DateTimeToSecond(dt);

        internal static uint Now() => Sec(DateTime.Now);

        internal static double R(double value) => Math.Round(value, 2);
    }

    public class ServerData
    {
        public int AppVersion;
        public bool MarketOpen;
        public List<string> DataServers = new List<string>();
        public List<UserData> Users = new List<UserData>();
        public List<clsMeasurementUnit> Units = new List<clsMeasurementUnit>();
        public List<SymbolData> Symbols = new List<SymbolData>();
        public List<SessionData> Sessions = new List<SessionData>();
        public List<clsErrorCode> ErrorCodes = new List<clsErrorCode>();
        public List<NewsCategory> NewsCategories = new List<NewsCategory>();
        public List<NewsData> News = new List<NewsData>();
        public Dictionary<string, string> Contact = new Dictionary<string, string>();
        public List<PublicSymbol> PublicSymbols = new List<PublicSymbol>();
        public string Announcement = "";
        public List<string> Headlines = new List<string>();
        [JsonIgnore] public List<clsNews> NewsItems;
        [JsonIgnore] public string HeadlinesDate;

        internal void Prepare()
        {
            foreach (SymbolData s in Symbols)
            {
                if (s.Sessions == null)
                    s.Sessions = Sessions.Select(x => new SessionData() { Day = x.Day, IsStarted = x.IsStarted, StartTime = x.StartTime, EndTime = x.EndTime }).ToList();
                s.Last = s.Open = s.High = s.Low = s.StartPrice;
                s.Bid = s.Last - s.IncDec;
                s.Ask = s.Last + s.IncDec;
            }
            NewsItems = News.Select(n => new clsNews() { NewsID = n.NewsID, CategoryID = n.CategoryID, Title = n.Title, Body = n.Body, IsFlash = n.IsFlash, Time = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(ServerHost.Day(n.Time).AddHours(10)) }).ToList();
            HeadlinesDate = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(DateTime.Now);
        }

        internal UserData User(uint id) => Users.Find(u => u.UserID == id);

        internal SymbolData Symbol(uint id) => Symbols.Find(s => s.SymbolID == id);

        internal double UnitValue(string unit)
        {
            clsMeasurementUnit objUnit = Units.Find(u => u.Unit == unit);
            return objUnit == null ? 1.0 : objUnit.Value;
        }
    }

    public class UserData
    {
        public uint UserID;
        public string Password = "", AdminID = "", Name = "", Mobile = "", ExpiryDate = "+365", BlockMessage = "";
        public double Balance;
        public float MTMLimit;
        public bool Blocked, ResetPassword, TradeHistory, News, Chart;
        public bool[] AlertAllowed = new bool[3], AlertOn = new bool[3];
        public List<SeedTrade> Trades = new List<SeedTrade>();
        [JsonIgnore] public string AccessKey;

        internal int DaysLeft() => (ServerHost.Day(ExpiryDate).Date - DateTime.Today).Days;
    }

    public class SeedTrade
    {
        public uint SymbolID;
        public char BuyOrSell;
        public int Qty;
        public double Price;
        public string Day = "-1";
    }

    public class SymbolData
    {
        public uint SymbolID;
        public string Symbol, Desc, ExpireDate = "+180";
        public short ValueDate, MaxLotSize;
        public char DateApply = 'N', MarginApply = 'L', MarginTypeOfClient = 'D', BrokerageTypeOfClient = 'D', EffectiveBrokerage = 'L';
        public double IncDec = 1, MarginLot, MarginPercent, DPR, IPR, MarginValueOfClient, BrokerageValueOfClient, StartPrice, Close;
        public bool ReadOnly;
        public List<LotData> Lots = new List<LotData>();
        public List<BrokerageRow> Brokerage = new List<BrokerageRow>();
        public List<SessionData> Sessions;
        [JsonIgnore] public double Bid, Ask, Last, Open, High, Low;

        internal double Factor()
        {
            LotData l = Lots.Where(x => ServerHost.Day(x.StartDate) <= DateTime.Today).OrderByDescending(x => ServerHost.Day(x.StartDate)).FirstOrDefault();
            return l == null ? 1.0 : l.LotSize * ServerHost.Data.UnitValue(l.LotSizeUnit) / (l.PriceQuo * ServerHost.Data.UnitValue(l.PriceQuoUnit));
        }
    }

    public class LotData
    {
        public string StartDate, LotSizeUnit, PriceQuoUnit;
        public short LotSize, PriceQuo;
    }

    public class BrokerageRow
    {
        public char BrokerageType, TradeType;
        public string StartDate;
        public double Amount;
    }

    public class SessionData
    {
        public short Day;
        public bool IsStarted;
        public string StartTime, EndTime;
    }

    public class NewsCategory
    {
        public uint CategoryID;
        public string Name;
    }

    public class NewsData
    {
        public uint NewsID, CategoryID;
        public string Title, Body, Time = "+0";
        public bool IsFlash;
    }

    public class PublicSymbol
    {
        public string Name, Lot;
        public uint SymbolID;
    }
}

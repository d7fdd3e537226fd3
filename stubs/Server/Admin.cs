// Stand-in for the maker's back-end: the admin console's commands (market, news, symbol changes, trade edits, kills).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using WELTEVIACommonLIB;
using WELTEVIACommonLIB.Network;
using WELTEVIAGlobalObject.Network;
using WELTEVIAStruct;
using static WELTEVIAStruct.StructureDataType;

namespace BackEnd
{
    internal static class Admin
    {
        const string Help = @"commands:
  market open|close                               market status to every app (141/142)
  news <categoryID> flash|normal <title> | <body> add a news item and send it (1026)
  flash <text>                                    flash message to every app (166)
  symbol <id> Key=value ...                       symbol info (10009); keys Symbol Desc ValueDate MaxLotSize ExpireDate DateApply
                                                  MarginApply IncDec MarginLot MarginPercent DPR IPR, Lot=<size>,<unit>,<quote>,<unit>[,<start>],
                                                  Session=<day 0-6>,<0|1>,<HH:mm:ss>,<HH:mm:ss>
  brokerage <id> <L|P> <L|P>,<B|S>,<amount>[,<start>] ...  effective type and the new rows (10011)
  trade edit <orderNo> <qty> <price> [remark] | trade delete <orderNo>   (147/148)
  alert <userID> email|sms|voice on|off           alert permission (145)
  kill <userID> | dual <userID> | closed          kill app (146), dual login (139), server closed to every app (140)
  version <n>                                     app version sent at logon (3 = the app's own)
  users | orders [userID] | ticks on|off          users, orders with their trades; log live-rate ticks";

        static ServerData Data => ServerHost.Data;

        internal static string Execute(string line)
        {
            string[] arr = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (arr.Length == 0)
                return "";
            ServerHost.Log("console: " + line);
            string sRest = arr.Length > 1 ? line.Substring(line.IndexOf(arr[1], arr[0].Length, StringComparison.Ordinal)) : "";
            switch (arr[0].ToLowerInvariant())
            {
                case "help":
                    return Help;
                case "market":
                    Data.MarketOpen = arr[1] == "open";
                    Trading.ToAll(Trading.Header(Data.MarketOpen ? enumMessageCode.MarketOpen : enumMessageCode.MarketClosed), "market " + arr[1]);
                    return "market " + (Data.MarketOpen ? "open" : "closed");
                case "news":
                    return News(uint.Parse(arr[1]), arr[2] == "flash", sRest.Substring(sRest.IndexOf(arr[2], arr[1].Length, StringComparison.Ordinal) + arr[2].Length));
                case "flash":
                    Trading.ToAll(Trading.Json(enumMessageCode.FlashMessage, new List<clsMessage>() { new clsMessage() { Body = sRest } }), sRest);
                    return "flash message sent";
                case "symbol":
                    return Symbol(Sym(arr[1]), sRest.Substring(arr[1].Length).Trim());
                case "brokerage":
                    return Brokerage(Sym(arr[1]), char.ToUpperInvariant(arr[2][0]), arr.Skip(3).ToArray());
                case "trade":
                    return EditTrade(arr[1] == "delete", ulong.Parse(arr[2]), arr);
                case "alert":
                    return Alert(User(arr[1]), arr[2].ToLowerInvariant(), arr[3] == "on");
                case "kill":
                    return Notify(User(arr[1]), SendMessageType.BroadcastKillApp);
                case "dual":
                    return Notify(User(arr[1]), SendMessageType.Dual_Login);
                case "closed":
                    Trading.ToAll(Trading.Header(enumMessageCode.ServerClosed), "server closed");
                    return "server closed sent";
                case "version":
                    Data.AppVersion = int.Parse(arr[1]);
                    return "app version " + Data.AppVersion;
                case "ticks":
                    ServerHost.LogTicks = arr[1] == "on";
                    return "tick logging " + arr[1];
                case "users":
                    return string.Join(Environment.NewLine, Data.Users.Select(u => u.UserID + " " + u.Name + " password=" + u.Password + " admin=" + u.AdminID + " mobile=" + u.Mobile
                        + " balance=" + u.Balance + " daysLeft=" + u.DaysLeft() + (u.Blocked ? " blocked" : "") + (u.ResetPassword ? " reset-password" : "")
                        + " online=" + Trading.Clients.Count(c => c.User == u)));
                case "orders":
                    UserData objUser = arr.Length > 1 ? User(arr[1]) : null;
                    return string.Join(Environment.NewLine, Trading.Orders.Where(o => objUser == null || o.User == objUser).Select(o => o.User.UserID + " " + o));
                default:
                    return "unknown command, see help";
            }
        }

        static UserData User(string id) => Data.User(uint.Parse(id)) ?? throw new ArgumentException("unknown user " + id);

        static SymbolData Sym(string id) => Data.Symbol(uint.Parse(id)) ?? throw new ArgumentException("unknown symbol " + id);

        static string News(uint category, bool flash, string text)
        {
            string[] arr = text.Split('|', 2);
            clsNews objNews = new clsNews()
            {
                NewsID = Data.NewsItems.Select(n => n.NewsID).DefaultIfEmpty(0u).Max() + 1, CategoryID = category, Title = arr[0].Trim(),
                Body = arr.Length > 1 ? arr[1].Trim() : "", IsFlash = flash, Time = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(DateTime.Now)
            };
            Data.NewsItems.Add(objNews);
            Trading.ToAll(Trading.Json(enumMessageCode.NewsDownload, new List<clsNews>() { objNews }), "news " + objNews.NewsID + (flash ? " (flash) " : " ") + objNews.Title);
            return "news " + objNews.NewsID + " added";
        }

        static string Symbol(SymbolData s, string pairs)
        {
            foreach (Match m in Regex.Matches(pairs, @"(\w+)=(.*?)(?=\s+\w+=|$)"))
            {
                string v = m.Groups[2].Value.Trim();
                string[] p = v.Split(',');
                switch (m.Groups[1].Value.ToLowerInvariant())
                {
                    case "symbol": s.Symbol = v; break;
                    case "desc": s.Desc = v; break;
                    case "valuedate": s.ValueDate = short.Parse(v); break;
                    case "maxlotsize": s.MaxLotSize = short.Parse(v); break;
                    case "expiredate": ServerHost.Day(v); s.ExpireDate = v; break;
                    case "dateapply": s.DateApply = v[0]; break;
                    case "marginapply": s.MarginApply = v[0]; break;
                    case "incdec": s.IncDec = D(v); break;
                    case "marginlot": s.MarginLot = D(v); break;
                    case "marginpercent": s.MarginPercent = D(v); break;
                    case "dpr": s.DPR = D(v); break;
                    case "ipr": s.IPR = D(v); break;
                    case "lot":
                        string sStart = p.Length > 4 ? p[4] : DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        s.Lots.RemoveAll(l => ServerHost.Day(l.StartDate) == ServerHost.Day(sStart));
                        s.Lots.Add(new LotData() { LotSize = short.Parse(p[0]), LotSizeUnit = p[1], PriceQuo = short.Parse(p[2]), PriceQuoUnit = p[3], StartDate = sStart });
                        break;
                    case "session":
                        s.Sessions.RemoveAll(x => x.Day == short.Parse(p[0]));
                        s.Sessions.Add(new SessionData() { Day = short.Parse(p[0]), IsStarted = p[1] == "1", StartTime = p[2], EndTime = p[3] });
                        s.Sessions.Sort((a, b) => a.Day.CompareTo(b.Day));
                        break;
                    default:
                        return "unknown key " + m.Groups[1].Value;
                }
            }
            AddChangeSpotSymbol objFixed = new AddChangeSpotSymbol()
            {
                iSymbolID = s.SymbolID, sSymbol = s.Symbol, sDesc = s.Desc, shValueDate = s.ValueDate, shMaxLotSize = s.MaxLotSize, iExpireDate = ServerHost.Sec(ServerHost.Day(s.ExpireDate)),
                cDateApply = s.DateApply, cMarginApply = s.MarginApply, fIncDec = (float)s.IncDec, fMarginLot = (float)s.MarginLot, fMarginPercent = (float)s.MarginPercent,
                fDPR = (float)s.DPR, fIPR = (float)s.IPR
            };
            objFixed.structMessageHeader.shMessageCode = (ushort)enumMessageCode.SymbolInfoChanged;
            XElement xml = new XElement("NewDataSet",
                s.Lots.Select(l => new XElement("dt", new XElement("SD", XDay(l.StartDate)), new XElement("LSD", l.LotSize), new XElement("LSU", l.LotSizeUnit), new XElement("PQ", l.PriceQuo), new XElement("PQU", l.PriceQuoUnit))),
                s.Sessions.Select(x => new XElement("dtSes", new XElement("Day", x.Day), new XElement("IsStart", x.IsStarted ? 1 : 0), new XElement("ST", x.StartTime), new XElement("ET", x.EndTime))));
            Trading.ToAll(clsStructOperation.CreateStructDataMessage(objFixed, Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting))), "symbol " + s.SymbolID + " " + s.Symbol + " changed");
            return "symbol " + s.SymbolID + " changed";
        }

        static string Brokerage(SymbolData s, char effective, string[] rows)
        {
            if (rows.Length == 0)
                return "give at least one brokerage row";
            s.EffectiveBrokerage = effective;
            s.Brokerage = rows.Select(r => r.Split(',')).Select(p => new BrokerageRow()
            {
                BrokerageType = char.ToUpperInvariant(p[0][0]), TradeType = char.ToUpperInvariant(p[1][0]), Amount = D(p[2]),
                StartDate = p.Length > 3 ? p[3] : DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            }).ToList();
            UpdateBrokerage objFixed = new UpdateBrokerage() { iSymbolID = s.SymbolID, sEffectiveBrokerage = effective };
            objFixed.structMessageHeader.shMessageCode = (ushort)enumMessageCode.BrokerageChanged;
            XElement xml = new XElement("NewDataSet", s.Brokerage.Select(b => new XElement("dt", new XElement("BT", b.BrokerageType), new XElement("TT", b.TradeType), new XElement("SD", XDay(b.StartDate)), new XElement("AM", b.Amount))));
            Trading.ToAll(clsStructOperation.CreateStructDataMessage(objFixed, Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting))), "brokerage of " + s.SymbolID + " " + s.Symbol + " changed");
            return "brokerage of symbol " + s.SymbolID + " changed: " + s.Brokerage.Count + " rows";
        }

        static string EditTrade(bool delete, ulong orderNo, string[] arr)
        {
            Order t = Trading.Trades.FirstOrDefault(x => x.No == orderNo);
            if (t == null)
                return "no trade for order " + orderNo;
            if (delete)
            {
                Trading.Orders.Remove(t);
                Trading.Deleted.Add(t);
            }
            else
            {
                t.Qty = int.Parse(arr[3]);
                t.Price = D(arr[4]);
                t.Remark = arr.Length > 5 ? string.Join(" ", arr.Skip(5)) : t.Remark;
                t.Brokerage = Trading.Brokerage(Data.Symbol(t.SymbolID), t);
            }
            EditTradeRes res = new EditTradeRes() { ulOrderNo = orderNo, iQty = t.Qty, fPrice = (float)t.Price, sRemark = t.Remark };
            Trading.ToUser(t.User, Trading.Pack(delete ? enumMessageCode.DeleteTrade : enumMessageCode.EditTrade, res), (delete ? "deleted " : "edited ") + t);
            Trading.PushPositions(t.User);
            return (delete ? "deleted " : "edited ") + t;
        }

        static string Alert(UserData u, string type, bool allowed)
        {
            int i = Array.IndexOf(new[] { "email", "sms", "voice" }, type);
            bool bWasOn = u.AlertOn[i];
            u.AlertAllowed[i] = allowed;
            u.AlertOn[i] &= allowed;
            TradingAlertNotificationClient obj = new TradingAlertNotificationClient() { shAlertType = (ushort)i, bValue = allowed };
            Trading.ToUser(u, Trading.Pack(enumMessageCode.TradingAlertPermission, obj), type + " alert " + (allowed ? "allowed" : "not allowed"));
            if (bWasOn && !allowed)
            {
                obj.bValue = false;
                Trading.ToUser(u, Trading.Pack(enumMessageCode.TradingAlert, obj), type + " alert off");
            }
            return "user " + u.UserID + " " + type + " alert " + (allowed ? "allowed" : "not allowed");
        }

        static string Notify(UserData u, SendMessageType code)
        {
            Client[] arrClients = Trading.Clients.Where(c => c.User == u).ToArray();
            foreach (Client c in arrClients)
            {
                c.Send(Trading.Header(code), "user " + u.UserID);
                c.User = null;
            }
            return code + " sent to " + arrClients.Length + " connection(s) of user " + u.UserID;
        }

        static double D(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        static string XDay(string day) => ServerHost.Day(day).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}

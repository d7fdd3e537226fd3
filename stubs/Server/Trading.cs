// Stand-in for the maker's back-end: the trading server on TCP 8014 (logon, downloads, rates, orders, trades, positions).
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WELTEVIACommonLIB;
using WELTEVIACommonLIB.Network;
using WELTEVIAGlobalObject;
using WELTEVIAStruct;
using static WELTEVIAStruct.StructureDataType;

namespace BackEnd
{
    internal class Client
    {
        static int iLastId;
        public readonly int Id = Interlocked.Increment(ref iLastId);
        public readonly TcpClient Tcp;
        public UserData User;
        public HashSet<uint> Symbols = new HashSet<uint>();
        readonly object objSendLock = new object();

        public Client(TcpClient tcp)
        {
            Tcp = tcp;
        }

        public string Name => "#" + Id + (User == null ? "" : "/" + User.UserID);

        public void Send(byte[] msg, string detail)
        {
            ushort code = BinaryPrimitives.ReadUInt16LittleEndian(msg.AsSpan(2));
            if (code != (ushort)enumMessageCode.LiveRate || ServerHost.LogTicks)
                ServerHost.Log("TCP " + Name + " -> " + Trading.CodeName(code) + " " + detail);
            try
            {
                lock (objSendLock)
                    Tcp.GetStream().Write(msg, 0, msg.Length);
            }
            catch (Exception)
            {
                Tcp.Close();
            }
        }
    }

    internal class Order
    {
        public ulong No;
        public UserData User;
        public uint SymbolID, Submitted, Updated, TradeNo;
        public int Qty;
        public double Price, Brokerage;
        public char Type, Side, Status;
        public string Remark = "";
        public short Reason;

        public override string ToString() => "order " + No + " " + Side + " " + Qty + " x " + SymbolID + " " + Type + "@" + Price + " " + Status
            + (Reason == 0 ? "" : " reason " + Reason) + (TradeNo == 0 ? "" : " trade " + TradeNo + " brokerage " + Brokerage);
    }

    internal static class Trading
    {
        internal static readonly List<Client> Clients = new List<Client>();
        internal static readonly List<Order> Orders = new List<Order>();
        internal static readonly List<Order> Deleted = new List<Order>();
        static TcpListener objListener;
        static Thread thAccept, thTicker;
        static volatile bool bRunning;
        static ulong ulLastOrder;
        static uint iLastTrade;
        static readonly Random objRandom = new Random();

        static ServerData Data => ServerHost.Data;

        internal static IEnumerable<Order> Trades => Orders.Where(o => o.TradeNo != 0);

        internal static void Start()
        {
            Orders.Clear();
            Deleted.Clear();
            ulLastOrder = 1000000;
            iLastTrade = 5000;
            foreach (UserData u in Data.Users)
                foreach (SeedTrade st in u.Trades)
                {
                    uint time = ServerHost.Sec(ServerHost.Day(st.Day).AddHours(11));
                    Order o = new Order() { No = ++ulLastOrder, User = u, SymbolID = st.SymbolID, Qty = st.Qty, Type = 'M', Side = st.BuyOrSell, Status = 'S', Submitted = time };
                    Orders.Add(o);
                    Fill(o, st.Price, time, null);
                }
            objListener = new TcpListener(IPAddress.Loopback, 8014);
            objListener.Start();
            bRunning = true;
            ServerHost.Log("listening: trading server tcp://127.0.0.1:8014");
            thAccept = new Thread(AcceptLoop) { IsBackground = true, Name = "server-accept" };
            thAccept.Start();
            thTicker = new Thread(TickLoop) { IsBackground = true, Name = "server-ticker" };
            thTicker.Start();
        }

        internal static void Stop()
        {
            bRunning = false;
            if (objListener != null)
                objListener.Stop();
            objListener = null;
            DropAll();
            thAccept?.Join(2000);
            thTicker?.Join(2000);
        }

        internal static void DropAll()
        {
            Client[] arrClients;
            lock (ServerHost.Sync)
                arrClients = Clients.ToArray();
            foreach (Client c in arrClients)
                c.Tcp.Close();
        }

        static void AcceptLoop()
        {
            while (bRunning)
            {
                try
                {
                    TcpClient tcp = objListener.AcceptTcpClient();
                    tcp.NoDelay = true;
                    Client c = new Client(tcp);
                    lock (ServerHost.Sync)
                        Clients.Add(c);
                    ServerHost.Log("TCP " + c.Name + " connected from " + tcp.Client.RemoteEndPoint);
                    new Thread(() => ReceiveLoop(c)) { IsBackground = true, Name = "server-client" }.Start();
                }
                catch (Exception)
                {
                    if (!bRunning)
                        return;
                }
            }
        }

        static void ReceiveLoop(Client c)
        {
            try
            {
                byte[] msg;
                while ((msg = clsStructOperation.ReadFrame(c.Tcp.GetStream())) != null)
                {
                    lock (ServerHost.Sync)
                    {
                        try
                        {
                            Handle(c, msg);
                        }
                        catch (Exception ex)
                        {
                            ServerHost.Log("TCP " + c.Name + " bad message: " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (ServerHost.Sync)
                Clients.Remove(c);
            c.Tcp.Close();
            ServerHost.Log("TCP " + c.Name + " disconnected");
        }

        static void TickLoop()
        {
            while (bRunning)
            {
                Thread.Sleep(350);
                lock (ServerHost.Sync)
                {
                    if (!bRunning)
                        return;
                    foreach (SymbolData s in Data.Symbols)
                    {
                        s.Last = Math.Max(s.IncDec, s.Last + s.IncDec * objRandom.Next(-3, 4));
                        s.Bid = s.Last - s.IncDec;
                        s.Ask = s.Last + s.IncDec;
                        s.High = Math.Max(s.High, s.Last);
                        s.Low = Math.Min(s.Low, s.Last);
                    }
                    foreach (Client c in Clients.ToArray())
                        if (c.User != null)
                            foreach (uint id in c.Symbols)
                                c.Send(Pack(enumMessageCode.LiveRate, Rate(Data.Symbol(id))), id + " " + Data.Symbol(id).Last);
                    if (Data.MarketOpen)
                        foreach (Order o in Orders.Where(x => x.Status == 'P').ToArray())
                        {
                            SymbolData s = Data.Symbol(o.SymbolID);
                            if ((o.Side == 'B' && s.Ask <= o.Price) || (o.Side == 'S' && s.Bid >= o.Price))
                                Fill(o, o.Side == 'B' ? s.Ask : s.Bid, ServerHost.Now(), enumMessageCode.TradeEntryUpdate);
                        }
                }
            }
        }

        internal static string CodeName(ushort code)
        {
            foreach (Type t in new[] { typeof(enumMessageCode), typeof(SendMessageType), typeof(REQUEST_CODES) })
                if (Enum.IsDefined(t, code))
                    return code + " " + Enum.GetName(t, code);
            return code.ToString();
        }

        internal static byte[] Pack<T>(Enum code, T msg) where T : struct
        {
            byte[] bMsg = clsStructOperation.StructToBytes(msg);
            BinaryPrimitives.WriteUInt16LittleEndian(bMsg, (ushort)bMsg.Length);
            BinaryPrimitives.WriteUInt16LittleEndian(bMsg.AsSpan(2), Convert.ToUInt16(code));
            return bMsg;
        }

        internal static byte[] Header(Enum code) => clsStructOperation.CreateHeaderOnlyMessage(Convert.ToUInt16(code), 0);

        internal static byte[] Json<T>(Enum code, T list) => clsStructOperation.CreateDynamicMessage(Convert.ToUInt16(code), JsonClone.Serialize(list));

        internal static void ToUser(UserData u, byte[] msg, string detail)
        {
            foreach (Client c in Clients.ToArray())
                if (u != null && c.User == u)
                    c.Send(msg, detail);
        }

        internal static void ToAll(byte[] msg, string detail)
        {
            foreach (Client c in Clients.ToArray())
                if (c.User != null)
                    c.Send(msg, detail);
        }

        static void Handle(Client c, byte[] msg)
        {
            ushort code = BinaryPrimitives.ReadUInt16LittleEndian(msg.AsSpan(2));
            ServerHost.Log("TCP " + c.Name + " <- " + CodeName(code) + " (" + msg.Length + " bytes)");
            UserData u = c.User;
            IList lst = code == (ushort)enumMessageCode.ErrorCodeDownload || u != null ? Download(code, u) : null;
            if (lst != null)
                c.Send(clsStructOperation.CreateDynamicMessage(code, JsonClone.Serialize(lst)), lst.Count + " rows");
            else if (code == (ushort)enumMessageCode.LogonRequest)
                Logon(c, clsStructOperation.BytesToStruct<LogonRequestClient>(msg));
            else if (code == (ushort)enumMessageCode.ResetPasswordSMS)
                ForgotPassword(c, clsStructOperation.BytesToStruct<ResetPasswordSMS>(msg));
            else if (code == (ushort)SendMessageType.Reconnect_Logon)
                Relogon(c, clsStructOperation.BytesToStruct<ReLogonRequestClient>(msg));
            else if (code == (ushort)SendMessageType.Ping_Pong)
                c.Send(Header(SendMessageType.Ping_Pong), "");
            else if (u == null)
                ServerHost.Log("TCP " + c.Name + " not logged on: ignored");
            else
                switch (code)
                {
                    case (ushort)REQUEST_CODES.SYMBOL_REGISTRATION:
                        c.Symbols = new HashSet<uint>(clsStructOperation.GetDynamicDataString(msg).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).Where(id => Data.Symbol(id) != null));
                        ServerHost.Log("TCP " + c.Name + " registered symbols [" + string.Join(",", c.Symbols) + "]");
                        break;
                    case (ushort)enumMessageCode.OrderEntry:
                        PlaceOrder(u, clsStructOperation.BytesToStruct<OrderEntry>(msg));
                        break;
                    case (ushort)enumMessageCode.EditOrderEntry:
                        EditOrder(u, clsStructOperation.BytesToStruct<EditOrderEntry>(msg));
                        break;
                    case (ushort)enumMessageCode.OrderCacelationUpdate:
                        CancelOrder(u, clsStructOperation.BytesToStruct<OrderCacelationReq>(msg).ulOrderNo);
                        break;
                    case (ushort)enumMessageCode.CancelAllOrders:
                        foreach (ulong no in JsonClone.Deserialize<ulong[]>(clsStructOperation.GetDynamicDataBytes(msg)))
                            CancelOrder(u, no);
                        break;
                    case (ushort)enumMessageCode.ReLoadOrderEntry:
                        c.Send(Header(enumMessageCode.ReLoadOrderEntry), "");
                        SendChanges(c, clsStructOperation.BytesToStruct<ReLoadOrderEntry>(msg).iOrderUpdateTime);
                        break;
                    case (ushort)enumMessageCode.UserPasswordReset:
                        string sNew = clsStructOperation.GetDynamicDataString(msg).Trim();
                        bool bOk = sNew.Length > 0 && sNew.Length < 50 && sNew != u.Password;
                        if (bOk)
                        {
                            u.Password = sNew;
                            u.ResetPassword = false;
                        }
                        c.Send(clsStructOperation.CreateDynamicMessage(code, Encoding.UTF8.GetBytes(bOk ? "1" : "0")), bOk ? "password changed" : "password refused");
                        break;
                    case (ushort)enumMessageCode.TradingAlert:
                        TradingAlertNotificationClient objAlert = clsStructOperation.BytesToStruct<TradingAlertNotificationClient>(msg);
                        objAlert.bValue = u.AlertOn[objAlert.shAlertType] = objAlert.bValue && u.AlertAllowed[objAlert.shAlertType];
                        c.Send(Pack(enumMessageCode.TradingAlert, objAlert), (AlertType)objAlert.shAlertType + " alert " + (objAlert.bValue ? "on" : "off"));
                        break;
                    default:
                        ServerHost.Log("TCP " + c.Name + " unknown message " + code + ": ignored");
                        break;
                }
        }

        static IList Download(ushort code, UserData u)
        {
            DateTime dtToday = DateTime.Today;
            switch (code)
            {
                case (ushort)enumMessageCode.ErrorCodeDownload:
                    return Data.ErrorCodes;
                case (ushort)enumMessageCode.MeasurementUnitDownload:
                    return Data.Units;
                case (ushort)enumMessageCode.SpotSymbolDownload:
                    return Data.Symbols.Select(s => new
                    {
                        s.SymbolID, s.Symbol, s.Desc, s.ValueDate, s.MaxLotSize, ExpireDate = ServerHost.Sec(ServerHost.Day(s.ExpireDate)), s.DateApply, s.MarginApply,
                        s.IncDec, s.MarginLot, s.MarginPercent, s.DPR, s.IPR, s.ReadOnly, s.MarginTypeOfClient, s.MarginValueOfClient, s.BrokerageTypeOfClient,
                        s.BrokerageValueOfClient, s.EffectiveBrokerage
                    }).ToList();
                case (ushort)enumMessageCode.LotDescriptionDownload:
                    return Data.Symbols.SelectMany(s => s.Lots.Select(l => new { s.SymbolID, s.Symbol, StartDate = ServerHost.Sec(ServerHost.Day(l.StartDate)), l.LotSize, l.LotSizeUnit, l.PriceQuo, l.PriceQuoUnit })).ToList();
                case (ushort)enumMessageCode.BrokerageDownload:
                    return Data.Symbols.SelectMany(s => s.Brokerage.Select(b => new { s.SymbolID, s.Symbol, b.BrokerageType, b.TradeType, StartDate = ServerHost.Sec(ServerHost.Day(b.StartDate)), b.Amount })).ToList();
                case (ushort)enumMessageCode.TradingSessionDownload:
                    return Data.Symbols.SelectMany(s => s.Sessions.Select(x => new { s.SymbolID, s.Symbol, x.Day, x.IsStarted, x.StartTime, x.EndTime })).ToList();
                case (ushort)enumMessageCode.OrderBookDownload:
                    return Orders.Where(o => o.User == u && clsLIBFunction.SecondToDateTime(o.Updated) >= dtToday).Select(OrderResponse).ToList();
                case (ushort)enumMessageCode.TradeBookDownload:
                    return Trades.Where(t => t.User == u && clsLIBFunction.SecondToDateTime(t.Updated) >= dtToday).Select(TradeResponse).ToList();
                case (ushort)SendMessageType.NetPositionPrev:
                case (ushort)SendMessageType.NetPositionAll:
                case (ushort)SendMessageType.NetPositionToday:
                    return Positions(u, (SendMessageType)code);
                case (ushort)SendMessageType.Surveillance:
                    return new List<clsTrialBalance>() { new clsTrialBalance() { CurrentBalance = u.Balance, UtilizedMargin = Margin(u, 0, 0) } };
                case (ushort)enumMessageCode.NewsCategoryDownload:
                    return Data.NewsCategories;
                case (ushort)enumMessageCode.NewsDownload:
                    return Data.NewsItems.OrderBy(n => n.IsFlash).ToList();
            }
            return null;
        }

        static void Logon(Client c, LogonRequestClient req)
        {
            UserData u = Data.User(req.iUserID);
            short reason = (short)(u == null ? 1 : u.Password != (req.sPassword ?? "") ? 2 : !string.Equals(u.AdminID, req.sAdminID, StringComparison.OrdinalIgnoreCase) ? 3
                : u.Blocked ? 4 : u.DaysLeft() < 0 ? 5 : 0);
            bool bKnown = reason == 0 || reason > 3;
            LogonResponseClient res = new LogonResponseClient()
            {
                shLogonStatus = (short)(reason == 0 ? 1 : 0), bIsBlocked = reason == 4, sBlockMessage = reason == 4 ? u.BlockMessage : "", shReasonCode = reason,
                iLoginTime = ServerHost.Now(), fAppVersion = Data.AppVersion, bIsTradingMarketStatus = Data.MarketOpen, sAccessKey = "", sName = "",
                iExpireDate = bKnown ? ServerHost.Sec(ServerHost.Day(u.ExpiryDate).Date) : 0, shDaysLeft = (short)(bKnown ? Math.Min(u.DaysLeft(), short.MaxValue) : 0)
            };
            if (reason == 0)
            {
                u.AccessKey = res.sAccessKey = Key(u, res.iLoginTime);
                res.sName = u.Name;
                res.bIsResetPassword = u.ResetPassword;
                res.fMTMLimit = u.MTMLimit;
                res.bTradeHistoryAllowed = u.TradeHistory;
                res.bNewsAllowed = u.News;
                res.bChartAllowed = u.Chart;
                res.bIsEmailAlertAllowed = u.AlertAllowed[(int)AlertType.Email];
                res.bIsSmsAlertAllowed = u.AlertAllowed[(int)AlertType.SMS];
                res.bIsVoiceAlertAllowed = u.AlertAllowed[(int)AlertType.Voice];
                res.bIsEmailAlertOn = u.AlertOn[(int)AlertType.Email];
                res.bIsSmsAlertOn = u.AlertOn[(int)AlertType.SMS];
                res.bIsVoiceAlertOn = u.AlertOn[(int)AlertType.Voice];
                foreach (Client other in Clients.Where(x => x != c && x.User == u).ToArray())
                {
                    other.Send(Header(SendMessageType.Dual_Login), "user " + u.UserID + " logged on elsewhere");
                    other.User = null;
                }
                c.User = u;
                c.Symbols.Clear();
            }
            c.Send(Pack(enumMessageCode.LogonResponse, res), "user " + req.iUserID + " status " + res.shLogonStatus + " reason " + reason + " daysLeft " + res.shDaysLeft
                + " version " + res.fAppVersion + (res.bIsResetPassword ? " reset-password" : ""));
        }

        static void ForgotPassword(Client c, ResetPasswordSMS req)
        {
            UserData u = Data.User(req.iUserID);
            string sMobile = (req.sMobileNo ?? "").Trim();
            if (u == null || sMobile.Length < 10 || !(u.Mobile.EndsWith(sMobile) || sMobile.EndsWith(u.Mobile)))
            {
                c.Send(Header(enumMessageCode.ResetPasswordSMSFailed), "user " + req.iUserID + " mobile " + sMobile + " does not match");
                return;
            }
            u.Password = objRandom.Next(100000, 1000000).ToString();
            u.ResetPassword = true;
            string sSms = "SMS to " + u.Mobile + ": Dear " + u.Name + ", your new password is " + u.Password + ". Please change it at your next login.";
            ServerHost.Log(sSms);
            c.Send(Header(enumMessageCode.ResetPasswordSMS), "user " + u.UserID + " SMS sent");
        }

        static void Relogon(Client c, ReLogonRequestClient req)
        {
            UserData u = Data.User(req.iUserID);
            if (u == null || req.sAccessKey != Key(u, req.iLoginTime) || (u.AccessKey ?? req.sAccessKey) != req.sAccessKey)
            {
                c.Send(Header(SendMessageType.Dual_Login), "user " + req.iUserID + " access key no longer valid");
                return;
            }
            foreach (Client other in Clients.Where(x => x != c && x.User == u).ToArray())
            {
                other.User = null;
                other.Tcp.Close();
            }
            u.AccessKey = req.sAccessKey;
            c.User = u;
            c.Symbols.Clear();
            c.Send(Header(SendMessageType.Reconnect_Logon), "user " + u.UserID + " reconnected");
            SendChanges(c, req.iOrderUpdateTime);
            PushPositions(u);
        }

        static string Key(UserData u, uint loginTime) => Convert.ToHexString(System.Security.Cryptography.HMACSHA256.HashData(Encoding.UTF8.GetBytes("stand-in session"), Encoding.UTF8.GetBytes(u.UserID + ":" + loginTime)), 0, 16).ToLowerInvariant();

        static void SendChanges(Client c, uint since)
        {
            foreach (Order o in Orders.Where(x => x.User == c.User && x.Updated >= since))
                c.Send(Pack(enumMessageCode.OrderEntryUpdate, OrderResponse(o)), o.ToString());
            foreach (Order t in Trades.Where(x => x.User == c.User && x.Updated >= since))
                c.Send(Pack(enumMessageCode.TradeEntryUpdate, TradeResponse(t)), t.ToString());
        }

        static short Check(UserData u, SymbolData s, char type, char side, int qty, double price)
        {
            if (s == null)
                return 12;
            if (!Data.MarketOpen)
                return 6;
            if (s.ReadOnly)
                return 8;
            if (qty < 1 || qty > s.MaxLotSize)
                return 7;
            if (type == 'L' && (price <= 0 || Math.Abs(price / s.IncDec - Math.Round(price / s.IncDec)) > 1e-6))
                return 11;
            double dAfter = Margin(u, s.SymbolID, side == 'B' ? qty : -qty);
            if (dAfter > Margin(u, 0, 0) && dAfter > u.Balance)
                return 9;
            return 0;
        }

        static void PlaceOrder(UserData u, OrderEntry req)
        {
            SymbolData s = Data.Symbol(req.iSymbolID);
            Order o = new Order() { No = ++ulLastOrder, User = u, SymbolID = req.iSymbolID, Qty = req.iQty, Price = req.fPrice, Type = req.cOrderType == 'M' ? 'M' : 'L', Side = req.cBuyOrSell == 'S' ? 'S' : 'B', Remark = req.sRemark ?? "", Submitted = ServerHost.Now() };
            o.Updated = o.Submitted;
            o.Reason = Check(u, s, o.Type, o.Side, o.Qty, o.Price);
            o.Status = o.Reason != 0 ? 'R' : o.Type == 'M' ? 'S' : 'P';
            if (o.Type == 'M' && s != null)
                o.Price = o.Side == 'B' ? s.Ask : s.Bid;
            Orders.Add(o);
            ToUser(u, Pack(enumMessageCode.OrderEntry, OrderResponse(o)), o.ToString());
            if (o.Status == 'S')
                Fill(o, o.Price, o.Submitted, enumMessageCode.TradeEntry);
        }

        static void EditOrder(UserData u, EditOrderEntry req)
        {
            Order o = Orders.Find(x => x.No == req.ulOrderNo && x.User == u);
            EditOrderEntryRes res = new EditOrderEntryRes() { ulOrderNo = req.ulOrderNo, cStatus = 'R', iUpdateTime = ServerHost.Now(), iQty = req.iQty, fPrice = req.fPrice, sRemark = req.sRemark ?? "", shReasonCode = 13 };
            if (o != null)
            {
                SymbolData s = Data.Symbol(o.SymbolID);
                res.cStatus = o.Status;
                res.shReasonCode = o.Status == 'E' ? (short)0 : o.Status != 'P' ? (short)10 : Check(u, s, req.cOrderType, o.Side, req.iQty, req.fPrice);
                if (o.Status == 'P' && res.shReasonCode == 0)
                {
                    o.Qty = req.iQty;
                    o.Remark = res.sRemark;
                    o.Updated = res.iUpdateTime;
                    o.Type = req.cOrderType == 'M' ? 'M' : 'L';
                    o.Price = o.Type == 'M' ? (o.Side == 'B' ? s.Ask : s.Bid) : req.fPrice;
                    res.fPrice = (float)o.Price;
                    res.cStatus = o.Type == 'M' ? 'E' : 'U';
                }
            }
            ToUser(u, Pack(enumMessageCode.EditOrderEntry, res), "modify " + req.ulOrderNo + ": " + res.cStatus + " reason " + res.shReasonCode);
            if (res.cStatus == 'E' && o.Status == 'P')
                Fill(o, o.Price, o.Updated, enumMessageCode.TradeEntry);
        }

        static void CancelOrder(UserData u, ulong no)
        {
            Order o = Orders.Find(x => x.No == no && x.User == u);
            OrderCacelationRes res = new OrderCacelationRes() { ulOrderNo = no, iUpdateTime = ServerHost.Now(), cStatus = o == null ? 'R' : o.Status, shReasonCode = (short)(o == null ? 13 : 10) };
            if (o != null && o.Status == 'P')
            {
                o.Status = res.cStatus = 'C';
                o.Updated = res.iUpdateTime;
                res.shReasonCode = 0;
            }
            ToUser(u, Pack(enumMessageCode.OrderCacelationUpdate, res), "cancel " + no + ": " + res.cStatus + " reason " + res.shReasonCode);
        }

        static void Fill(Order o, double price, uint time, Enum code)
        {
            o.Status = 'E';
            o.Price = price;
            o.Updated = time;
            o.TradeNo = ++iLastTrade;
            o.Brokerage = Brokerage(Data.Symbol(o.SymbolID), o);
            if (code == null)
                return;
            ToUser(o.User, Pack(code, TradeResponse(o)), o.ToString());
            PushPositions(o.User);
        }

        internal static double Brokerage(SymbolData s, Order t)
        {
            char type = s.BrokerageTypeOfClient == 'D' ? s.EffectiveBrokerage : s.BrokerageTypeOfClient;
            DateTime dtDay = clsLIBFunction.SecondToDateTime(t.Updated).Date;
            BrokerageRow row = s.Brokerage.Where(b => b.BrokerageType == type && (type == 'P' || b.TradeType == t.Side) && ServerHost.Day(b.StartDate) <= dtDay)
                .OrderByDescending(b => ServerHost.Day(b.StartDate)).FirstOrDefault();
            if (row == null)
                return 0;
            double rate = row.Amount + s.BrokerageValueOfClient;
            return ServerHost.R(type == 'L' ? rate * t.Qty : rate * t.Price * t.Qty * s.Factor() / 100.0);
        }

        internal static void PushPositions(UserData u)
        {
            foreach (Enum code in new Enum[] { SendMessageType.NetPositionPrev, SendMessageType.NetPositionAll, SendMessageType.NetPositionToday, SendMessageType.Surveillance })
            {
                IList lst = Download(Convert.ToUInt16(code), u);
                ToUser(u, Json(code, lst), lst.Count + " rows");
            }
        }

        static List<clsNetPosition> Positions(UserData u, SendMessageType which)
        {
            DateTime dtToday = DateTime.Today;
            // A symbol whose trades in this book were all deleted stays, as a row of zeros.
            return Trades.Concat(Deleted).Where(t => t.User == u && (which == SendMessageType.NetPositionAll || (which == SendMessageType.NetPositionToday) == (clsLIBFunction.SecondToDateTime(t.Updated) >= dtToday)))
                .GroupBy(t => t.SymbolID).Select(g => NetPosition(Data.Symbol(g.Key), g.Except(Deleted))).ToList();
        }

        static clsNetPosition NetPosition(SymbolData s, IEnumerable<Order> trades)
        {
            double f = s.Factor();
            clsNetPosition p = new clsNetPosition() { SymbolID = s.SymbolID, Brokerage = ServerHost.R(trades.Sum(t => t.Brokerage)) };
            p.BuyQty = trades.Where(t => t.Side == 'B').Sum(t => t.Qty);
            p.SellQty = trades.Where(t => t.Side == 'S').Sum(t => t.Qty);
            p.BuyValue = ServerHost.R(trades.Where(t => t.Side == 'B').Sum(t => t.Qty * t.Price * f));
            p.SellValue = ServerHost.R(trades.Where(t => t.Side == 'S').Sum(t => t.Qty * t.Price * f));
            p.BuyPrice = p.BuyQty == 0 ? 0 : ServerHost.R(p.BuyValue / (p.BuyQty * f));
            p.SellPrice = p.SellQty == 0 ? 0 : ServerHost.R(p.SellValue / (p.SellQty * f));
            p.NetQty = p.BuyQty - p.SellQty;
            p.NetValue = ServerHost.R(p.SellValue - p.BuyValue);
            p.NetPrice = p.NetQty == 0 ? 0 : ServerHost.R(-p.NetValue / (p.NetQty * f));
            p.MTMVPos = ServerHost.R((p.NetQty > 0 ? s.Bid : s.Ask) * f * p.NetQty);
            p.MTMPAndL = ServerHost.R(p.MTMVPos + p.NetValue);
            return p;
        }

        static double Margin(UserData u, uint symbolId, int extraQty)
        {
            double total = 0;
            foreach (SymbolData s in Data.Symbols)
            {
                int net = Trades.Where(t => t.User == u && t.SymbolID == s.SymbolID).Sum(t => t.Side == 'B' ? t.Qty : -t.Qty) + (s.SymbolID == symbolId ? extraQty : 0);
                char type = s.MarginTypeOfClient == 'L' || s.MarginTypeOfClient == 'P' ? s.MarginTypeOfClient : s.MarginApply;
                total += Math.Abs(net) * (type == 'P' ? (s.MarginPercent + s.MarginValueOfClient) * s.Last * s.Factor() / 100.0 : s.MarginLot + s.MarginValueOfClient);
            }
            return ServerHost.R(total);
        }

        static LiveRate Rate(SymbolData s) => new LiveRate() { iSymbolID = s.SymbolID, fBid = (float)s.Bid, fAsk = (float)s.Ask, fLast = (float)s.Last, fOpen = (float)s.Open, fHigh = (float)s.High, fLow = (float)s.Low, fClose = (float)s.Close, iTime = ServerHost.Now() };

        internal static OrderEntryResponse OrderResponse(Order o) => new OrderEntryResponse()
        {
            ulOrderNo = o.No, iSymbolID = o.SymbolID, iQty = o.Qty, fPrice = (float)o.Price, cStatus = o.Status, cOrderType = o.Type, cBuyOrSell = o.Side,
            iSubmissionTime = o.Submitted, iUpdateTime = o.Updated, sRemark = o.Remark, shReasonCode = o.Reason
        };

        internal static TradeEntryResponse TradeResponse(Order t) => new TradeEntryResponse()
        {
            ulOrderNo = t.No, iTradeNo = t.TradeNo, iSymbolID = t.SymbolID, cOrderType = t.Type, cBuyOrSell = t.Side, iQty = t.Qty, fPrice = (float)t.Price,
            fBrokerage = (float)t.Brokerage, iSubmissionTime = t.Submitted, iUpdateTime = t.Updated, sRemark = t.Remark
        };
    }
}

/*
 * Runs the app's initial data download over the shared TCP socket as a chain of request/reply
 * steps. StartDownload subscribes the handler and asks for the first code in arrDownloadChain.
 * Each reply whose code is in the chain is stored into global dictionaries or lists and then
 * triggers the request for the next code, so steps run strictly in order. Only a Surveillance
 * message finishes the chain, by unsubscribing and setting IsCompleted. ErrroCodeDownload is a
 * separate one-reply mode that fills the error-code table.
 */
using System;
using System.Collections.Generic;
using WELTEVIA.APP.DataHolder;
using WELTEVIACommonLIB;
using WELTEVIACommonLIB.Network;
using WELTEVIAGlobalObject;
using WELTEVIAGlobalObject.Network;
using WELTEVIAStruct;

namespace WELTEVIA.APP.Classes
{
    public class clsDownload
    {
        /// <summary>
        /// Wire shape of one spot symbol row. ExpireDate arrives as seconds and is converted to
        /// formatted text when stored.
        /// </summary>
        class clsSymbolRow
        {
            public uint SymbolID { get; set; }
            public string Symbol { get; set; }
            public string Desc { get; set; }
            public short ValueDate { get; set; }
            public short MaxLotSize { get; set; }
            public uint ExpireDate { get; set; }
            public char DateApply { get; set; }
            public char MarginApply { get; set; }
            public double IncDec { get; set; }
            public double MarginLot { get; set; }
            public double MarginPercent { get; set; }
            public double DPR { get; set; }
            public double IPR { get; set; }
            public bool ReadOnly { get; set; }
            public char MarginTypeOfClient { get; set; }
            public double MarginValueOfClient { get; set; }
            public char BrokerageTypeOfClient { get; set; }
            public double BrokerageValueOfClient { get; set; }
            public char EffectiveBrokerage { get; set; }
        }

        class clsLotRow
        {
            public string Symbol { get; set; }
            public uint StartDate { get; set; }
            public short LotSize { get; set; }
            public string LotSizeUnit { get; set; }
            public short PriceQuo { get; set; }
            public string PriceQuoUnit { get; set; }
        }

        class clsBrokerageRow
        {
            public string Symbol { get; set; }
            public char BrokerageType { get; set; }
            public char TradeType { get; set; }
            public uint StartDate { get; set; }
            public double Amount { get; set; }
        }

        class clsSessionRow
        {
            public string Symbol { get; set; }
            public short Day { get; set; }
            public bool IsStarted { get; set; }
            public string StartTime { get; set; }
            public string EndTime { get; set; }
        }

        class clsCategoryRow
        {
            public uint CategoryID { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// One shape serves both the order book and the trade book payloads; iTradeNo and
        /// fBrokerage are read only for trades.
        /// </summary>
        class clsOrderRow
        {
            public ulong ulOrderNo { get; set; }
            public uint iTradeNo { get; set; }
            public uint iSymbolID { get; set; }
            public int iQty { get; set; }
            public float fPrice { get; set; }
            public float fBrokerage { get; set; }
            public char cStatus { get; set; }
            public char cOrderType { get; set; }
            public char cBuyOrSell { get; set; }
            public uint iSubmissionTime { get; set; }
            public uint iUpdateTime { get; set; }
            public string sRemark { get; set; }
            public short shReasonCode { get; set; }
        }

        /// <summary>
        /// The order matters because later steps read what earlier ones stored. Order and trade
        /// rows look up symbol names filled by SpotSymbolDownload, and TradeBookDownload adds order
        /// entries only where OrderBookDownload left none. The three NetPosition codes have no
        /// store case, so their replies only move the chain on.
        /// </summary>
        static readonly ushort[] arrDownloadChain = new ushort[]
        {
            (ushort)enumMessageCode.MeasurementUnitDownload, (ushort)enumMessageCode.SpotSymbolDownload,
            (ushort)enumMessageCode.LotDescriptionDownload, (ushort)enumMessageCode.BrokerageDownload,
            (ushort)enumMessageCode.TradingSessionDownload, (ushort)enumMessageCode.NewsCategoryDownload,
            (ushort)enumMessageCode.NewsDownload, (ushort)enumMessageCode.OrderBookDownload,
            (ushort)enumMessageCode.TradeBookDownload, (ushort)SendMessageType.NetPositionPrev,
            (ushort)SendMessageType.NetPositionAll, (ushort)SendMessageType.NetPositionToday
        };

        /// <summary>
        /// Volatile so that a thread polling IsCompleted sees writes made on another thread.
        /// </summary>
        volatile bool isCompleted = false;
        /// <summary>
        /// Selects the mode. When false, only the error-code reply is accepted; when true, only
        /// chain codes and Surveillance are.
        /// </summary>
        bool isStartDownload = false;

        public bool IsCompleted
        {
            get { return isCompleted; }
            set { isCompleted = value; }
        }

        /// <summary>
        /// Switches to error-code mode and sends one request. IsCompleted turns true once that
        /// reply has been stored.
        /// </summary>
        public void ErrroCodeDownload()
        {
            IsCompleted = false;
            isStartDownload = false;
            Attach();
            clsStructOperation.SendDownloadRequest((ushort)enumMessageCode.ErrorCodeDownload, clsStatic.iUserID);
        }

        /// <summary>
        /// Completion state is reset before subscribing, so no stale true is seen while the chain
        /// runs. clsStatic.InitializationComplete is cleared here, and nothing in this class sets
        /// it again.
        /// </summary>
        public void StartDownload()
        {
            clsStatic.InitializationComplete = false;
            IsCompleted = false;
            isStartDownload = true;
            Attach();
            clsStructOperation.SendDownloadRequest(arrDownloadChain[0], clsStatic.iUserID);
        }

        /// <summary>
        /// Only detaches the handler; the socket itself is left as it is.
        /// </summary>
        public void CloseConnection()
        {
            clsLIBGlobalVar.objTcpSocket.OnSocketDataArrival -= objTcpSocket_OnSocketDataArrival;
        }

        /// <summary>
        /// Removing the handler first keeps it subscribed at most once, however often a download is
        /// started.
        /// </summary>
        void Attach()
        {
            CloseConnection();
            clsLIBGlobalVar.objTcpSocket.OnSocketDataArrival += objTcpSocket_OnSocketDataArrival;
        }

        /// <summary>
        /// Takes the packet's dynamic data bytes and deserializes them as a JSON list of T.
        /// </summary>
        static List<T> ReadList<T>(byte[] bReceivePacket)
        {
            return JsonClone.Deserialize<List<T>>(clsStructOperation.GetDynamicDataBytes(bReceivePacket));
        }

        void objTcpSocket_OnSocketDataArrival(ushort msgCode, byte[] bReceivePacket, clsTcpState state)
        {
            try
            {
                // In error-code mode, codes already in the table keep their existing entry, and
                // then the handler detaches.
                if (msgCode == (ushort)enumMessageCode.ErrorCodeDownload && !isStartDownload)
                {
                    foreach (clsErrorCode err in ReadList<clsErrorCode>(bReceivePacket))
                    {
                        clsLIBGlobalVar.cDictErrorCode.TryAdd(err.Code, err);
                    }
                    CloseConnection();
                    IsCompleted = true;
                    return;
                }
                // Outside chain mode, every other message is ignored and the handler stays
                // attached.
                if (!isStartDownload)
                {
                    return;
                }
                // Surveillance ends chain mode at whatever step is pending. The last chain reply
                // alone does not complete the download.
                if (msgCode == (ushort)SendMessageType.Surveillance)
                {
                    CloseConnection();
                    IsCompleted = true;
                    return;
                }
                // Codes outside the chain are ignored here, including a late ErrorCodeDownload
                // reply that arrives in chain mode.
                int idx = Array.IndexOf(arrDownloadChain, msgCode);
                if (idx < 0)
                {
                    return;
                }
                // A store failure is logged but the chain still advances, so one bad payload
                // cannot stall the download.
                try
                {
                    StoreDownload(msgCode, bReceivePacket);
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
                // Example: a BrokerageDownload reply (index 3) requests TradingSessionDownload
                // (index 4). NetPositionToday (index 11) is last, so after it nothing more is
                // sent.
                if (idx + 1 < arrDownloadChain.Length)
                {
                    clsStructOperation.SendDownloadRequest(arrDownloadChain[idx + 1], clsStatic.iUserID);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        /// <summary>
        /// Dictionaries are upserted, so entries absent from a new download stay in place. The lot
        /// and brokerage lists are cleared first, so they are fully replaced. News keeps the first
        /// copy of each ID.
        /// </summary>
        void StoreDownload(ushort msgCode, byte[] bReceivePacket)
        {
            switch (msgCode)
            {
                case (ushort)enumMessageCode.MeasurementUnitDownload:
                    foreach (clsMeasurementUnit unit in ReadList<clsMeasurementUnit>(bReceivePacket))
                    {
                        clsStatic.cDictMeasurementUnit[unit.Unit] = unit;
                    }
                    break;
                case (ushort)enumMessageCode.SpotSymbolDownload:
                    foreach (clsSymbolRow s in ReadList<clsSymbolRow>(bReceivePacket))
                    {
                        clsSpotSymbolHolder objSymbol = new clsSpotSymbolHolder()
                        {
                            SymbolID = s.SymbolID, Symbol = s.Symbol, Desc = s.Desc, ReadOnly = s.ReadOnly, ValueDate = s.ValueDate,
                            ExpireDate = clsLIBFunction.DateFormat_dd_MMM_yyyy(clsLIBFunction.SecondToDateTime(s.ExpireDate)),
                            EffectiveDate = s.DateApply, MaxLotSize = s.MaxLotSize, IncDec = s.IncDec, MarginLot = s.MarginLot,
                            MarginPercent = s.MarginPercent, EffectiveMargin = s.MarginApply, MarginTypeOfClient = s.MarginTypeOfClient,
                            MarginValueOfClient = s.MarginValueOfClient, BrokerageTypeOfClient = s.BrokerageTypeOfClient,
                            BrokerageValueOfClient = s.BrokerageValueOfClient, EffectiveBrokerage = s.EffectiveBrokerage, DPR = s.DPR, IPR = s.IPR
                        };
                        // Each symbol is indexed both by ID and by name; a duplicate of either
                        // overwrites only that index.
                        clsStatic.cDictSpotSymbolNew[objSymbol.SymbolID] = objSymbol;
                        clsStatic.cDictSpotSymbol[objSymbol.Symbol] = objSymbol;
                    }
                    break;
                case (ushort)enumMessageCode.LotDescriptionDownload:
                    clsStatic.lstLotDesc.Clear();
                    foreach (clsLotRow l in ReadList<clsLotRow>(bReceivePacket))
                    {
                        clsStatic.lstLotDesc.Add(new clsLotDescription() { Symbol = l.Symbol, StartDate = clsLIBFunction.SecondToDateTime(l.StartDate), LotSize = l.LotSize, LotSizeUnit = l.LotSizeUnit, PriceQuo = l.PriceQuo, PriceQuoUnit = l.PriceQuoUnit });
                    }
                    break;
                case (ushort)enumMessageCode.BrokerageDownload:
                    clsStatic.lstBrokerage.Clear();
                    foreach (clsBrokerageRow b in ReadList<clsBrokerageRow>(bReceivePacket))
                    {
                        clsStatic.lstBrokerage.Add(new clsBrokerageHolder() { Symbol = b.Symbol, BrokerageType = b.BrokerageType, TradeType = b.TradeType, StartDate = clsLIBFunction.SecondToDateTime(b.StartDate), Amount = b.Amount });
                    }
                    break;
                case (ushort)enumMessageCode.TradingSessionDownload:
                    foreach (clsSessionRow s in ReadList<clsSessionRow>(bReceivePacket))
                    {
                        // There is one entry per symbol and day. The StartTime and EndTime strings
                        // are parsed with the current culture.
                        clsStatic.cDictSymbolTradingSession[clsLIBFunction.BuildKey(s.Symbol, s.Day)] = new clsSymbolTradingSessionHolder() { Symbol = s.Symbol, Day = s.Day, IsStarted = s.IsStarted, StartTime = Convert.ToDateTime(s.StartTime), EndTime = Convert.ToDateTime(s.EndTime) };
                    }
                    break;
                case (ushort)enumMessageCode.NewsCategoryDownload:
                    foreach (clsCategoryRow c in ReadList<clsCategoryRow>(bReceivePacket))
                    {
                        // A repeated category ID overwrites the stored name.
                        clsLIBGlobalVar.cDictNewsCateory[c.CategoryID] = c.Name;
                    }
                    break;
                case (ushort)enumMessageCode.NewsDownload:
                    foreach (clsNews news in ReadList<clsNews>(bReceivePacket))
                    {
                        clsLIBGlobalVar.cDictNews.TryAdd(news.NewsID, news);
                    }
                    break;
                case (ushort)enumMessageCode.OrderBookDownload:
                    foreach (clsOrderRow o in ReadList<clsOrderRow>(bReceivePacket))
                    {
                        // Float prices go through ToString before the double conversion. That way
                        // 0.1f becomes 0.1 rather than the widened 0.100000001490116.
                        clsStatic.cDictOrderBook[o.ulOrderNo] = new clsOrderEntryHolder() { OrderNo = o.ulOrderNo, Symbol = clsCommon.GetSpotSymbolName(o.iSymbolID), Qty = o.iQty, Price = Convert.ToDouble(o.fPrice.ToString()), UpdateTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(o.iUpdateTime)), Status = clsLIBFunction.GetOrderAndTradeStatusFull(o.cStatus), OrderType = clsLIBFunction.GetOrderTypeFull(o.cOrderType), BuyOrSell = clsLIBFunction.GetBuyOrSellFull(o.cBuyOrSell), SubmissionTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(o.iSubmissionTime)), Remark = o.sRemark, Reason = clsLIBFunction.GetErrorOrResonMessage(o.shReasonCode), ExpireDate = clsCommon.GetSpotSymbolValueDateOrExpireDate(o.iSymbolID, clsLIBFunction.SecondToDateTime(o.iSubmissionTime)) };
                    }
                    break;
                case (ushort)enumMessageCode.TradeBookDownload:
                    foreach (clsOrderRow t in ReadList<clsOrderRow>(bReceivePacket))
                    {
                        // Times arrive as seconds and are stored as formatted text. Price and
                        // brokerage use the same float-to-text-to-double step as the order book.
                        clsTradeEntryHolder objTrade = new clsTradeEntryHolder() { TradeNo = t.iTradeNo, OrderNo = t.ulOrderNo, Symbol = clsCommon.GetSpotSymbolName(t.iSymbolID), OrderType = clsLIBFunction.GetOrderTypeFull(t.cOrderType), Qty = t.iQty, Price = Convert.ToDouble(t.fPrice.ToString()), BuyOrSell = clsLIBFunction.GetBuyOrSellFull(t.cBuyOrSell), SubmissionTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(t.iSubmissionTime)), UpdateTime = clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(t.iUpdateTime)), Remark = t.sRemark, Brokerage = Convert.ToDouble(t.fBrokerage.ToString()) };
                        clsSpotSymbolHolder objSpotSymbol = clsCommon.GetSpotSymbolRecord(t.iSymbolID);
                        // ExpireDate stays unset when the symbol ID is not among the downloaded
                        // symbols.
                        if (objSpotSymbol != null)
                        {
                            objTrade.ExpireDate = clsCommon.GetSpotSymbolValueDateOrExpireDate(objSpotSymbol);
                        }
                        // Trades are keyed by order number, so a later trade for the same order
                        // replaces the earlier one.
                        clsStatic.cDictTradeBook[t.ulOrderNo] = objTrade;
                        // TryAdd only fills gaps, so a row from OrderBookDownload wins. Otherwise
                        // an Executed entry is built from the trade.
                        clsStatic.cDictOrderBook.TryAdd(t.ulOrderNo, new clsOrderEntryHolder() { OrderNo = objTrade.OrderNo, Symbol = objTrade.Symbol, Qty = objTrade.Qty, Price = objTrade.Price, UpdateTime = objTrade.UpdateTime, Status = "Executed", OrderType = objTrade.OrderType, BuyOrSell = objTrade.BuyOrSell, SubmissionTime = objTrade.SubmissionTime, Remark = objTrade.Remark, Reason = "", ExpireDate = objTrade.ExpireDate });
                    }
                    break;
            }
        }
    }
}

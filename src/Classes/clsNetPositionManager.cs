namespace WELTEVIA.APP.Classes
{
    using WELTEVIA.APP.DataHolder;
    using WELTEVIAGlobalObject;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;

    /// <summary>
    /// A class to manage the net position ,net value,market price and key like MTMPAndL and MTMVpos with current rate and profit and loss
    /// </summary>
    public class clsNetPositionManager
    {
        private static readonly object objSyncLockLotDesc = new object();

        /// <summary>
        ///To get unit value
        /// </summary>
        /// <param name="unit">Unit" key</param>
        /// <returns>Unit value </returns>
        public static double GetUnitValue(string unit)
        {
           
            WELTEVIACommonLIB.Network.clsMeasurementUnit measurementUnit = null;
            if (clsStatic.cDictMeasurementUnit.TryGetValue(unit,out measurementUnit))
            {
                return measurementUnit.Value;
            }
            else
                return 1.0;

        }

        /// <summary>
        /// To Get price format according to decilam point 
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Double value rounded to at most two digits after decimal i.e { 0.## }</returns>
        /// 
        public static double PriceFormat(object value)
        {
            // Any nonzero value is rounded to at most two decimals through a formatted string. For
            // example, 12.345 gives 12.35 and 7 gives 7. The string round trip depends on the
            // current culture's decimal separator.
            if (Convert.ToDouble(value.ToString()) != 0)
            {
                return Convert.ToDouble(string.Format("{0:#0.##}", Convert.ToDouble(value.ToString())));
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// To Calculate lotvalue
        /// </summary>
        /// <param name="qty">Qty should be greater than zero</param>
        /// <param name="tradePrice">User's trade price</param>
        /// <param name="objLoDesc">LoteDescription holder</param>
        /// <returns></returns>
        public static double CalculateLotValue(int qty, double tradePrice, clsLotDescription objLoDesc)
        {
           // Value = qty*price*LotSize*unit(LotSizeUnit) / (PriceQuo*unit(PriceQuoUnit)). For
           // example, qty 2, price 50, LotSize 100 kg (1), PriceQuo 10 kg (1) gives 2*50*100/10 =
           // 1000.
           return qty == 0 ? 0.0 : ((qty * tradePrice) * objLoDesc.LotSize * GetUnitValue(objLoDesc.LotSizeUnit)) / (objLoDesc.PriceQuo * GetUnitValue(objLoDesc.PriceQuoUnit));
        }

        /// <summary>
        /// To Update net position with live price or current raate
        /// </summary>
        /// <param name="sSymbol">Symbol name</param>
        /// <param name="cDict">Concurrent Dictionary </param>
        /// <param name="isAll">Boolean to check for all netposition</param>
        public static void LiveRateNetPosition(string sSymbol, ConcurrentDictionary<string, clsNetPositionHolder> cDict, bool isAll)
        {
            try
            {
                clsNetPositionHolder objNet = null;
                if (cDict.TryGetValue(sSymbol, out objNet))
                {
                    double marketPrice = 0;
                    double lotValue = 0;
                    // A flat position keeps market price 0 and lot value 0, so MTMPAndL becomes
                    // NetValue alone.
                    if (objNet.NetQty != 0)
                    {
                        marketPrice = GetMarketPriceForNetPosition(objNet.NetQty, objNet.Symbol);
                    }

                    objNet.MarketPrice = marketPrice;

                    if (objNet.NetQty != 0)
                    {
                        clsLotDescription objLotDesc = GetLotDescriptionBySymbol(objNet.Symbol);
                        // With no lot description in effect, the method returns before MTMVPos,
                        // MTMPAndL and surveillance are updated, so those values stay stale.
                        if (objLotDesc == null)
                            return;

                        lotValue = ((marketPrice * objLotDesc.LotSize) * GetUnitValue(objLotDesc.LotSizeUnit)) / (objLotDesc.PriceQuo * GetUnitValue(objLotDesc.PriceQuoUnit)) * objNet.NetQty;
                    }
                    
                    objNet.MTMVPos = PriceFormat(lotValue);
                    // NetValue is added as stored, so the sign convention for NetValue decides
                    // whether this is a gain or a loss.
                    objNet.MTMPAndL = objNet.MTMVPos + objNet.NetValue;

                    // When the key exists, the update lambda copies values onto the existing
                    // entry, which is objNet itself, rounding MTMVPos and MTMPAndL once more.
                    cDict.AddOrUpdate(objNet.Symbol, objNet, (key, val) =>
                    {
                        val.MarketPrice = objNet.MarketPrice;
                        val.MTMVPos = PriceFormat(objNet.MTMVPos);
                        val.MTMPAndL = PriceFormat(objNet.MTMPAndL);
                        return val;
                    });
                    // Only the All dictionary drives the surveillance totals.
                    if (isAll)
                        clsSurvielanceManager.UpdateSurvielance();
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }


        /// <summary>
        /// A method to get Market Price ,if netQty <0 return ask price else return bid 
        /// </summary>
        /// <param name="netQty">Net quantity</param>
        /// <param name="sSymbol">Symbol Name</param>
        /// <returns>Live bid or ask price accordingly</returns>
        public static double GetMarketPriceForNetPosition(int netQty, string sSymbol)
        {
            double mktPrice = 0.0;
            try
            {
                double askPrice = 0.0;
                double bidPrice = 0.0;

                clsLiveRateOperation.GetLivePriceBySymbol(sSymbol,out bidPrice,out askPrice);

                // A short position is valued at ask, the price to buy back. A long position is
                // valued at bid, the price to sell.
                if (netQty < 0)
                {
                    mktPrice = askPrice;
                }
                else
                {
                    mktPrice = bidPrice;
                }
            }
            catch (Exception ex)
            {
            }
            return mktPrice;
        }


        public static clsLotDescription GetLotDescriptionBySymbol(string sSymbol)
        {
            lock (objSyncLockLotDesc)
            {
                // Picks the entry with the latest StartDate on or before today by MySystemTime.
                // Returns null if none has started yet.
                return clsStatic.lstLotDesc.Where(c => c.Symbol == sSymbol && c.StartDate <= MySystemTime.DateTime.Date).OrderByDescending(c => c.StartDate).FirstOrDefault();
            }
        }
    }
}

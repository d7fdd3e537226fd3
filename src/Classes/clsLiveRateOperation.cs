/*
 * Looks up the current bid and ask for a symbol name. It maps the name to a spot symbol ID and
 * reads that ID's entry in clsStatic.cDictSymbolWithLiveRate.
 */
namespace WELTEVIA.APP.Classes
{
    using WELTEVIACommonLIB.DataHolder;
    using WELTEVIAGlobalObject;
    using System;
    using System.Collections.Concurrent;

    class clsLiveRateOperation
    {
        /// <summary>
        /// method gets the live bid and ask price of a symbol.
        /// </summary>
        public static void GetLivePriceBySymbol(string sSymbol, out double bidPrice, out double askPrice)
        {
            try
            {
                uint iSymbolID = clsCommon.GetSpotSymbolID(sSymbol);

                clsLiveRateHolder objLR = null;
                if (clsStatic.cDictSymbolWithLiveRate.TryGetValue(iSymbolID, out objLR))
                {
                    askPrice = Convert.ToDouble(objLR.AskPrice);
                    bidPrice = Convert.ToDouble(objLR.BidPrice);
                }
                else
                {
                    // An unknown ID, or any exception during the lookup or conversion, sets both
                    // prices to 0.0. Callers therefore get zero rather than an error.
                    bidPrice = askPrice = 0.0;
                }
            }
            catch (Exception ex)
            {
                bidPrice = askPrice = 0.0;
            }
        }
    }
}

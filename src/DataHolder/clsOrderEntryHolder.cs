/*
 * One order as listed, derived from Java.Lang.Object so it can be held where a Java object is
 * needed. Times, type, side, status and expiry are kept as text.
 */
using System;

namespace WELTEVIA.APP.DataHolder
{
    public class clsOrderEntryHolder:Java.Lang.Object
    {
        public string UpdateTime { get; set; }
        public string Symbol { get; set; }
        public string OrderType { get; set; }
        public int Qty { get; set; }
        public double Price { get; set; }
        public string BuyOrSell { get; set; }
        public string SubmissionTime { get; set; }
        public string Status { get; set; }
        public string Remark { get; set; }
        public string Reason { get; set; }
        public string ExpireDate { get; set; }
        /// <summary>
        /// Unsigned 64-bit, wider than the 32-bit TradeNo of clsTradeEntryHolder.
        /// </summary>
        public ulong OrderNo { get; set; }
    }
}

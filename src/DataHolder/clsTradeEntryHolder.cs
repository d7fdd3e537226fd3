/*
 * One executed trade as listed, derived from Java.Lang.Object so it can be held where a Java
 * object is needed. TradeNo is 32-bit and OrderNo 64-bit; times and expiry are text.
 */
using Java.Lang;
using System;

namespace WELTEVIA.APP.DataHolder
{
    public class clsTradeEntryHolder : Java.Lang.Object
    {
        public UInt32 TradeNo { get; set; }
        public string UpdateTime { get; set; }        
        public string OrderType { get; set; }
        public string Symbol { get; set; }
        public int Qty { get; set; }
        public double Price { get; set; }
        public string BuyOrSell { get; set; }
        public string SubmissionTime { get; set; }        
        public string Remark { get; set; }
        public string ExpireDate { get; set; }
        public double Brokerage { get; set; }  
        public ulong OrderNo { get; set; }
    }
}

/*
 * Holds one order record as twelve string properties with get and set and no logic. Times,
 * quantity and price are text, so any parsing happens where the values are set or read.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIACommonLIB.DataHolder;

namespace WELTEVIA.APP.ViewHolder.OrderBookHolders
{
    /// <summary>
    /// With no constructor, every property starts as null until assigned.
    /// </summary>
    public class clsOrderEntryHeaderHolder
    {
        public string UpdateTime { get; set; }
        public string Symbol { get; set; }
        public string OrderType { get; set; }
        public string Qty { get; set; }
        public string Price { get; set; }
        public string BuyOrSell { get; set; }
        public string SubmissionTime { get; set; }
        public string Status { get; set; }
        public string Remark { get; set; }
        public string Reason { get; set; }
        public string ExpireDate { get; set; }
        public string OrderNo { get; set; }

    }
}

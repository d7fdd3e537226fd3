/*
 * Holds one net position record as sixteen string properties with get and set and no logic of its
 * own. Every quantity, value, price and date is kept as text, so any formatting or parsing happens
 * wherever these properties are filled in or read.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using WELTEVIACommonLIB.DataHolder;

namespace WELTEVIA.APP.ViewHolder.NetPositionHolders
{
    /// <summary>
    /// There is no constructor, so every property starts as null until a caller assigns it.
    /// </summary>
    public class clsNetPositionHeaderHolder
    {
        public string Symbol { get; set; }
        public string Name { get; set; }

        public string BuyQty { get; set; }
        public string BuyValue { get; set; }

        public string BuyPrice { get; set; }
        public string SellQty { get; set; }
        public string SellValue { get; set; }

        public string SellPrice { get; set; }
        public string NetQty { get; set; }
        public string NetValue { get; set; }
        public string NetPrice { get; set; }
        public string MarketPrice { get; set; }
        public string MTMVPos { get; set; }
        public string MTMPAndL { get; set; }
        public string ExpireDate { get; set; }
        public string Brokerage { get; set; }
    }
}

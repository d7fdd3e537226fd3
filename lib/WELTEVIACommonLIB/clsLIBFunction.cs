/*
 * Small stateless helpers: converting between DateTime and whole seconds from the epoch in
 * dtEpoch, formatting dates with the invariant culture so month names do not follow the device
 * language, joining key parts, looking up error text in clsLIBGlobalVar.cDictErrorCode, and
 * spelling out one-letter order codes.
 */
using System;
using System.Globalization;
using System.Linq;
using WELTEVIAGlobalObject;
using WELTEVIAGlobalObject.Network;

namespace WELTEVIACommonLIB
{
    public enum AlertType
    {
        Email,
        SMS,
        Voice
    }

    public static class UtilityClass
    {
        public enum MESSAGECODE : ushort
        {
            USER_PASSWORD_RESET = 143
        }
    }

    public static class clsWeakRefereceCallback
    {
    }

    public static class clsLIBFunction
    {
        /// <summary>
        /// Built without a DateTimeKind, so neither conversion shifts for time zones; seconds map
        /// to clock time exactly as given.
        /// </summary>
        static readonly DateTime dtEpoch = new DateTime(1970, 1, 1);

        public static DateTime SecondToDateTime(long seconds)
        {
            return dtEpoch.AddSeconds(seconds);
        }

        public static uint DateTimeToSecond(DateTime dt)
        {
            // Integer division of ticks drops the fraction, so 90.9 seconds after the epoch
            // becomes 90.
            return (uint)((dt - dtEpoch).Ticks / TimeSpan.TicksPerSecond);
        }

        public static string DateFormat_dd_MMM_yyyy(DateTime dt)
        {
            return dt.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
        }

        public static string DateFormat_dd_MMM_yyyy_HH_mm_ss(DateTime dt)
        {
            return dt.ToString("dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string BuildKey(params object[] parts)
        {
            // Each part goes through the invariant culture, and Convert.ToString turns null into
            // an empty string, so ("A", 5, null) gives "A_5_".
            return string.Join("_", parts.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture)));
        }

        public static string GetErrorOrResonMessage(int code)
        {
            clsErrorCode objError;
            // Code 0 never reaches the dictionary; unknown codes and null messages also give an
            // empty string.
            if (code != 0 && clsLIBGlobalVar.cDictErrorCode.TryGetValue(code, out objError))
                return objError.Message ?? "";
            return "";
        }

        public static string GetOrderAndTradeStatusFull(char status)
        {
            switch (status)
            {
                case 'P': return "Pending";
                case 'E': return "Executed";
                case 'S': return "Submitted";
                case 'R': return "Rejected";
                case 'C': return "Cancelled";
                // Letters outside the table come back unchanged, so 'X' yields "X"; the two
                // methods below follow the same rule.
                default: return status.ToString();
            }
        }

        public static string GetOrderTypeFull(char orderType)
        {
            switch (orderType)
            {
                case 'L': return "Limit";
                case 'M': return "Market";
                default: return orderType.ToString();
            }
        }

        public static string GetBuyOrSellFull(char buyOrSell)
        {
            switch (buyOrSell)
            {
                case 'B': return "Buy";
                case 'S': return "Sell";
                default: return buyOrSell.ToString();
            }
        }
    }
}

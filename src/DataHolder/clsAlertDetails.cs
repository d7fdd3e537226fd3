/*
 * Plain data for a price alert on one symbol: the live rate it watches, the column, condition and
 * value compared, the message and notification options, and a list of trigger records.
 */
using System.Collections.Generic;

namespace WELTEVIA.APP.DataHolder
{
    public class clsAlertSymbolListHolder
    {
        public WELTEVIACommonLIB.DataHolder.clsLiveRateHolder objLiveRateHolder;
        public string Name;
        public string Column;
        public string Condition;
        public double Value;
        public List<clsAlertTriggerHistory> lstTriggerHistory;
        public string Message;
        public bool IsStatusBar;
        public bool IsBeep;
        public bool IsPopup;
        /// <summary>
        /// Times are kept as text and start empty rather than null.
        /// </summary>
        public string FirstTriggerTime = string.Empty;
        public string LastTriggerTime = string.Empty;
        public string CreationTime = string.Empty;
    }

    /// <summary>
    /// One firing of an alert, with time and price both stored as text.
    /// </summary>
    public class clsAlertTriggerHistory
    {
        public string Time;
        public string Price;
    }
}

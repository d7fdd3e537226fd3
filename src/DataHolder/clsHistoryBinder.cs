/*
 * Holds one history row of trade time, bid price and ask price, all as already formatted text.
 * Each setter compares before assigning, but nothing else happens on change, so it behaves like
 * plain assignment.
 */
namespace WELTEVIA.APP.DataHolder
{
    class clsHistoryBinder
    {
        /// <summary>
        /// All three values start null until set.
        /// </summary>
        private string _tt;
        private string _bp;
        private string _ap;
        public string TradeTime
        {
            get
            {
                return _tt;
            }
            set
            {
                if (_tt != value)
                {
                    _tt = value;
                }
            }
        }
        public string BidPrice
        {
            get
            {
                return _bp;
            }
            set
            {
                if (_bp != value)
                {
                    _bp = value;
                }
            }
        }
        public string AskPrice
        {
            get
            {
                return _ap;
            }
            set
            {
                if (_ap != value)
                {
                    _ap = value;
                }
            }
        }
    }
}

namespace WELTEVIA.APP.ViewHolder.TradeBookHolders
{
    /// <summary>
    /// One string per trade book column header, named as the properties of clsTradeEntryHolder.
    /// </summary>
    public class clsTradeEntryHeaderHolder
    {
        public string TradeNo { get; set; }
        public string UpdateTime { get; set; }
        public string OrderType { get; set; }
        public string Symbol { get; set; }
        public string Qty { get; set; }
        public string Price { get; set; }
        public string BuyOrSell { get; set; }
        public string SubmissionTime { get; set; }
        public string Remark { get; set; }
        public string ExpireDate { get; set; }
        public string Brokerage { get; set; }
        public string OrderNo { get; set; }
    }
}

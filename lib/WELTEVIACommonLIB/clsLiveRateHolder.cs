/*
 * A display row for one symbol's live quote: the identifier stays numeric while every price, the
 * time and the day change are ready-formatted strings, so formatting happens before values are
 * stored.
 */
namespace WELTEVIACommonLIB.DataHolder
{
    public class clsLiveRateHolder
    {
        public uint SymbolID { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string ExpireDate { get; set; }
        public string Time { get; set; }
        public string BidPrice { get; set; }
        public string AskPrice { get; set; }
        public string LastPrice { get; set; }
        public string High { get; set; }
        public string Low { get; set; }
        public string Open { get; set; }
        public string PdClose { get; set; }
        public string DayChg { get; set; }
    }
}

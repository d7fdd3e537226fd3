/*
 * Plain data holder: two integer keys, SymbolID and SymbolIndex, plus four text fields Symbol,
 * LotDesc, DayChge and Price.
 */
namespace WELTEVIA.APP.ViewHolder.WebSiteHolders
{
    public class WebSiteItem
    {
        public int SymbolID { get; set; }
        public int SymbolIndex { get; set; }
        public string Symbol { get; set; }
        public string LotDesc { get; set; }
        public string DayChge { get; set; }
        public string Price { get; set; }
    }
}

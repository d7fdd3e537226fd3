/*
 * Aggregated buy, sell and net quantities, values and prices for one symbol, with market price,
 * mark-to-market figures, expiry text and brokerage. Nothing is computed here; every value comes
 * from the code that fills it.
 */
namespace WELTEVIA.APP.DataHolder
{
    public class clsNetPositionHolder
    {
        public string Symbol { get; set; }
        public string Name { get; set; }
        public int BuyQty { get; set; }
        public double BuyValue { get; set; }
        public double BuyPrice { get; set; }
        public int SellQty { get; set; }
        public double SellValue { get; set; }
        public double SellPrice { get; set; }
        public int NetQty { get; set; }
        public double NetValue { get; set; }
        public double NetPrice { get; set; }
        public double MarketPrice { get; set; }
        public double MTMVPos { get; set; }
        public double MTMPAndL { get; set; }
        public string ExpireDate { get; set; }
        public double Brokerage { get; set; }
    }
}

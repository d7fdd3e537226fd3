/*
 * Plain data carriers with settable properties and no behaviour: a message body, a unit with its
 * value, a per-symbol position summary and an account balance pair. Nothing here derives one
 * property from another, so callers must fill NetQty, NetValue and the rest themselves.
 */
namespace WELTEVIACommonLIB.Network
{
    public class clsMessage
    {
        public string Body { get; set; }
    }

    public class clsMeasurementUnit
    {
        public string Unit { get; set; }
        public double Value { get; set; }
    }

    public class clsNetPosition
    {
        public uint SymbolID { get; set; }
        public int BuyQty { get; set; }
        public int SellQty { get; set; }
        public int NetQty { get; set; }
        public double BuyPrice { get; set; }
        public double BuyValue { get; set; }
        public double SellPrice { get; set; }
        public double SellValue { get; set; }
        public double NetPrice { get; set; }
        public double NetValue { get; set; }
        public double Brokerage { get; set; }
        public double MTMPAndL { get; set; }
        public double MTMVPos { get; set; }
    }

    public class clsTrialBalance
    {
        public double CurrentBalance { get; set; }
        public double UtilizedMargin { get; set; }
    }
}

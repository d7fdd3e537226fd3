/*
 * Plain data record of one client's balance, margin and MTM figures, with no logic of its own.
 */
namespace WELTEVIA.APP.DataHolder
{
    public class clsSurveillanceHolder
    {
        public uint ClientID { get; set; }
        public string Name { get; set; }
        public double CurrentBalance { get; set; }
        public double MarginLimit { get; set; }
        public double UtilizedMargin { get; set; }
        public double MTMLimit { get; set; }
        public double MTMPAndL { get; set; }
    }
}

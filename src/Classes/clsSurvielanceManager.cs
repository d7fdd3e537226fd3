/*
 * Recomputes the account-level figures in the first clsStatic.lstSurveillance entry from all net
 * positions, then raises the surveillance update event.
 */
namespace WELTEVIA.APP.Classes
{
    using WELTEVIA.APP.DataHolder;
    using WELTEVIAGlobalObject;
    using System;
    using System.Linq;

    class clsSurvielanceManager
    {
        public static void UpdateSurvielance()
        {
            try
            {
                double marginLimit = 0;
                double total_MTMPAndL = clsStatic.cDictNetPositionAll.Values.Select(c => c.MTMPAndL).Sum();
                double total_Brokerage = clsStatic.cDictNetPositionAll.Values.Select(c => c.Brokerage).Sum();
                

                // Example: a balance of 1000, total MTM of 200 and brokerage of 50 give 1000 +
                // (200 - 50) = 1150.
                marginLimit = clsStatic.lstSurveillance[0].CurrentBalance + (total_MTMPAndL - total_Brokerage);
                
                clsStatic.lstSurveillance[0].MarginLimit = clsNetPositionManager.PriceFormat(marginLimit);
                clsStatic.lstSurveillance[0].MTMPAndL = clsNetPositionManager.PriceFormat(total_MTMPAndL);
                // Uses the MarginLimit rounded on the line above, so it must come after that line.
                // With MarginLimit 1150 and fMTMLimit 80, the result is 920.
                clsStatic.lstSurveillance[0].MTMLimit = clsNetPositionManager.PriceFormat((clsStatic.lstSurveillance[0].MarginLimit * Convert.ToDouble(clsStatic.objLogonResponseClient.fMTMLimit)) / 100.0);
                clsStatic.lstSurveillance[0].Name = clsStatic.objLogonResponseClient.sName;
                clsEventObjects.objEvent.RaiseUpdateSurvellance();
                
            }
            catch (Exception ex)
            {
                // An empty surveillance list or a null logon response ends up here, and the update
                // event is then not raised.
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
    }
}

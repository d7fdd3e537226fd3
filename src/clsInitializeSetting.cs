/*
 * Copies the logon response's feature flags and expiry into shared static state, then starts a
 * download and blocks until it completes, closing the download's connection afterward even when a
 * step throws.
 */
using System;
using WELTEVIA.APP.Classes;
using Android.App;
using WELTEVIACommonLIB;
using WELTEVIAGlobalObject;
using Java.Lang;
namespace WELTEVIA.APP
{
    class clsInitializeSetting
    {
        public static void IntializeSetting(clsDownload objDownload, Android.App.Activity act)
        {
            try
            {

                clsStatic.IsTradeHistoryVisible = Convert.ToBoolean(clsStatic.objLogonResponseClient.bTradeHistoryAllowed);
                clsStatic.IsNewsVisible = Convert.ToBoolean(clsStatic.objLogonResponseClient.bNewsAllowed);
                clsStatic.IsChartVisible = Convert.ToBoolean(clsStatic.objLogonResponseClient.bChartAllowed);
                // The expiry arrives as a count of seconds and is stored as display text:
                // two-digit day, short month name, four-digit year.
                clsStatic.sExpireDate = clsLIBFunction.SecondToDateTime(clsStatic.objLogonResponseClient.iExpireDate).ToString("dd MMM yyyy");

                objDownload.StartDownload();
                // Polls once a second, holding the calling thread here until the download reports
                // completion.
                while (!(objDownload.IsCompleted))
                {
                    Thread.Sleep(1000);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are only logged; the steps after the throw are skipped.
                clsErrorWrite.WriteLogFiles(ex);
            }
            finally
            {
                // Runs after success and after a logged exception alike.
                objDownload.CloseConnection();
            }
        }

       
    }
}

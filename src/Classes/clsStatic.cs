/*
 * Holds process-wide state shared by activities and helper classes as static fields. This covers
 * login details, user settings, fonts and the caches for symbols, live rates, lot descriptions,
 * orders, trades and net positions. Keyed caches are ConcurrentDictionary instances so several
 * threads can use them. The List fields have no locking of their own, and clsNetPositionManager
 * reads lstLotDesc under its own lock. The class has no reset method, so stored values persist for
 * the life of the process.
 */
namespace WELTEVIA.APP.Classes
{
    using Android.Content;
    using Android.Graphics;
    using Android.OS;
    using WELTEVIA.APP.Activity;
    using WELTEVIA.APP.DataHolder;
    using WELTEVIACommonLIB.DataHolder;
    using WELTEVIACommonLIB.Network;
    using WELTEVIAStruct;
    using System.Collections.Concurrent;
    using System.Collections.Generic;


    class clsStatic
    {
        public static MainActivity contextMainActivity;
        public static MDIActivity contextMDIActivity;

        internal static uint iUserID = 0;
        internal static string sPassword = "";
        internal static string sAdminID;
        internal static bool isTradingSwitchON = false;
        internal static int iActionBarTitle;
        
        public static string ConnectedServerIP;
        public static bool IsForceClose = false;
        public static bool IsOrderCofirmationRequired = true;
        public static string DefaultOrderPrice = "Limit";
        public static bool IsOrderFormOpened = false;

        public static Color BuyFormColor,SellFormColor;

        public static Typeface TypeFaceArialBold = null;
        public static Typeface TypeFaceArial = null;
        public static string sWhatsAppNo = "";
        public static string sSpotEmailFrom, sSpotEmailDisplayNameFrom, sSpotEmailPasswordFrom, sSpotEmailServerFrom, 
                             sSpotEmailTo, sSpotEmailDisplayNameTo;


        public static clsDownload objDownload;

        public static WELTEVIAStruct.StructureDataType.LogonResponseClient objLogonResponseClient;

        /// <summary>
        /// Keyed by symbol ID. clsLiveRateOperation reads bid and ask from here and treats a
        /// missing entry as price 0.
        /// </summary>
        public static ConcurrentDictionary<uint, clsLiveRateHolder> cDictSymbolWithLiveRate = new ConcurrentDictionary<uint, clsLiveRateHolder>();
        /// <summary>
        /// Keyed by unit name. clsNetPositionManager.GetUnitValue uses the unit's Value and falls
        /// back to 1.0 when the name is absent.
        /// </summary>
        public static ConcurrentDictionary<string, clsMeasurementUnit> cDictMeasurementUnit = new ConcurrentDictionary<string, clsMeasurementUnit>();
        /// <summary>
        /// May hold several entries per symbol. GetLotDescriptionBySymbol picks the one with the
        /// latest StartDate that is not after MySystemTime's current date.
        /// </summary>
        public static List<clsLotDescription> lstLotDesc = new List<clsLotDescription>();
        public static List<clsBrokerageHolder> lstBrokerage = new List<clsBrokerageHolder>();

        /// <summary>
        /// Bound to the main looper, so anything posted through it runs on the UI thread, whichever
        /// thread posts it.
        /// </summary>
        public static Handler mHandler = new Handler(Looper.MainLooper);
        
        public static ConcurrentDictionary<uint, clsSpotSymbolHolder> cDictSpotSymbolNew = new ConcurrentDictionary<uint, clsSpotSymbolHolder>();
        /// <summary>
        /// Keyed by symbol name. clsSymbolRegistration trims a name before looking it up here to
        /// get its ID.
        /// </summary>
        public static ConcurrentDictionary<string, clsSpotSymbolHolder> cDictSpotSymbol = new ConcurrentDictionary<string, clsSpotSymbolHolder>();
        /// <summary>
        /// clsSurvielanceManager reads and writes only element 0, so this list needs at least one
        /// entry before a surveillance update.
        /// </summary>
        public static List<clsSurveillanceHolder> lstSurveillance = new List<clsSurveillanceHolder>();

        public static ConcurrentDictionary<ulong, clsOrderEntryHolder> cDictOrderBook = new ConcurrentDictionary<ulong, clsOrderEntryHolder>();
        public static ConcurrentDictionary<ulong, clsTradeEntryHolder> cDictTradeBook = new ConcurrentDictionary<ulong, clsTradeEntryHolder>();
        public static ConcurrentDictionary<string, clsSymbolTradingSessionHolder> cDictSymbolTradingSession = new ConcurrentDictionary<string, clsSymbolTradingSessionHolder>();

        public static ConcurrentDictionary<string, clsNetPositionHolder> cDictNetPositionPrev = new ConcurrentDictionary<string, clsNetPositionHolder>();
        /// <summary>
        /// clsSurvielanceManager sums MTMPAndL and Brokerage over all values here to derive the
        /// margin figures.
        /// </summary>
        public static ConcurrentDictionary<string, clsNetPositionHolder> cDictNetPositionAll = new ConcurrentDictionary<string, clsNetPositionHolder>();
        public static ConcurrentDictionary<string, clsNetPositionHolder> cDictNetPositionToday = new ConcurrentDictionary<string, clsNetPositionHolder>();

        public static ConcurrentDictionary<string, clsAlertSymbolListHolder> cDictAlertSymbol = new ConcurrentDictionary<string, clsAlertSymbolListHolder>();


        public static bool IsTradeHistoryVisible;
        public static bool IsInternetDown = false;

        public static string sExpireDate;
        public static bool InitializationComplete = false;
        public static bool IsChartVisible,IsNewsVisible;
        internal static bool isAutoLogin;
               
    }
}

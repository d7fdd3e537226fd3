/*
 * Numeric codes carried in the shMessageCode field of each message header, grouped as codes the
 * client sends, a symbol registration request and codes it receives. Whether a frame carries a
 * trailing data length is decided per code by clsStructOperation.IsDynamicMessage, not here, so a
 * new variable-length code must be added to that set as well.
 */
namespace WELTEVIAStruct
{
    public enum SendMessageType : ushort
    {
        Ping_Pong = 100,
        Dual_Login = 139,
        BroadcastKillApp = 146,
        Reconnect_Logon = 154,
        NetPositionPrev = 1009,
        NetPositionAll = 1010,
        NetPositionToday = 1011,
        Surveillance = 1012
    }

    public enum REQUEST_CODES : ushort
    {
        SYMBOL_REGISTRATION = 151
    }

    public enum enumMessageCode : ushort
    {
        LogonResponse = 102,
        OrderEntry = 111,
        TradeEntry = 132,
        OrderCacelationUpdate = 133,
        EditOrderEntry = 134,
        OrderEntryUpdate = 135,
        TradeEntryUpdate = 136,
        ResetPasswordSMS = 137,
        ResetPasswordSMSFailed = 138,
        ServerClosed = 140,
        MarketOpen = 141,
        MarketClosed = 142,
        /// <summary>
        /// Same value as UtilityClass.MESSAGECODE.USER_PASSWORD_RESET.
        /// </summary>
        UserPasswordReset = 143,
        TradingAlert = 144,
        TradingAlertPermission = 145,
        EditTrade = 147,
        DeleteTrade = 148,
        LiveRate = 152,
        LogonRequest = 153,
        CancelAllOrders = 160,
        ReLoadOrderEntry = 163,
        FlashMessage = 166,
        ErrorCodeDownload = 1001,
        MeasurementUnitDownload = 1002,
        SpotSymbolDownload = 1003,
        LotDescriptionDownload = 1004,
        BrokerageDownload = 1005,
        TradingSessionDownload = 1006,
        OrderBookDownload = 1007,
        TradeBookDownload = 1008,
        NewsCategoryDownload = 1025,
        NewsDownload = 1026,
        SymbolInfoChanged = 10009,
        BrokerageChanged = 10011
    }
}

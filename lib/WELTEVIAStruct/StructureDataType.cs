/*
 * Wire layouts for messages exchanged with the server. Each struct is packed with no padding and
 * fields follow in declaration order; strings are fixed-width ANSI buffers, chars take one byte
 * under CharSet.Ansi, and bools marked I1 take one byte, so Marshal.SizeOf gives the exact count
 * StructToBytes produces. Every message starts with MessageHeader, and the structs carrying
 * variable data keep a 32-bit length at offset 4, where ReadFrame and CreateStructDataMessage look
 * for it.
 */
using System.Runtime.InteropServices;

namespace WELTEVIAStruct
{
    public static class StructureDataType
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct MessageHeader
        {
            /// <summary>
            /// Little-endian size at offset 0: the whole frame for fixed messages, only the fixed
            /// part for variable-data codes.
            /// </summary>
            public ushort shMessageSize;
            /// <summary>
            /// Code at offset 2; TCPProxy reads it from these bytes to pass to its handler.
            /// </summary>
            public ushort shMessageCode;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct DynamicDataHeader
        {
            public MessageHeader structMessageHeader;
            /// <summary>
            /// Count of bytes after this 8-byte header; ReadFrame rejects values below zero or
            /// above 64 MiB.
            /// </summary>
            public int iDynamicDataLength;
        }

        /// <summary>
        /// 12 bytes: header, data length and user ID; CreateDownloadRequest sets the size to 12 and
        /// leaves the length at zero, so nothing follows.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct DownloadRequest
        {
            public MessageHeader structMessageHeader;
            public int iDynamicDataLength;
            public uint iUserID;
        }

        /// <summary>
        /// 286 bytes: 4 of header, 4 of user ID, 50, 20 and 200 string bytes, then a float and an
        /// int of 4 bytes each.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct LogonRequestClient
        {
            public MessageHeader structMessageHeader;
            public uint iUserID;
            /// <summary>
            /// A longer value is cut to fit the fixed buffer, which is kept zero-terminated.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)] public string sPassword;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)] public string sAdminID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)] public string sDeviceInfo;
            public float fApplicationVersion;
            public int iAppType;
        }

        /// <summary>
        /// 388 bytes; the ten one-byte flags at the end follow without gaps because of Pack = 1,
        /// and changing any field moves every later offset, so both ends must agree.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct LogonResponseClient
        {
            public MessageHeader structMessageHeader;
            public short shLogonStatus;
            /// <summary>
            /// I1 keeps the bool to one byte instead of the four-byte default for a marshalled
            /// bool.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)] public bool bIsBlocked;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)] public string sBlockMessage;
            public short shReasonCode;
            public uint iLoginTime;
            public uint iExpireDate;
            public float fAppVersion;
            public short shDaysLeft;
            [MarshalAs(UnmanagedType.I1)] public bool bIsResetPassword;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)] public string sAccessKey;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)] public string sName;
            public float fMTMLimit;
            [MarshalAs(UnmanagedType.I1)] public bool bTradeHistoryAllowed;
            [MarshalAs(UnmanagedType.I1)] public bool bNewsAllowed;
            [MarshalAs(UnmanagedType.I1)] public bool bChartAllowed;
            [MarshalAs(UnmanagedType.I1)] public bool bIsTradingMarketStatus;
            [MarshalAs(UnmanagedType.I1)] public bool bIsEmailAlertAllowed;
            [MarshalAs(UnmanagedType.I1)] public bool bIsSmsAlertAllowed;
            [MarshalAs(UnmanagedType.I1)] public bool bIsVoiceAlertAllowed;
            [MarshalAs(UnmanagedType.I1)] public bool bIsEmailAlertOn;
            [MarshalAs(UnmanagedType.I1)] public bool bIsSmsAlertOn;
            [MarshalAs(UnmanagedType.I1)] public bool bIsVoiceAlertOn;
        }

        /// <summary>
        /// 28 bytes: header, user ID and a 20-byte number field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct ResetPasswordSMS
        {
            public MessageHeader structMessageHeader;
            public uint iUserID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)] public string sMobileNo;
        }

        /// <summary>
        /// 74 bytes: header, user ID, 50-byte access key, three uint times and an int.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct ReLogonRequestClient
        {
            public MessageHeader structMessageHeader;
            public uint iUserID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)] public string sAccessKey;
            public uint iExpireDate;
            public uint iLoginTime;
            public uint iOrderUpdateTime;
            public int iAppType;
        }

        /// <summary>
        /// 40 bytes: header, symbol ID, seven floats and a uint time.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct LiveRate
        {
            public MessageHeader structMessageHeader;
            public uint iSymbolID;
            public float fBid;
            public float fAsk;
            public float fLast;
            public float fOpen;
            public float fHigh;
            public float fLow;
            public float fClose;
            public uint iTime;
        }

        /// <summary>
        /// 122 bytes; order type and side are single bytes such as 'L' or 'M' and 'B' or 'S', which
        /// clsLIBFunction spells out.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct OrderEntry
        {
            public MessageHeader structMessageHeader;
            public uint iUserID;
            public uint iSymbolID;
            public int iQty;
            public float fPrice;
            public char cOrderType;
            public char cBuyOrSell;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)] public string sRemark;
        }

        /// <summary>
        /// 137 bytes; the 64-bit order number sits at offset 4 with no alignment gap.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct OrderEntryResponse
        {
            public MessageHeader structMessageHeader;
            public ulong ulOrderNo;
            public uint iSymbolID;
            public int iQty;
            public float fPrice;
            public char cStatus;
            public char cOrderType;
            public char cBuyOrSell;
            public uint iSubmissionTime;
            public uint iUpdateTime;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)] public string sRemark;
            public short shReasonCode;
        }

        /// <summary>
        /// 125 bytes: header, order number, user ID, quantity, price, a one-byte type and a
        /// 100-byte remark.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct EditOrderEntry
        {
            public MessageHeader structMessageHeader;
            public ulong ulOrderNo;
            public uint iUserID;
            public int iQty;
            public float fPrice;
            public char cOrderType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)] public string sRemark;
        }

        /// <summary>
        /// 127 bytes; the status byte directly follows the order number.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct EditOrderEntryRes
        {
            public MessageHeader structMessageHeader;
            public ulong ulOrderNo;
            public char cStatus;
            public uint iUpdateTime;
            public int iQty;
            public float fPrice;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)] public string sRemark;
            public short shReasonCode;
        }

        /// <summary>
        /// 142 bytes, with the one-byte type and side between symbol ID and quantity.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct TradeEntryResponse
        {
            public MessageHeader structMessageHeader;
            public ulong ulOrderNo;
            public uint iTradeNo;
            public uint iSymbolID;
            public char cOrderType;
            public char cBuyOrSell;
            public int iQty;
            public float fPrice;
            public float fBrokerage;
            public uint iSubmissionTime;
            public uint iUpdateTime;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)] public string sRemark;
        }

        /// <summary>
        /// 12 bytes: header plus the 64-bit order number.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct OrderCacelationReq
        {
            public MessageHeader structMessageHeader;
            public ulong ulOrderNo;
        }

        /// <summary>
        /// 19 bytes; the status byte sits directly before the reason code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct OrderCacelationRes
        {
            public MessageHeader structMessageHeader;
            public ulong ulOrderNo;
            public uint iUpdateTime;
            public char cStatus;
            public short shReasonCode;
        }

        /// <summary>
        /// 120 bytes: header, order number, quantity, price and a 100-byte remark.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct EditTradeRes
        {
            public MessageHeader structMessageHeader;
            public ulong ulOrderNo;
            public int iQty;
            public float fPrice;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)] public string sRemark;
        }

        /// <summary>
        /// 8 bytes: header and one uint time.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct ReLoadOrderEntry
        {
            public MessageHeader structMessageHeader;
            public uint iOrderUpdateTime;
        }

        /// <summary>
        /// 7 bytes: header, a 16-bit alert type and a one-byte flag.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct TradingAlertNotificationClient
        {
            public MessageHeader structMessageHeader;
            public ushort shAlertType;
            [MarshalAs(UnmanagedType.I1)] public bool bValue;
        }

        /// <summary>
        /// 192 bytes of fixed part; iDynamicDataLength at offset 4 is where CreateStructDataMessage
        /// writes the length of the data that follows.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct AddChangeSpotSymbol
        {
            public MessageHeader structMessageHeader;
            public int iDynamicDataLength;
            public uint iSymbolID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)] public string sSymbol;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)] public string sDesc;
            public short shValueDate;
            public short shMaxLotSize;
            public uint iExpireDate;
            public char cDateApply;
            public char cMarginApply;
            public float fIncDec;
            public float fMarginLot;
            public float fMarginPercent;
            public float fDPR;
            public float fIPR;
        }

        /// <summary>
        /// 13 bytes; iBrokerageLength also sits at offset 4, the slot ReadFrame reads as the data
        /// length for variable-data codes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct UpdateBrokerage
        {
            public MessageHeader structMessageHeader;
            public int iBrokerageLength;
            public uint iSymbolID;
            public char sEffectiveBrokerage;
        }
    }
}

/*
 * Process-wide state shared by the network layer and the screens: the proxy, the current session
 * state, a login or socket state byte, and concurrent dictionaries of error codes, news and news
 * categories that are filled and read from different places.
 */
using System.Collections.Concurrent;
using WELTEVIAGlobalObject.Network;

namespace WELTEVIAGlobalObject
{
    public static class clsLIBGlobalVar
    {
        public enum LoginState : byte
        {
            Logon = 1,
            Logout = 2,
            Error = 3,
            Reconnection = 4
        }

        public static TCPProxy objTcpSocket;
        /// <summary>
        /// Volatile so the receive thread sees a replacement; TCPProxy compares against it before
        /// raising the closed event.
        /// </summary>
        public static volatile clsTcpState objTcpState;
        public static volatile byte CurLoginStateVar;
        public static ConcurrentDictionary<int, clsErrorCode> cDictErrorCode = new ConcurrentDictionary<int, clsErrorCode>();
        public static ConcurrentDictionary<uint, clsNews> cDictNews = new ConcurrentDictionary<uint, clsNews>();
        public static ConcurrentDictionary<uint, string> cDictNewsCateory = new ConcurrentDictionary<uint, string>();
        public static string LogFileDirPath;
    }

    public static class clsNetworkInfo
    {
        public enum enumTCPState : byte
        {
            None = 0,
            Connected = 1,
            Disconnected = 2,
            Error = 3,
            Reconnecting = 4
        }

        public static class enumLoginState
        {
            public const byte Connected = 1;
        }
    }

    public static class clsConnectionStatus
    {
        public static void SetTcpSocketState(byte state)
        {
            // The same byte takes values from LoginState and enumTCPState, whose numbers overlap
            // (1 is Logon and also Connected), so readers must know which set the writer used.
            clsLIBGlobalVar.CurLoginStateVar = state;
        }

        public static void SetTcpSocketState(clsNetworkInfo.enumTCPState state)
        {
            SetTcpSocketState((byte)state);
        }
    }
}

/*
 * Acts as a hub for app-wide notifications. Each event has a Raise method that calls its handlers,
 * if there are any, synchronously on the caller's thread and passes the arguments on unchanged.
 * Other classes raise events through the shared clsEventObjects.objEvent instance, as
 * clsSymbolRegistration does with RaiseReadPoint and clsSurvielanceManager does with
 * RaiseUpdateSurvellance. Subscribers attach handlers with +=. Apart from the handler lists no
 * state is kept; if a handler throws, the remaining handlers are skipped and the exception reaches
 * the raiser.
 */
namespace WELTEVIA.APP.Classes
{
    using WELTEVIA.APP.DataHolder;
    using WELTEVIACommonLIB.DataHolder;
    using WELTEVIACommonLIB.Network;
    using WELTEVIAGlobalObject;
    using WELTEVIAStruct;
    
    public class clsEvents
    {
        public event DelLogoutApp OnLogoutApp;
        public void RaiseLogoutApp()
        {
            // With no subscriber the event field is null, so this check turns a raise into a no-op
            // instead of a NullReferenceException.
            if (OnLogoutApp != null)
            {
                OnLogoutApp();
            }
        }

        public event DelFinishApp OnFinishApp;
        public void RaiseFinishApp()
        {
            if (OnFinishApp != null)
            {
                OnFinishApp();
            }
        }

        public event DelLogoutApp OnFinishChildActivity;
        public void RaiseFinishChildActivity()
        {
            if (OnFinishChildActivity != null)
            {
                OnFinishChildActivity();
            }
        }

        public event DelStartWebSite OnStartWebSite;
        public void RaiseStartWebSite()
        {
            if (OnStartWebSite != null)
            {
                OnStartWebSite();
            }
        }

        public event DelStartLogin OnStartLogin;
        public void RaiseStartLogin()
        {
            if (OnStartLogin != null)
            {
                OnStartLogin();
            }
        }

        public event DelSplashCompleted OnSplashCompleted;
        public void RaiseSplashCompleted()
        {
            if (OnSplashCompleted != null)
            {
                OnSplashCompleted();
            }
        }

        public event DelStartKeepAliveTimer OnStartKeepAliveTimer;
        public void RaiseStartKeepAliveTimer()
        {
            if (OnStartKeepAliveTimer != null)
            {
                OnStartKeepAliveTimer();
            }
        }

        public event DelLoginSuccess OnLoginSuccess;
        public void RaiseLoginSuccess()
        {
            if (OnLoginSuccess != null)
            {
                OnLoginSuccess();
            }
        }


        public event DelReadPoint OnReadPoint;
        /// <summary>
        /// Raised by clsSymbolRegistration when a symbol that is already registered is added again.
        /// Listeners are told about the symbol without a new registration message being sent.
        /// </summary>
        public void RaiseReadPoint(uint iSymbolID)
        {
            if (OnReadPoint != null)
            {
                OnReadPoint(iSymbolID);
            }
        }

        public event DelEnableApplicationHandler OnEnableApplication;
        /// <summary>
        /// Enable and disable are separate events with their own delegate types, so a handler must
        /// subscribe to both to follow the pair.
        /// </summary>
        public void RaiseEnableApplication()
        {
            if (OnEnableApplication != null)
            {
                OnEnableApplication();
            }
        }

        public event DelDisableApplicationHandler OnDisableApplication;
        public void RaiseDisableApplication()
        {
            if (OnDisableApplication != null)
            {
                OnDisableApplication();
            }
        }

        public event DelUpdateSurvellance OnUpdateSurvellance;
        /// <summary>
        /// Raised by clsSurvielanceManager.UpdateSurvielance after the first surveillance entry has
        /// been recomputed, so handlers can read the fresh MarginLimit, MTMPAndL and MTMLimit.
        /// </summary>
        public void RaiseUpdateSurvellance()
        {
            if (OnUpdateSurvellance != null)
            {
                OnUpdateSurvellance();
            }
        }

        public event DelNetPositionChangedHandler OnNetPositionChanged;
        /// <summary>
        /// Passes the symbol name, which is the same string key type used by clsStatic's net
        /// position dictionaries.
        /// </summary>
        public void RaiseOnNetPositionChanged(string sSymbol)
        {
            if (OnNetPositionChanged != null)
            {
                OnNetPositionChanged(sSymbol);
            }
        }

        public event BroadCastHandler OnBroadCastReceived;
        /// <summary>
        /// Every handler receives the same clsLiveRateHolder reference, so a change made by one
        /// handler is seen by the handlers after it.
        /// </summary>
        public void RaiseBroadCastReceived(clsLiveRateHolder objLiveRate)
        {
            if (OnBroadCastReceived != null)
            {
                OnBroadCastReceived(objLiveRate);
            }
        }


        public event SocketDataArrivalHandler OnSocketDataArrival;
        /// <summary>
        /// The packet array is passed by reference. All handlers see the same bytes, and one that
        /// alters them alters them for the rest.
        /// </summary>
        public void RaiseSocketDataArrival(ushort msgCode, byte[] bReceivePacket)
        {
            if (OnSocketDataArrival != null)
            {
                OnSocketDataArrival(msgCode, bReceivePacket);
            }
        }


        public event DelOrderPlacedHandler OnOrderPlaced;
        public void RaiseOrderPlaced(WELTEVIAStruct.StructureDataType.OrderEntry objStruct)
        {
            if (OnOrderPlaced != null)
            {
                OnOrderPlaced(objStruct);
            }
        }


        public event DelOrderEntryChangedHandler OnOrderEntryChanged;
        /// <summary>
        /// The order number matches the ulong key type of clsStatic.cDictOrderBook and
        /// cDictTradeBook.
        /// </summary>
        public void RaiseOrderEntryChanged(ulong orderNo)
        {
            if (OnOrderEntryChanged != null)
            {
                OnOrderEntryChanged(orderNo);
            }
        }


        public event DelTradeEntryRemovedHandler OnTradeEntryRemoved;
        public void RaiseTradeEntryRemoved(ulong orderNo)
        {
            if (OnTradeEntryRemoved != null)
            {
                OnTradeEntryRemoved(orderNo);
            }
        }


        public event DelTradeEntryChangedHandler OnTradeEntryChanged;
        public void RaiseTradeEntryChanged(ulong orderNo)
        {
            if (OnTradeEntryChanged != null)
            {
                OnTradeEntryChanged(orderNo);
            }
        }

        public event DelNotifySymbolInfoChanged OnNotifySymbolInfoChanged;
        public void RaiseNotifySymbolInfoChanged(string sSymbol)
        {
            if (OnNotifySymbolInfoChanged != null)
            {
                OnNotifySymbolInfoChanged(sSymbol);
            }
        }

        public event NewsArrivedHandler OnNewsArrived;
        public void RaiseNewsArrived(uint iNewsID)
        {
            if (OnNewsArrived != null)
            {
                OnNewsArrived(iNewsID);
            }
        }


        /// <summary>
        /// These delegate types are nested in this class and each event above uses one of them.
        /// Their parameter lists decide what each Raise method forwards.
        /// </summary>
        public delegate void NewsArrivedHandler(uint iNewsID);

        public delegate void DelEnableApplicationHandler();
        public delegate void DelDisableApplicationHandler();

        public delegate void BroadCastHandler(clsLiveRateHolder objLiveRate);

        public delegate void SocketDataArrivalHandler(ushort msgCode, byte[] bReceivePacket);

        public delegate void DelNotifySymbolInfoChanged(string sSymbol);

        public delegate void DelLogoutApp();
        public delegate void DelFinishApp();
        public delegate void DelStartWebSite();
        public delegate void DelStartLogin();
        public delegate void DelFinishChildActivity();
        public delegate void DelSplashCompleted();
        public delegate void DelStartKeepAliveTimer();
        public delegate void DelLoginSuccess();
        public delegate void DelReadPoint(uint iSymbolID);
        
        public delegate void DelUpdateSurvellance();
        public delegate void DelNetPositionChangedHandler(string sSymbol);
        public delegate void DelOrderPlacedHandler(WELTEVIAStruct.StructureDataType.OrderEntry objStruct);
        public delegate void DelOrderEntryChangedHandler(ulong orderNo);
        public delegate void DelTradeEntryRemovedHandler(ulong orderNo);
        public delegate void DelTradeEntryChangedHandler(ulong orderNo);
    }
}

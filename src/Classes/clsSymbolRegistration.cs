/*
 * Tracks which symbol IDs the app needs, and sends the whole registered list to the server
 * whenever that list changes. Callers add or remove symbols by name, by list or by ID; the name
 * overloads resolve the ID through clsStatic.cDictSpotSymbol and then call the ID overload. A
 * running list counts each use of an ID, while a dictionary holds each ID once, so a symbol stays
 * registered until its last use is removed. RegisterTask resends the list in the background, and
 * ClearAll resets all of this state.
 */
namespace WELTEVIA.APP.Classes
{
    using Android.Util;
    using WELTEVIA.APP.DataHolder;
    using WELTEVIAGlobalObject;
    using WELTEVIAStruct;
    using Java.Lang;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;


    class clsSymbolRegistration
    {
        #region Member_Variables

        /// <summary>
        /// Holds each registered ID once, as both key and value. Its values form the list sent with
        /// SYMBOL_REGISTRATION.
        /// </summary>
        private static ConcurrentDictionary<uint, uint> sListRegisteredSymbols = new ConcurrentDictionary<uint, uint>();
        /// <summary>
        /// A synchronized list that may hold one ID several times, once per add, so it acts as a
        /// use count.
        /// </summary>
        private static ArrayList sArrayListRunningSymbols = ArrayList.Synchronized(new ArrayList());

        #endregion



        #region Registration_Async_Task


        private static RegistrationTask tskRegistration;

        /// <summary>
        /// Each RegisterTask call queues one marker; the string's content is never read.
        /// </summary>
        static ConcurrentQueue<string> cqReg = new ConcurrentQueue<string>();
        /**
        * <summary>
        * A class run on other thread than UI thread. This task sends the list of registered symbols to the connected server.
        * </summary>
        */
        public class RegistrationTask : AsyncTaskExecutorService<Java.Lang.Object, Java.Lang.Object, Java.Lang.Object>
        {
            protected override void OnPreExecute()
            {
                base.OnPreExecute();

            }

            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                string str;
                // One marker leads to one send, and the loop then drains the rest. Requests queued
                // before the drain therefore collapse into a single message.
                if (cqReg.TryDequeue(out str))
                {
                    clsStructOperation.SendDynamicDataStringMessage((ushort)REQUEST_CODES.SYMBOL_REGISTRATION, sListRegisteredSymbols.Values.ToList<uint>(), WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpState);
                    Log.Info("WELTEVIA", sListRegisteredSymbols.Values.Count + "          Restration");

                    while (cqReg.TryDequeue(out str)) ;
                }
               
                return null;
            }

            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);

            }
        }
        #endregion



        #region Public_Methods



        internal static void CheckAndUpdateRegistration(string sSymbol, bool IsAdd)
        {
            clsSpotSymbolHolder objSymbolHolder;

            if (!clsStatic.cDictSpotSymbol.TryGetValue(sSymbol.Trim(), out objSymbolHolder))
                return;

            CheckAndUpdateRegistration(objSymbolHolder.SymbolID, IsAdd);
        }

        public static void CheckAndUpdateRegistration(List<string> sList, bool IsAdd)
        {
            for (int i = 0; i < sList.Count; i++)
            {
                if (sList[i].Trim() == "")
                    continue;

                CheckAndUpdateRegistration(sList[i], IsAdd);
            }
        }

        internal static void CheckAndUpdateRegistration(uint iSymbolID, bool IsAdd)
        {
            try
            {
                if (IsAdd)
                {
                    sArrayListRunningSymbols.Add(iSymbolID);
                    // Example: adding ID 7 twice leaves two entries in the running list but one in
                    // the dictionary. Only the first add sends the list; the second raises
                    // ReadPoint.
                    if (!sListRegisteredSymbols.ContainsKey(iSymbolID))
                    {
                        sListRegisteredSymbols.TryAdd(iSymbolID, iSymbolID);
                        clsStructOperation.SendDynamicDataStringMessage((ushort)REQUEST_CODES.SYMBOL_REGISTRATION, sListRegisteredSymbols.Values.ToList<uint>(), WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpState);
                    }
                    else
                    {
                        clsEventObjects.objEvent.RaiseReadPoint(iSymbolID);
                    }
                }
                else
                {
                    // ArrayList.Remove drops only the first match. After two adds of ID 7, one
                    // remove leaves it registered, and the second remove unregisters it and
                    // resends the list.
                    sArrayListRunningSymbols.Remove(iSymbolID);

                    if (sArrayListRunningSymbols.IndexOf(iSymbolID) == -1)
                    {
                        uint temp;
                        sListRegisteredSymbols.TryRemove(iSymbolID, out temp);
                        clsStructOperation.SendDynamicDataStringMessage((ushort)REQUEST_CODES.SYMBOL_REGISTRATION, sListRegisteredSymbols.Values.ToList<uint>(), WELTEVIAGlobalObject.clsLIBGlobalVar.objTcpState);
                    }
                }
            }
            catch
            { }
        }

        public static void RegisterTask()
        {
            cqReg.Enqueue("");

            // A new task starts only when none exists or the previous one has finished; otherwise
            // only the marker is queued.
            if (tskRegistration == null || tskRegistration.IsCompleted)
            {
                tskRegistration = new RegistrationTask();
                tskRegistration.ExecuteOnExecutor();
            }
        }
        public static void ClearAll()
        {
            if(tskRegistration!=null)
            tskRegistration.Cancel(true);
            cqReg.Clear();
            sListRegisteredSymbols.Clear();
            sArrayListRunningSymbols.Clear();
            tskRegistration = null;
        }

        #endregion



    }
}

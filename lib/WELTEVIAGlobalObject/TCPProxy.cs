/*
 * A client TCP link that cuts the byte stream into whole messages. SyncConnect opens an IPv4
 * socket within three seconds, SyncSocketConnected stores the state and starts a background thread
 * that reads frames with clsStructOperation.ReadFrame and raises OnSocketDataArrival for each, and
 * Send writes packets under a lock on the state. When reading stops, the loop decides whether the
 * link dropped by itself. OnSocketConnectionClosed fires only then, never after DisconnectClient,
 * and only for the session in clsLIBGlobalVar.objTcpState or when none is held.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using WELTEVIAStruct;

namespace WELTEVIAGlobalObject
{
    public delegate void DelSocketDataArrivalHandler(ushort msgCode, byte[] bReceivePacket, clsTcpState state);
    public delegate void DelSocketConnectionClosedHandler(clsTcpState state);

    public class clsTcpState
    {
        public Socket wSocket;
        /// <summary>
        /// Set by DisconnectClient before closing and read on the receive thread; volatile so that
        /// thread sees the change.
        /// </summary>
        internal volatile bool bClosedLocally;
    }

    public class TCPProxy
    {
        public const int ConnectTimeoutMs = 3000;

        public event DelSocketDataArrivalHandler OnSocketDataArrival;
        public event DelSocketConnectionClosedHandler OnSocketConnectionClosed;
        /// <summary>
        /// Reset to zero on the receive thread whenever a frame arrives.
        /// </summary>
        public int LastLoginRecivedDurationMs;

        public clsTcpState ConnectedState { get; private set; }

        public clsTcpState SyncConnect(string host, int port, ProtocolType p)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, p);
            try
            {
                // A refused connection makes Wait throw, and a late one throws TimeoutException;
                // either way the catch closes the socket and returns null.
                if (!s.ConnectAsync(host, port).Wait(ConnectTimeoutMs))
                    throw new TimeoutException("Connect to " + host + ":" + port + " timed out");
                s.NoDelay = true;
                return new clsTcpState() { wSocket = s };
            }
            catch
            {
                s.Close();
                return null;
            }
        }

        public void SyncSocketConnected(clsTcpState state)
        {
            ConnectedState = state;
            Thread th = new Thread(() => ReceiveLoop(state)) { IsBackground = true, Name = "TCPProxy receive" };
            th.Start();
        }

        void ReceiveLoop(clsTcpState state)
        {
            Socket s = state.wSocket;
            bool bDropped;
            try
            {
                using (NetworkStream ns = new NetworkStream(s, false))
                {
                    byte[] bMsg;
                    while ((bMsg = clsStructOperation.ReadFrame(ns)) != null)
                    {
                        LastLoginRecivedDurationMs = 0;
                        try
                        {
                            // The code comes from bytes 2 and 3 of the frame; handler exceptions
                            // are logged so one message cannot stop the loop.
                            OnSocketDataArrival?.Invoke(BitConverter.ToUInt16(bMsg, 2), bMsg, state);
                        }
                        catch (Exception ex)
                        {
                            clsErrorWrite.WriteLogFiles(ex);
                        }
                    }
                }
                // A null frame means the stream ended between messages; after a short pause the
                // socket's Connected flag decides whether that counts as a drop.
                Thread.Sleep(50);
                bDropped = s.Connected;
            }
            catch (IOException ex)
            {
                SocketError err = (ex.InnerException as SocketException)?.SocketErrorCode ?? SocketError.SocketError;
                // A stream that ends inside a frame raises EndOfStreamException with no inner
                // SocketException, so it counts as a drop; aborts and interrupts from a local
                // close do not.
                bDropped = err != SocketError.ConnectionAborted && err != SocketError.OperationAborted && err != SocketError.Interrupted;
            }
            catch (InvalidDataException)
            {
                bDropped = true;
            }
            catch (ObjectDisposedException)
            {
                bDropped = false;
            }
            catch (InvalidOperationException)
            {
                bDropped = false;
            }
            bDropped = bDropped && !state.bClosedLocally;
            try
            {
                s.Close();
            }
            catch
            {
            }
            clsTcpState objSession = clsLIBGlobalVar.objTcpState;
            // A link whose state has been replaced in the global raises no event.
            if (bDropped && (objSession == null || objSession == state))
            {
                try
                {
                    OnSocketConnectionClosed?.Invoke(state);
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            }
        }

        public void Send(byte[] packet, clsTcpState state)
        {
            Socket s = state?.wSocket;
            if (s == null || !s.Connected)
                throw new SocketException((int)SocketError.NotConnected);
            // Locking on the state keeps packets from two threads from interleaving on one socket.
            lock (state)
            {
                s.Send(packet);
            }
        }

        public void Send<T>(T msg, clsTcpState state) where T : struct
        {
            Send(clsStructOperation.StructToBytes(msg), state);
        }

        public void DisconnectClient(clsTcpState state)
        {
            if (state == null)
                return;
            // Marked before the socket closes, so the receive loop sees it and stays silent.
            state.bClosedLocally = true;
            Socket s = state.wSocket;
            if (s == null)
                return;
            try
            {
                s.Shutdown(SocketShutdown.Both);
            }
            catch
            {
            }
            s.Close();
        }
    }
}

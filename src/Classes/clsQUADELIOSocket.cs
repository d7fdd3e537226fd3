/*
 * Keeps one ClientWebSocket to the rate feed URL held under the Url key of the RateFeed section in
 * config.ini. ConnectSync connects under a lock, raises OnWSOpen and starts a background thread.
 * That thread joins frames into whole text messages for OnWSMessage. When the socket closes or
 * fails, the thread aborts it and raises OnWSClose with the reason. Send and
 * CloseWebsocketConnection do nothing unless the socket is open.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace WELTEVIA.APP.Classes
{
    public class clsQUADELIOSocket
    {
        public delegate void DelWSHandler(string text);
        public event DelWSHandler OnWSMessage;
        public event DelWSHandler OnWSOpen;
        public event DelWSHandler OnWSClose;

        ClientWebSocket ws;
        readonly object objLock = new object();

        public bool IsConnected
        {
            get { return ws != null && ws.State == WebSocketState.Open; }
        }

        /// <summary>
        /// A ClientWebSocket can connect only once, so every new connection needs a fresh instance.
        /// </summary>
        public void SetWebSocketSharpEvents()
        {
            ws = new ClientWebSocket();
        }

        public void ConnectSync()
        {
            lock (objLock)
            {
                if (IsConnected)
                    return;
                // Only a socket still in state None is reused for this attempt.
                if (ws == null || ws.State != WebSocketState.None)
                    SetWebSocketSharpEvents();
                // The receive thread keeps this instance, so replacing ws later does not redirect
                // a loop that is already running.
                ClientWebSocket socket = ws;
                try
                {
                    // A connect slower than five seconds aborts quietly, raising neither event. A
                    // failure, including an absent Url setting, raises OnWSClose with the inner
                    // exception's message.
                    if (!socket.ConnectAsync(new Uri(clsConfigReader.GetSetting("RateFeed", "Url")), CancellationToken.None).Wait(5000))
                    {
                        socket.Abort();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    OnWSClose?.Invoke(ex.GetBaseException().Message);
                    return;
                }
                OnWSOpen?.Invoke("open");
                new Thread(() => ReceiveLoop(socket)) { IsBackground = true }.Start();
            }
        }

        void ReceiveLoop(ClientWebSocket socket)
        {
            byte[] buffer = new byte[8192];
            MemoryStream msMessage = new MemoryStream();
            string reason = "";
            try
            {
                // The loop keeps reading in CloseSent after CloseWebsocketConnection, so the
                // server's close reply is seen and its description reported.
                while (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseSent)
                {
                    WebSocketReceiveResult result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        reason = result.CloseStatusDescription;
                        break;
                    }
                    // Frames build up until EndOfMessage. A 20000-byte text arrives as 8192, 8192
                    // and 3616 bytes and is raised once; binary messages are dropped.
                    msMessage.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        if (result.MessageType == WebSocketMessageType.Text)
                            OnWSMessage?.Invoke(Encoding.UTF8.GetString(msMessage.ToArray()));
                        msMessage.SetLength(0);
                    }
                }
            }
            catch (Exception ex)
            {
                reason = ex.GetBaseException().Message;
            }
            socket.Abort();
            OnWSClose?.Invoke(reason);
        }

        public void CloseWebsocketConnection()
        {
            lock (objLock)
            {
                try
                {
                    // Sends the close frame without waiting for the server's reply. The receive
                    // loop then raises OnWSClose.
                    if (IsConnected)
                        ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(2000);
                }
                catch
                {
                    ws.Abort();
                }
            }
        }

        /// <summary>
        /// Send does not take the lock, and text is dropped silently when the socket is not open.
        /// </summary>
        public void Send(string text)
        {
            if (IsConnected)
                ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait(5000);
        }
    }
}

// Stand-in for the maker's back-end: the link server and web service (HTTP 8015), the public rate feed (WS 8016) and the mail server (SMTP 25).
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace BackEnd
{
    internal static class Web
    {
        static HttpListener objHttp;
        static WebSocketServer objSocketServer;
        static Timer objFeedTimer;
        static SmtpServer.SmtpServer objSmtp;
        static CancellationTokenSource ctsSmtp;
        static Task tSmtp;
        static int iMailCount;

        internal static void Start()
        {
            objHttp = new HttpListener();
            objHttp.Prefixes.Add("http://127.0.0.1:8015/");
            objHttp.Start();
            objHttp.BeginGetContext(OnHttpContext, objHttp);
            ServerHost.Log("listening: link server and web service http://127.0.0.1:8015/ (/link/DataServers, /AppWebService/<method>)");

            objSocketServer = new WebSocketServer(IPAddress.Loopback, 8016, false);
            objSocketServer.AddWebSocketService<RateFeed>("/rates");
            objSocketServer.Start();
            objFeedTimer = new Timer(SendFeed, null, 1000, 1000);
            ServerHost.Log("listening: rate feed ws://127.0.0.1:8016/rates");

            ServiceProvider objServices = new ServiceProvider();
            objServices.Add(new MailStore());
            objServices.Add(new MailLogin());
            ISmtpServerOptions objOptions = new SmtpServerOptionsBuilder().ServerName("127.0.0.1")
                .Endpoint(b => b.Endpoint(new IPEndPoint(IPAddress.Loopback, 25)).AllowUnsecureAuthentication(true).AuthenticationRequired(false)).Build();
            objSmtp = new SmtpServer.SmtpServer(objOptions, objServices);
            ctsSmtp = new CancellationTokenSource();
            tSmtp = objSmtp.StartAsync(ctsSmtp.Token).ContinueWith(t => ServerHost.Log(t.IsFaulted ? "SMTP failed: " + t.Exception.InnerException.Message : "SMTP stopped"));
            ServerHost.Log("listening: mail smtp://127.0.0.1:25 (login " + ServerHost.Data.Contact.GetValueOrDefault("EmailFrom") + "), messages saved to " + ServerHost.MailDir);
        }

        internal static void Stop()
        {
            objFeedTimer?.Dispose();
            objFeedTimer = null;
            if (objHttp != null)
                objHttp.Close();
            objHttp = null;
            if (objSocketServer != null)
                objSocketServer.Stop();
            objSocketServer = null;
            if (ctsSmtp != null)
            {
                ctsSmtp.Cancel();
                tSmtp.Wait(3000);
            }
            ctsSmtp = null;
            objSmtp = null;
        }

        static void OnHttpContext(IAsyncResult ar)
        {
            HttpListener objListener = (HttpListener)ar.AsyncState;
            HttpListenerContext ctx;
            try
            {
                ctx = objListener.EndGetContext(ar);
                objListener.BeginGetContext(OnHttpContext, objListener);
            }
            catch (Exception)
            {
                return;
            }
            string sPath = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            string sBody = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string sReply;
            int iStatus = 200;
            lock (ServerHost.Sync)
            {
                ServerData d = ServerHost.Data;
                switch (sPath.ToLowerInvariant())
                {
                    case "/link/dataservers":
                        sReply = string.Join("\n", d.DataServers);
                        break;
                    case "/appwebservice/getsymbolseq":
                        sReply = string.Join(",", d.PublicSymbols.Select(p => p.Name + "-" + p.SymbolID + "-" + p.Lot));
                        break;
                    case "/appwebservice/getannouncestring":
                        sReply = d.Announcement;
                        break;
                    case "/appwebservice/getnewsheadlines":
                        sReply = string.Join("###", d.Headlines) + "######" + d.HeadlinesDate;
                        break;
                    case "/appwebservice/getcontactdetails":
                        sReply = JsonSerializer.Serialize(d.Contact);
                        break;
                    case "/appwebservice/connectionlogwebsite":
                        ServerHost.Log("HTTP connection log from " + ctx.Request.RemoteEndPoint + ": " + sBody);
                        sReply = "";
                        break;
                    default:
                        iStatus = 404;
                        sReply = "not found";
                        break;
                }
            }
            ServerHost.Log("HTTP " + ctx.Request.HttpMethod + " " + sPath + " -> " + iStatus + " " + (sReply.Length > 80 ? sReply.Substring(0, 80) + "..." : sReply).Replace("\n", " "));
            try
            {
                byte[] bReply = Encoding.UTF8.GetBytes(sReply);
                ctx.Response.StatusCode = iStatus;
                ctx.Response.ContentType = sPath.EndsWith("GetContactDetails", StringComparison.OrdinalIgnoreCase) ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = bReply.Length;
                ctx.Response.OutputStream.Write(bReply, 0, bReply.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        static void SendFeed(object state)
        {
            string[] arrRates;
            lock (ServerHost.Sync)
            {
                DateTime dtNow = DateTime.Now;
                arrRates = ServerHost.Data.PublicSymbols.Select(p => ServerHost.Data.Symbol(p.SymbolID)).Where(s => s != null)
                    .Select(s => s.SymbolID + "^^^" + s.Last.ToString("0.##", CultureInfo.InvariantCulture) + "^^^" + (s.Last - s.Close).ToString("0.##", CultureInfo.InvariantCulture)
                        + "^^^" + dtNow.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + "^^^" + dtNow.ToString("dd MMM yyyy", CultureInfo.InvariantCulture)).ToArray();
            }
            try
            {
                WebSocketSessionManager objSessions = objSocketServer?.WebSocketServices["/rates"].Sessions;
                if (objSessions == null || objSessions.Count == 0)
                    return;
                foreach (string sRate in arrRates)
                {
                    objSessions.Broadcast(sRate);
                    if (ServerHost.LogTicks)
                        ServerHost.Log("WS -> " + objSessions.Count + " session(s): " + sRate);
                }
            }
            catch (Exception)
            {
            }
        }

        class RateFeed : WebSocketBehavior
        {
            protected override void OnOpen()
            {
                Send("connected");
                ServerHost.Log("WS " + ID + " opened -> connected");
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                ServerHost.Log("WS " + ID + " <- " + e.Data);
                if (e.Data == "alive")
                {
                    Send("alive");
                    ServerHost.Log("WS " + ID + " -> alive");
                }
            }

            protected override void OnClose(CloseEventArgs e)
            {
                ServerHost.Log("WS " + ID + " closed");
            }
        }

        class MailLogin : UserAuthenticator
        {
            public override Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken cancellationToken)
            {
                bool bOk = user == ServerHost.Data.Contact.GetValueOrDefault("EmailFrom") && password == ServerHost.Data.Contact.GetValueOrDefault("EmailPasswordFrom");
                ServerHost.Log("SMTP login " + user + (bOk ? " accepted" : " refused"));
                return Task.FromResult(bOk);
            }
        }

        class MailStore : MessageStore
        {
            public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                byte[] bMail = buffer.ToArray();
                string sFile = Path.Combine(ServerHost.MailDir, DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-" + Interlocked.Increment(ref iMailCount) + ".eml");
                File.WriteAllBytes(sFile, bMail);
                string sText = Encoding.UTF8.GetString(bMail);
                string sSubject = sText.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase)) ?? "Subject: ";
                int iAttachments = sText.Split("Content-Disposition: attachment", StringSplitOptions.None).Length - 1;
                ServerHost.Log("SMTP mail from " + transaction.From.User + "@" + transaction.From.Host + " to " + string.Join(", ", transaction.To.Select(t => t.User + "@" + t.Host))
                    + ", " + sSubject + ", " + iAttachments + " attachment(s), " + bMail.Length + " bytes saved to " + sFile);
                return Task.FromResult(SmtpResponse.Ok);
            }
        }
    }
}

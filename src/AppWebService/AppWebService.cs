/*
 * Wraps a web service whose base URL comes from configuration: each call appends a method name to
 * that base. The GET helpers block the calling thread until the reply arrives or the shared
 * client's 10-second timeout expires. The log upload is posted without waiting, and its failure is
 * only logged.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using WELTEVIA.APP.Classes;
using WELTEVIAGlobalObject;

namespace WELTEVIA.APP.AppWebService
{
    public class AppWebService
    {
        /// <summary>
        /// A single client with a 10-second timeout serves every request this class makes.
        /// </summary>
        static readonly HttpClient objHttp = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };

        string Url
        {
            get
            {
                string url = clsConfigReader.GetSetting("WebService", "Url");
                // The setting is read on every call, and a missing trailing slash is added so the
                // method name becomes a new path segment.
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        string Get(string method)
        {
            // Waits synchronously; a non-success status makes GetStringAsync throw
            // HttpRequestException, and a timeout throws a cancellation exception to the caller.
            return objHttp.GetStringAsync(Url + method).GetAwaiter().GetResult();
        }

        public string GetSymbolSeq()
        {
            return Get("GetSymbolSeq");
        }

        public string GetAnnounceString()
        {
            return Get("GetAnnounceString");
        }

        public string GetNewsHeadlines()
        {
            return Get("GetNewsHeadlines");
        }

        public JsonElement GetContactDetails()
        {
            return JsonDocument.Parse(Get("GetContactDetails")).RootElement;
        }

        public void ConnectionLogWebsiteAsync(string log)
        {
            // Returns at once; the continuation logs the base exception only when the post fails.
            objHttp.PostAsync(Url + "ConnectionLogWebsite", new StringContent(log, Encoding.UTF8, "text/plain")).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    clsErrorWrite.WriteLogFiles(t.Exception.GetBaseException());
            });
        }
    }
}

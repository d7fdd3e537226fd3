/*
 * Parses ini-style files into named sections of ordered key/value pairs and uses them to find
 * servers. The public methods each re-read the file through ReadIni. LoadConfig fills the link and
 * data server lists, and FillServerArray then swaps the data servers for hosts reported by a link
 * server over HTTP. CheckInternet probes the configured endpoints with short TCP connects. All of
 * them block the calling thread on file or network I/O.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using WELTEVIAGlobalObject;

namespace WELTEVIA.APP.Classes
{
    public static class clsConfigReader
    {
        /// <summary>
        /// Shared by every FillServerArray request, so one slow link server holds the loop for at
        /// most five seconds.
        /// </summary>
        static readonly HttpClient objHttp = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>
        /// Section names match case-insensitively, and keys keep their order and their duplicates.
        /// Lines before the first header are dropped, as are lines starting with ';' and lines with
        /// no '=' or a leading '='. A repeated header replaces the earlier section. Only the first
        /// '=' splits, so 'Host = a=b' gives key 'Host' and value 'a=b'.
        /// </summary>
        static Dictionary<string, List<KeyValuePair<string, string>>> ReadIni(string iniPath)
        {
            var ini = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
            List<KeyValuePair<string, string>> section = null;
            foreach (string raw in File.ReadAllLines(iniPath))
            {
                string line = raw.Trim();
                int idx = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new List<KeyValuePair<string, string>>();
                    ini[line.Substring(1, line.Length - 2).Trim()] = section;
                }
                else if (section != null && idx > 0 && !line.StartsWith(";"))
                {
                    section.Add(new KeyValuePair<string, string>(line.Substring(0, idx).Trim(), line.Substring(idx + 1).Trim()));
                }
            }
            return ini;
        }

        /// <summary>
        /// Keys are ignored and values come back in file order without empties. A missing section
        /// gives an empty list.
        /// </summary>
        static List<string> GetValues(Dictionary<string, List<KeyValuePair<string, string>>> ini, string section)
        {
            return ini.TryGetValue(section, out var lst) ? lst.Select(c => c.Value).Where(c => c != "").ToList() : new List<string>();
        }

        public static string ConfigPath
        {
            get { return Path.Combine(clsStatic.contextMainActivity.FilesDir.AbsolutePath, "config.ini"); }
        }

        /// <summary>
        /// Returns the first value whose key matches case-insensitively, or null when the section
        /// or key is absent.
        /// </summary>
        public static string GetSetting(string section, string key)
        {
            var ini = ReadIni(ConfigPath);
            return ini.TryGetValue(section, out var lst) ? lst.Where(c => c.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Select(c => c.Value).FirstOrDefault() : null;
        }

        /// <summary>
        /// The file is read before the lists are cleared, so a read failure leaves both lists as
        /// they were. Success needs at least one LinkServer value, even if there are no DataServer
        /// values.
        /// </summary>
        public static bool LoadConfig(string iniPath, ref ArrayList linkServers, ref ArrayList dataServers)
        {
            try
            {
                var ini = ReadIni(iniPath);
                linkServers.Clear();
                dataServers.Clear();
                linkServers.AddRange(GetValues(ini, "LinkServer"));
                dataServers.AddRange(GetValues(ini, "DataServer"));
                return linkServers.Count > 0;
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
                return false;
            }
        }

        static bool IsReachable(string host, int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // A connect slower than 1.5 seconds returns false. Refused or unresolvable
                    // hosts make Wait throw, and the catch below turns that into false.
                    return client.ConnectAsync(host, port).Wait(1500) && client.Connected;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// LinkServer entries are tried before WebService and RateFeed ones, stopping at the first
        /// that connects. Any exception, such as an unparsable entry, ends the whole check with
        /// false.
        /// </summary>
        public static bool CheckInternet()
        {
            try
            {
                var ini = ReadIni(ConfigPath);
                foreach (string link in GetValues(ini, "LinkServer"))
                {
                    // These entries carry no scheme. Adding one lets Uri split 'host:8080' into
                    // host and port, and gives port 80 when none is written.
                    Uri uri = new Uri("http://" + link);
                    if (IsReachable(uri.Host, uri.Port))
                        return true;
                }
                foreach (string url in GetValues(ini, "WebService").Concat(GetValues(ini, "RateFeed")))
                {
                    Uri uri = new Uri(url);
                    if (IsReachable(uri.Host, uri.Port))
                        return true;
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
            return false;
        }

        /// <summary>
        /// Link servers are asked in order, and the first reply that lists a host wins; a failed or
        /// empty reply falls through to the next one. The ini DataServer values never survive,
        /// because the list is cleared again after LoadConfig.
        /// </summary>
        public static bool FillServerArray(string iniPath, ref ArrayList linkServers, ref ArrayList dataServers)
        {
            dataServers.Clear();
            if (!LoadConfig(iniPath, ref linkServers, ref dataServers))
                return false;
            dataServers.Clear();
            foreach (string link in linkServers)
            {
                try
                {
                    string reply = objHttp.GetStringAsync("http://" + link + "/link/DataServers").GetAwaiter().GetResult();
                    // The reply holds one host per line. Empty entries and repeats are dropped, so
                    // 'a\r\nb\r\na' yields a and b.
                    foreach (string host in reply.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()))
                    {
                        if (host != "" && !dataServers.Contains(host))
                            dataServers.Add(host);
                    }
                    if (dataServers.Count > 0)
                        return true;
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            }
            return false;
        }
    }
}

/*
 * Appends exception details to one text file per day under LogFileDirPath/ApplicationLog, named
 * yyyyMMdd. Logging is off while LogFileDirPath is null, the static lock keeps concurrent writers
 * from mixing entries, and every failure is swallowed so callers inside catch blocks never get a
 * second exception.
 */
using System;
using System.IO;

namespace WELTEVIAGlobalObject
{
    public static class clsErrorWrite
    {
        static readonly object objLock = new object();

        public static string GetLogFilePath(DateTime day)
        {
            return Path.Combine(clsLIBGlobalVar.LogFileDirPath, "ApplicationLog", day.ToString("yyyyMMdd") + ".txt");
        }

        public static void WriteLogFiles(Exception ex)
        {
            try
            {
                if (clsLIBGlobalVar.LogFileDirPath == null || ex == null)
                    return;
                DateTime dtNow = DateTime.Now;
                string sPath = GetLogFilePath(dtNow);
                lock (objLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(sPath));
                    File.AppendAllText(sPath, dtNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + ex.GetType().Name + ": " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}

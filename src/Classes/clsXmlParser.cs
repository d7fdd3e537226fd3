using Android.Content;

using Android.Util;
using WELTEVIAGlobalObject;
using Java.IO;
using System;
using System.IO;
namespace WELTEVIA.APP.Classes
{
    /// <summary>
    /// Reads and writes XML text files in the assets and in the app's private files directory.
    /// </summary>
    public class clsXmlParser
    {
        public clsXmlParser()
        {
        }

        /// <summary>
        /// A method to read the Fresh copy of SymbolFile.xml from assets folder
        /// </summary>
        /// <param name="activity">Context object</param>
        /// <param name="xmlFile">SYmbolFile.xml file path from assets folder</param>
        /// <returns>String format of SymbolFile.xml file</returns>
        public string ReadXMLFromAssets(Context activity, string xmlFile)
        {
            System.IO.Stream streamInput = null;
            Java.IO.Writer writer = new Java.IO.StringWriter();
            // Never set to true, so the asset is always opened.
            bool IsControlTransfer = false;

            try
            {
                // Reading xmldata from asset folder
                if (IsControlTransfer == false)
                {
                    Android.Content.Res.AssetManager objAssetManager = activity.Assets;
                    try
                    {
                        // If the asset is missing, the error is logged, streamInput stays null,
                        // and the method returns an empty string instead of null.
                        streamInput = objAssetManager.Open(xmlFile);
                    }
                    catch (Java.IO.IOException e)
                    {
                        Log.Error("WELTEVIA", e.Message);
                    }
                }

                if (streamInput != null)
                {
                    // The stream is decoded as UTF-8 through a Java reader, so multibyte
                    // characters split across 1024-char reads stay intact.
                    var buffer = new char[1024];
                    try
                    {
                        Java.IO.Reader reader = new Java.IO.BufferedReader(new Java.IO.InputStreamReader(streamInput, "UTF-8"));
                        int nRead;
                        while ((nRead = reader.Read(buffer)) != -1)
                        {
                            writer.Write(buffer, 0, nRead);
                        }
                        streamInput.Close();
                    }
                    catch (Java.IO.IOException e)
                    {
                        Log.Error("WELTEVIA", e.Message);
                        // A read failure returns null, unlike a missing asset, which gives "".
                        // Callers must handle both.
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
            return writer.ToString();
        }


        /// <summary>
        ///  A method to read Existing copy of SymbolFile.xml from Apps data folder
        /// </summary>
        /// <param name="context">Context object</param>
        /// <param name="xmlFile">SymbolFile.xml file path from app's personal folder</param>
        /// <returns>String format of SymbolFile.xml file</returns>
        public string ReadFromFile(Context context, string xmlFile)
        {
            try
            {
                Java.IO.StringWriter outStream = new Java.IO.StringWriter();
                // A missing file or any other failure returns "".
                Java.IO.InputStream inStream = new Java.IO.FileInputStream(new Java.IO.File(context.FilesDir, xmlFile));
                byte[] buf = new byte[1024];
                // The decoder keeps a multibyte character split across two reads until its last
                // byte arrives, so only the bytes read are decoded and written.
                System.Text.Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
                char[] chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(buf.Length)];
                int len;
                try
                {
                    while ((len = inStream.Read(buf)) != -1)
                    {
                        outStream.Write(chars, 0, decoder.GetChars(buf, 0, len, chars, 0));
                    }
                }
                finally
                {
                    inStream.Close();
                }

                String data = outStream.ToString();
                outStream.Close();

                Log.Info("WELTEVIA", "File path ***" + Path.Combine(context.FilesDir.AbsolutePath, xmlFile) + "****");
                return data;
            }
            catch (System.Exception e)
            {
                clsErrorWrite.WriteLogFiles(e);
            }
            return "";
        }

        /// <summary>
        /// A method to write / create SymbolFile.xml file into App's personal folder
        /// </summary>
        /// <param name="context">Context object</param>
        /// <param name="xmlFile">SymbolFile.xml</param>
        /// <param name="xmlData">Xml file data in String format which is required to write</param>
        public void WriteXMLToFile(Context context, string xmlFile, string xmlData)
        {
            try
            {
                Java.IO.File fl = new Java.IO.File(context.FilesDir, xmlFile);
                // The false flag truncates, so each call replaces the whole file.
                Java.IO.FileOutputStream fos = new Java.IO.FileOutputStream(fl, false);
                fos.Write(System.Text.Encoding.UTF8.GetBytes(xmlData));
                fos.Close();
                Log.Info("WELTEVIA", fl.Path + "  *************Done**************");
            }
            catch (System.Exception e)
            {
                clsErrorWrite.WriteLogFiles(e);
            }
        }
    }
}

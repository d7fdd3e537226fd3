/*
 * Gathers static helpers used across screens: message boxes, session and credential storage,
 * symbol lookups and grid styling. Symbols are looked up by name in cDictSpotSymbol and by id in
 * cDictSpotSymbolNew; a miss yields 0, an empty string or null, depending on the return type. A
 * grid's settings come from XML through FillGridLineObject, GetBlinkObjectFromNode and
 * LoadXMLColumn. Cells are then styled with SetTextAlign, SetRowStyle and SetGridLine, and
 * SetGridColumnWidth writes computed widths back into the column map that SaveXmlColumn copies
 * into the XML.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using WELTEVIA.APP.DataHolder;
using WELTEVIA.APP.ViewHolder.NetPositionHolders;
using WELTEVIA.APP.ViewHolder.NewsHolders;
using WELTEVIA.APP.ViewHolder.OrderBookHolders;
using WELTEVIA.APP.ViewHolder.SurveillanceHolders;
using WELTEVIACommonLIB;
using WELTEVIAGlobalObject;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace WELTEVIA.APP.Classes
{
    public static partial class clsCommon
    {
        /// <summary>
        /// Parallel tables: the same index gives a style id and its point size, so they must keep
        /// the same length and order.
        /// </summary>
        static readonly int[] arrFontStyle = { Resource.Style.Font10, Resource.Style.Font12, Resource.Style.Font14, Resource.Style.Font16, Resource.Style.Font18, Resource.Style.Font22 };
        static readonly int[] arrFontSize = { 10, 12, 14, 16, 18, 22 };

        #region Dialogs
        public static AlertDialog GetMessageBox(Context ctx, string title, string message)
        {
            return new AlertDialog.Builder(ctx).SetTitle(title).SetMessage(message).Create();
        }

        public static AlertDialog GetAppCompactMessageBox(Context ctx, string title, string message)
        {
            return GetMessageBox(ctx, title, message);
        }

        public static void ShowOKMessageBox(Context ctx, string title, string message)
        {
            // Posted through the handler so it can be called from any thread; the OK button has an
            // empty handler and only closes the dialog.
            clsStatic.mHandler.Post(() =>
            {
                try
                {
                    AlertDialog dialog = GetMessageBox(ctx, title, message);
                    dialog.SetButton((int)DialogButtonType.Positive, "OK", (s, e) => { });
                    dialog.Show();
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            });
        }

        public static string GetErrorOrResonMessage(int code)
        {
            return clsLIBFunction.GetErrorOrResonMessage(code);
        }
        #endregion

        #region Session
        public static void FixFirstOpenOrientation(Android.App.Activity act)
        {
            // Locks the activity to whichever orientation is in effect at the time of the call.
            act.RequestedOrientation = act.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
        }

        public static void RunFinalization()
        {
            // Only waits for finalizers that are already queued; it does not start a collection.
            GC.WaitForPendingFinalizers();
        }

        public static void SaveCredential()
        {
            // When auto-login is off, the stored values are overwritten with "0" and empty
            // strings, so the next start finds no saved login; Commit writes synchronously.
            ISharedPreferencesEditor editor = clsStatic.contextMainActivity.GetSharedPreferences("credential.xml", FileCreationMode.Private).Edit();
            editor.PutString("UserID", clsStatic.isAutoLogin ? clsStatic.iUserID.ToString() : "0");
            editor.PutString("Password", clsStatic.isAutoLogin ? clsStatic.sPassword : "");
            editor.PutString("AdminID", clsStatic.isAutoLogin ? clsStatic.sAdminID : "");
            editor.Commit();
        }

        public static void GetContactDetails()
        {
            // Blocking web call; a missing property or a non-string value throws, leaving the
            // fields assigned before it already updated.
            JsonElement obj = new AppWebService.AppWebService().GetContactDetails();
            clsStatic.sWhatsAppNo = obj.GetProperty("WhatsAppNo").GetString();
            clsStatic.sSpotEmailFrom = obj.GetProperty("EmailFrom").GetString();
            clsStatic.sSpotEmailDisplayNameFrom = obj.GetProperty("EmailDisplayNameFrom").GetString();
            clsStatic.sSpotEmailPasswordFrom = obj.GetProperty("EmailPasswordFrom").GetString();
            clsStatic.sSpotEmailServerFrom = obj.GetProperty("EmailServerFrom").GetString();
            clsStatic.sSpotEmailTo = obj.GetProperty("EmailTo").GetString();
            clsStatic.sSpotEmailDisplayNameTo = obj.GetProperty("EmailDisplayNameTo").GetString();
        }

        public static void DeleteOldErrorFile()
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(Path.Combine(clsLIBGlobalVar.LogFileDirPath, "ApplicationLog"));
                // Keeps the seven log files whose names sort highest and deletes the rest; with
                // seven or fewer files nothing is deleted.
                foreach (FileInfo file in directory.GetFiles("*.txt").OrderByDescending(c => c.Name).Skip(7))
                {
                    file.Delete();
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
        #endregion

        #region Symbol
        public static uint GetSpotSymbolID(string symbol)
        {
            // Returns 0 for a null or unknown name.
            return symbol != null && clsStatic.cDictSpotSymbol.TryGetValue(symbol, out clsSpotSymbolHolder objSymbol) ? objSymbol.SymbolID : 0;
        }

        public static string GetSpotSymbolName(uint id)
        {
            return clsStatic.cDictSpotSymbolNew.TryGetValue(id, out clsSpotSymbolHolder objSymbol) ? objSymbol.Symbol : "";
        }

        public static clsSpotSymbolHolder GetSpotSymbolRecord(uint id)
        {
            clsStatic.cDictSpotSymbolNew.TryGetValue(id, out clsSpotSymbolHolder objSymbol);
            return objSymbol;
        }

        public static clsSpotSymbolHolder GetSpotSymbolRecord(string symbol)
        {
            clsSpotSymbolHolder objSymbol = null;
            // Null is checked first, since a null key would throw in the dictionary lookup.
            if (symbol != null)
                clsStatic.cDictSpotSymbol.TryGetValue(symbol, out objSymbol);
            return objSymbol;
        }

        public static string GetSpotSymbolValueDateOrExpireDate(string symbol)
        {
            clsSpotSymbolHolder objSymbol = GetSpotSymbolRecord(symbol);
            return objSymbol == null ? "" : GetSpotSymbolValueDateOrExpireDate(objSymbol);
        }

        public static string GetSpotSymbolValueDateOrExpireDate(clsSpotSymbolHolder objSymbol)
        {
            return GetSpotSymbolValueDateOrExpireDate(objSymbol, MySystemTime.DateTime);
        }

        public static string GetSpotSymbolValueDateOrExpireDate(uint id, DateTime baseTime)
        {
            clsSpotSymbolHolder objSymbol = GetSpotSymbolRecord(id);
            return objSymbol == null ? "" : GetSpotSymbolValueDateOrExpireDate(objSymbol, baseTime);
        }

        static string GetSpotSymbolValueDateOrExpireDate(clsSpotSymbolHolder objSymbol, DateTime baseTime)
        {
            // 'Y' means a rolling value date, for example ValueDate 2 gives the date two days
            // after baseTime; any other flag returns the stored expiry text unchanged.
            return objSymbol.EffectiveDate == 'Y' ? clsLIBFunction.DateFormat_dd_MMM_yyyy(baseTime.AddDays(objSymbol.ValueDate)) : objSymbol.ExpireDate;
        }
        #endregion

        #region Grid
        public static int GetFontIDByIndex(int index)
        {
            // Out-of-range indexes are clamped to the ends, so -1 gives Font10 and 9 gives Font22.
            return arrFontStyle[Math.Max(0, Math.Min(index, arrFontStyle.Length - 1))];
        }

        public static int GetGridFontSizeIndex(int fontStyleId)
        {
            // The AppCompat small style counts as index 1 (12 pt); any other unknown id falls back
            // to index 0 (10 pt).
            return fontStyleId == Resource.Style.TextAppearance_AppCompat_Small ? 1 : Math.Max(0, Array.IndexOf(arrFontStyle, fontStyleId));
        }

        public static void FillGridLineObject(XmlNode scheme, ref string direction, ref Color lineColor, ref Color backColor)
        {
            direction = scheme.Attributes["GridLineDirection"].Value;
            // Colours are stored as signed integers and read as packed ARGB by the Color(int)
            // constructor; a missing attribute throws.
            lineColor = new Color(Convert.ToInt32(scheme.Attributes["GridLineColor"].Value));
            backColor = new Color(Convert.ToInt32(scheme.Attributes["GridBackColor"].Value));
        }

        public static clsBlink GetBlinkObjectFromNode(XmlNode scheme, string name)
        {
            XmlNode node = scheme.SelectSingleNode(name);
            return new clsBlink(new Color(Convert.ToInt32(node.Attributes["ForeColor"].Value)), new Color(Convert.ToInt32(node.Attributes["BackColor"].Value)));
        }

        public static void LoadXMLColumn(XmlDocument doc, ref ConcurrentDictionary<string, clsGridClumnHolder> cols)
        {
            // Reads every Column element in the document, and a later column with the same Name
            // replaces the earlier one through the indexer.
            foreach (XmlNode node in doc.GetElementsByTagName("Column"))
            {
                clsGridClumnHolder objCol = new clsGridClumnHolder()
                {
                    Name = node.Attributes["Name"].Value,
                    Index = Convert.ToInt32(node.Attributes["Index"].Value),
                    Width = Convert.ToInt32(node.Attributes["Width"].Value),
                    Visible = Convert.ToBoolean(node.Attributes["Visible"].Value)
                };
                cols[objCol.Name] = objCol;
            }
        }

        public static void SaveXmlColumn(ref XmlDocument doc, ConcurrentDictionary<string, clsGridClumnHolder> cols)
        {
            foreach (XmlNode node in doc.GetElementsByTagName("Column"))
            {
                // Only nodes whose name is in the map are updated; map entries without a node are
                // not added to the document.
                if (cols.TryGetValue(node.Attributes["Name"].Value, out clsGridClumnHolder objCol))
                {
                    node.Attributes["Index"].Value = objCol.Index.ToString();
                    node.Attributes["Width"].Value = objCol.Width.ToString();
                    node.Attributes["Visible"].Value = objCol.Visible.ToString();
                }
            }
        }

        public static void SetGridColumnWidth(string colName, int fontStyleId, int maxTextLen, TextView header, ConcurrentDictionary<string, clsGridClumnHolder> cols)
        {
            // Each character is taken as 0.6 of the font size scaled by screen density. Example:
            // Font14 at density 2, the longest value at 8 characters and the header "Qty" gives
            // charWidth 16.8 and width ceil((8 + 2) × 16.8) = 168 px.
            float charWidth = arrFontSize[GetGridFontSizeIndex(fontStyleId)] * header.Context.Resources.DisplayMetrics.Density * 0.6f;
            int width = (int)Math.Ceiling((Math.Max(maxTextLen, (header.Text ?? "").Length) + 2) * charWidth);
            if (cols.TryGetValue(colName, out clsGridClumnHolder objCol))
            {
                objCol.Width = width;
            }
            header.SetWidth(width);
        }

        public static void SetTextAlign(TextView tv, string text)
        {
            tv.Text = text;
            // Text that parses as an invariant-culture float is end-aligned; anything else, such
            // as "1,234" (thousands separators are not allowed) or an empty string, is
            // start-aligned.
            tv.Gravity = (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? GravityFlags.End : GravityFlags.Start) | GravityFlags.CenterVertical;
        }

        public static void SetRowStyle(TextView tv, clsBlink colors, int fontStyleId)
        {
            tv.SetTextAppearance(fontStyleId);
            // Only the foreground colour is applied here.
            tv.SetTextColor(colors.ForeColor);
        }

        public static void SetGridLine(View[] vLines, View hLine, string direction, bool isHeader, Color lineColor)
        {
            // Without vertical lines the separators are made transparent, not hidden, so they keep
            // their space; the horizontal line stays visible on a header whatever the direction.
            bool isVertical = direction == "Both" || direction == "Vertical";
            foreach (View vLine in vLines)
            {
                vLine?.SetBackgroundColor(isVertical ? lineColor : Color.Transparent);
            }
            if (hLine != null)
            {
                hLine.SetBackgroundColor(lineColor);
                hLine.Visibility = isHeader || direction == "Both" || direction == "Horizontal" ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public static void SetOrderBookGridLine(OrderBookViewHolder h, string direction, bool isHeader, Color lineColor)
        {
            SetGridLine(new[] { h.vLine0, h.vLine1, h.vLine2, h.vLine3, h.vLine4, h.vLine5, h.vLine6, h.vLine7, h.vLine8, h.vLine9, h.vLine10, h.vLine11 }, h.hView1, direction, isHeader, lineColor);
        }

        public static void SetNetPositionGridLine(NetPositionViewHolder h, string direction, bool isHeader, Color lineColor)
        {
            SetGridLine(new[] { h.vLine0, h.vLine1, h.vLine2, h.vLine3, h.vLine4, h.vLine5, h.vLine6, h.vLine7, h.vLine8, h.vLine9, h.vLine10, h.vLine11, h.vLine12, h.vLine13, h.vLine14, h.vLine15 }, h.hView1, direction, isHeader, lineColor);
        }

        public static void SetNewsGridLine(NewsViewHolder h, string direction, bool isHeader, Color lineColor)
        {
            SetGridLine(new[] { h.vLine0, h.vLine1, h.vLine2 }, h.hView1, direction, isHeader, lineColor);
        }

        public static void SetSurveillanceGridLine(SurveillanceViewHolder h, string direction, bool isHeader, Color lineColor)
        {
            SetGridLine(new[] { h.vLine0, h.vLine1, h.vLine2, h.vLine3, h.vLine4, h.vLine5, h.vLine6 }, h.hView1, direction, isHeader, lineColor);
        }
        #endregion
    }
}

/*
 * An Android screen listing news items from clsLIBGlobalVar.cDictNews in a ListView with a
 * separate header row. OnCreate loads column and colour settings from news.xml, turns each stored
 * item into a sorted clsNewsBind row, then builds the adapter and header; later items come through
 * clsEventObjects.objEvent.OnNewsArrived and are added inside a runnable posted to
 * clsStatic.mHandler. Header text views are found through clsNewsBind property names, which must
 * match the column keys from the settings file. OnDestroy unhooks the event and drops the adapter,
 * which each posted update checks first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIA.APP.ViewHolder.NewsHolders;
using WELTEVIACommonLIB;
using WELTEVIAGlobalObject;
using WELTEVIAGlobalObject.Network;

namespace WELTEVIA.APP.Activity
{
    [Activity(Label = "News", Theme = "@style/AppTheme")]
    public class NewsActivity : AppCompatActivity
    {
        BackInvokeCallback callBack13;
        LinearLayout newsHeader;
        ListView lstNews;
        /// <summary>
        /// Row models handed to the adapter; a tapped position is resolved against this list's
        /// order.
        /// </summary>
        List<clsNewsBind> lstGridRowValues = new List<clsNewsBind>();
        NewsAdapter objGridRowAdapter;

        public string GridLineDirection = "Both";
        public Color GridLineColor = Color.Black;
        public Color GridBackColor = Color.Wheat;
        /// <summary>
        /// Column settings keyed by name; lookups use clsNewsBind property names, and a name with
        /// no entry is not laid out.
        /// </summary>
        public ConcurrentDictionary<string, clsGridClumnHolder> cDictColumnIndex = new ConcurrentDictionary<string, clsGridClumnHolder>();
        public int FontSize = Resource.Style.TextAppearance_AppCompat_Small;
        public clsBlink RowColor;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            try
            {
                SetContentView(Resource.Layout.activity_news);
                // Loaded first because the header reads FontSize, the grid line fields and the
                // column dictionary.
                LoadSettings();
                newsHeader = FindViewById<LinearLayout>(Resource.Id.newsHeader);
                lstNews = FindViewById<ListView>(Resource.Id.lstNews);

                foreach (clsNews objNews in clsLIBGlobalVar.cDictNews.Values)
                {
                    lstGridRowValues.Add(GetNewsBind(objNews));
                }
                // Rows are filled and sorted before the header is drawn, since the header sizes
                // each column from the longest value in them.
                lstGridRowValues.Sort(new NewsAdapter.NewsItemSort());
                objGridRowAdapter = new NewsAdapter(this, lstGridRowValues);
                NotifyHeaderChanged();
                lstNews.Adapter = objGridRowAdapter;
                lstNews.ItemClick += LstNews_ItemClick;
                clsEventObjects.objEvent.OnNewsArrived += ObjEvent_OnNewsArrived;

                // Below Tiramisu the back press goes through the dispatcher callback; from
                // Tiramisu a BackInvokeCallback is created and unregistered in OnDestroy.
                if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
                {
                    OnBackPressedDispatcher.AddCallback(this, new BackPressedCallback(this));
                }
                else
                {
                    callBack13 = new BackInvokeCallback(this);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        private clsNewsBind GetNewsBind(clsNews objNews)
        {
            // A category ID with no entry shows as an empty string.
            clsLIBGlobalVar.cDictNewsCateory.TryGetValue(objNews.CategoryID, out string sCategory);
            // Time holding whole seconds is shown as dd MMM yyyy HH:mm:ss from the epoch; any
            // other text is shown unchanged.
            return new clsNewsBind()
            {
                NewsID = objNews.NewsID,
                Category = sCategory ?? "",
                Title = objNews.Title,
                Time = long.TryParse(objNews.Time, out long iSecond) ? clsLIBFunction.DateFormat_dd_MMM_yyyy_HH_mm_ss(clsLIBFunction.SecondToDateTime(iSecond)) : objNews.Time
            };
        }

        private void ObjEvent_OnNewsArrived(uint iNewsID)
        {
            clsStatic.mHandler.Post(new Java.Lang.Runnable(() =>
            {
                try
                {
                    // Skips the update after OnDestroy, for a news ID already listed, and for an
                    // ID missing from the dictionary.
                    if (objGridRowAdapter == null || lstGridRowValues.Any(c => c.NewsID == iNewsID) || !clsLIBGlobalVar.cDictNews.TryGetValue(iNewsID, out clsNews objNews))
                    {
                        return;
                    }
                    lstGridRowValues.Add(GetNewsBind(objNews));
                    // The whole list is re-sorted so the new item takes its place, and the header
                    // is refreshed because a longer value can widen a column.
                    lstGridRowValues.Sort(new NewsAdapter.NewsItemSort());
                    NotifyHeaderChanged();
                    NotifyGridRowChanged();
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            }));
        }

        private void LstNews_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Title and body come from the shared dictionary by ID, so an item removed from it
            // opens no dialog.
            if (clsLIBGlobalVar.cDictNews.TryGetValue(lstGridRowValues[e.Position].NewsID, out clsNews objNews))
            {
                clsCommon.ShowOKMessageBox(this, objNews.Title, objNews.Body);
            }
        }

        public void LoadSettings()
        {
            try
            {
                // Cleared first, so a missing or unreadable news.xml leaves no columns and every
                // column lookup returns early, while other fields keep their defaults.
                cDictColumnIndex.Clear();
                XmlDocument doc = new XmlDocument();
                doc.Load(System.IO.Path.Combine(FilesDir.AbsolutePath, "news.xml"));
                XmlNode root = doc.GetElementsByTagName("News").Item(0);
                FontSize = clsCommon.GetFontIDByIndex(Convert.ToInt32(root.Attributes["FontSize"].Value));
                XmlNode node = root.SelectSingleNode("Scheme");
                clsCommon.FillGridLineObject(node, ref GridLineDirection, ref GridLineColor, ref GridBackColor);
                RowColor = clsCommon.GetBlinkObjectFromNode(node, "RowColor");
                clsCommon.LoadXMLColumn(doc, ref cDictColumnIndex);
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        private void NotifyHeaderChanged()
        {
            try
            {
                NewsViewHolder objHolder;
                // Inflated once with its holder cached in Tag; later calls reuse it.
                if (newsHeader.Tag == null)
                {
                    View view = LayoutInflater.From(this).Inflate(Resource.Layout.layout_news_grid_row, null, false);
                    objHolder = new NewsViewHolder(view);
                    view.SetBackgroundResource(Resource.Drawable.cell_shape_header);
                    clsCommon.SetNewsGridLine(objHolder, GridLineDirection, true, GridLineColor);
                    newsHeader.AddView(view);
                    newsHeader.Tag = objHolder;
                }
                else
                {
                    objHolder = (NewsViewHolder)newsHeader.Tag;
                }
                foreach (PropertyInfo property in typeof(clsNewsBind).GetProperties())
                {
                    // The property name doubles as the value, so each header shows its column
                    // name.
                    GetTextViewByColIndex(objHolder, property.Name, property.Name, true);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        private void NotifyGridRowChanged()
        {
            objGridRowAdapter.isFontSizeChanged = true;
            objGridRowAdapter.isDrawing = false;
            objGridRowAdapter.iRowPos = -1;
            objGridRowAdapter.NotifyDataSetChanged();
        }

        public void GetTextViewByColIndex(NewsViewHolder viewHolder, string colName, string val, bool isHeader = false)
        {
            try
            {
                if (!cDictColumnIndex.TryGetValue(colName.Trim(), out clsGridClumnHolder prop))
                {
                    return;
                }
                TextView txt = null;
                View vLine = null;
                // Index 0 to 2 picks the text view; columns 1 and 2 also get the separator before
                // them, column 0 has none.
                switch (prop.Index)
                {
                    case 0: txt = viewHolder.txtBhav0; break;
                    case 1: txt = viewHolder.txtBhav1; vLine = viewHolder.vLine0; break;
                    case 2: txt = viewHolder.txtBhav2; vLine = viewHolder.vLine1; break;
                }
                ViewStates state = prop.Visible ? ViewStates.Visible : ViewStates.Gone;
                txt.Visibility = state;
                if (vLine != null)
                {
                    vLine.Visibility = state;
                }
                // Hidden columns stop after the visibility change, leaving width and style
                // untouched.
                if (!prop.Visible)
                {
                    return;
                }
                txt.SetWidth(prop.Width);
                clsCommon.SetTextAlign(txt, val);
                if (isHeader)
                {
                    txt.SetTextAppearance(FontSize);
                    // Longest text of this property across the rows, 0 when there are none: titles
                    // of 12 and 30 characters give 30.
                    int iMaxLen = lstGridRowValues.Select(c => Convert.ToString(typeof(clsNewsBind).GetProperty(colName).GetValue(c)).Length).DefaultIfEmpty(0).Max();
                    clsCommon.SetGridColumnWidth(colName, FontSize, iMaxLen, txt, cDictColumnIndex);
                }
                else
                {
                    clsCommon.SetRowStyle(txt, viewHolder.objColors, FontSize);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        public void OnBackPressed1()
        {
            Finish();
        }

        protected override void OnDestroy()
        {
            // Unhooked so the shared event object stops calling into this destroyed screen.
            clsEventObjects.objEvent.OnNewsArrived -= ObjEvent_OnNewsArrived;
            lstGridRowValues.Clear();
            objGridRowAdapter = null;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                callBack13?.UnRegister();
            }
            base.OnDestroy();
        }
    }
}

/*
 * Shows clsStatic.lstSurveillance as a grid, with a header row in lstViewHeader above a ListView
 * fed by SurveillanceAdapter. LoadSettings reads the font, grid lines, row colour and column
 * layout from su.xml into the public fields, and GetTextViewByColIndex reads them back for each
 * cell. The OnUpdateSurvellance event posts a refresh to clsStatic.mHandler that redraws the
 * header and resets the adapter's drawing state. GetTextViewByColIndex maps a column name through
 * cDictColumnIndex to one of seven cells and its separator, and it sizes header cells from the
 * longest value in the list.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Xml;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIA.APP.ViewHolder.SurveillanceHolders;
using WELTEVIAGlobalObject;

namespace WELTEVIA.APP.Activity
{
    public class SurveillanceFragment : Fragment
    {
        private LinearLayout lstViewHeader;
        private ListView lstViewRows;
        private SurveillanceAdapter objGridRowAdapter;

        public string GridLineDirection = "Both";
        public Color GridLineColor = Color.Black;
        public Color GridBackColor = Color.Wheat;
        /// <summary>
        /// Maps a column name to its index, width and visibility; LoadSettings clears and refills
        /// it.
        /// </summary>
        public ConcurrentDictionary<string, clsGridClumnHolder> cDictColumnIndex = new ConcurrentDictionary<string, clsGridClumnHolder>();
        /// <summary>
        /// Holds a style resource id, not a point size; LoadSettings replaces it from the FontSize
        /// index in su.xml.
        /// </summary>
        public int FontSize = Resource.Style.TextAppearance_AppCompat_Small;
        public clsBlink RowColor;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.netposition_layout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            try
            {
                // Settings load first because the header reads the column map, grid line values
                // and font set here.
                LoadSettings();
                lstViewHeader = view.FindViewById<LinearLayout>(Resource.Id.lstViewHeader);
                lstViewRows = view.FindViewById<ListView>(Resource.Id.lstViewRows);
                objGridRowAdapter = new SurveillanceAdapter(this, clsStatic.lstSurveillance);
                NotifyHeaderChanged();
                lstViewRows.Adapter = objGridRowAdapter;
                clsEventObjects.objEvent.OnUpdateSurvellance += ObjEvent_OnUpdateSurvellance;
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        public override void OnDestroy()
        {
            clsEventObjects.objEvent.OnUpdateSurvellance -= ObjEvent_OnUpdateSurvellance;
            // A refresh already queued on the handler sees the null adapter and returns.
            objGridRowAdapter = null;
            base.OnDestroy();
        }

        private void ObjEvent_OnUpdateSurvellance()
        {
            clsStatic.mHandler.Post(new Java.Lang.Runnable(() =>
            {
                try
                {
                    if (objGridRowAdapter == null)
                    {
                        return;
                    }
                    // The header is redrawn too, so its column widths follow the new longest
                    // values.
                    NotifyHeaderChanged();
                    objGridRowAdapter.isFontSizeChanged = true;
                    objGridRowAdapter.isDrawing = false;
                    objGridRowAdapter.iRowPos = -1;
                    objGridRowAdapter.NotifyDataSetChanged();
                }
                catch (Exception ex)
                {
                    clsErrorWrite.WriteLogFiles(ex);
                }
            }));
        }

        public void LoadSettings()
        {
            try
            {
                // Because the map is cleared first, a failure before LoadXMLColumn leaves it
                // empty, and GetTextViewByColIndex then changes no cell.
                cDictColumnIndex.Clear();
                XmlDocument doc = new XmlDocument();
                doc.Load(System.IO.Path.Combine(Activity.FilesDir.AbsolutePath, "su.xml"));
                XmlNode root = doc.GetElementsByTagName("Surveillance").Item(0);
                // The file stores an index, which clsCommon.GetFontIDByIndex turns into a style
                // id.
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

        /// <summary>
        /// Inflates the header row only once and keeps its view holder in lstViewHeader.Tag; later
        /// calls reuse that holder and re-apply each column.
        /// </summary>
        private void NotifyHeaderChanged()
        {
            try
            {
                SurveillanceViewHolder objHolder;
                if (lstViewHeader.Tag == null)
                {
                    View view = LayoutInflater.From(Activity).Inflate(Resource.Layout.layout_surveillance_grid_row, null, false);
                    objHolder = new SurveillanceViewHolder(view);
                    view.SetBackgroundResource(Resource.Drawable.cell_shape_header);
                    clsCommon.SetSurveillanceGridLine(objHolder, GridLineDirection, true, GridLineColor);
                    lstViewHeader.AddView(view);
                    lstViewHeader.Tag = objHolder;
                }
                else
                {
                    objHolder = (SurveillanceViewHolder)lstViewHeader.Tag;
                }
                // Each property of clsSurveillanceHeaderHolder names a column, and that name is
                // also the header text.
                foreach (PropertyInfo property in typeof(clsSurveillanceHeaderHolder).GetProperties())
                {
                    GetTextViewByColIndex(objHolder, property.Name, property.Name, true);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }

        public void GetTextViewByColIndex(SurveillanceViewHolder viewHolder, string colName, string val, bool isHeader)
        {
            try
            {
                // Columns that are not in cDictColumnIndex are left as they are.
                if (!cDictColumnIndex.TryGetValue(colName.Trim(), out clsGridClumnHolder prop))
                {
                    return;
                }
                TextView txt = null;
                View vLine = null;
                // Cell 0 has no separator; cell n is paired with separator vLine n-1, so hiding a
                // column also hides its line.
                switch (prop.Index)
                {
                    case 0: txt = viewHolder.txtBhav0; break;
                    case 1: txt = viewHolder.txtBhav1; vLine = viewHolder.vLine0; break;
                    case 2: txt = viewHolder.txtBhav2; vLine = viewHolder.vLine1; break;
                    case 3: txt = viewHolder.txtBhav3; vLine = viewHolder.vLine2; break;
                    case 4: txt = viewHolder.txtBhav4; vLine = viewHolder.vLine3; break;
                    case 5: txt = viewHolder.txtBhav5; vLine = viewHolder.vLine4; break;
                    case 6: txt = viewHolder.txtBhav6; vLine = viewHolder.vLine5; break;
                }
                ViewStates state = prop.Visible ? ViewStates.Visible : ViewStates.Gone;
                txt.Visibility = state;
                if (vLine != null)
                {
                    vLine.Visibility = state;
                }
                // Hidden columns skip width, alignment and style.
                if (!prop.Visible)
                {
                    return;
                }
                txt.SetWidth(prop.Width);
                clsCommon.SetTextAlign(txt, val);
                if (isHeader)
                {
                    txt.SetTextAppearance(FontSize);
                    // Finds the longest text in this column across all rows by reading each row's
                    // property named colName through reflection; an empty list gives 0.
                    int iMaxLen = clsStatic.lstSurveillance.Select(c => Convert.ToString(c.GetType().GetProperty(colName).GetValue(c)).Length).DefaultIfEmpty(0).Max();
                    clsCommon.SetGridColumnWidth(colName, FontSize, iMaxLen, txt, cDictColumnIndex);
                }
                else
                {
                    // Data rows take their colours from the holder and their text style from
                    // FontSize.
                    clsCommon.SetRowStyle(txt, viewHolder.objColors, FontSize);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
            }
        }
    }
}

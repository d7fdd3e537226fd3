/*
 * Binds a list of news records to list rows and skips repeated redraws of the same row for a short
 * window. GetView inflates a row or reuses one through its tagged NewsViewHolder. It then paints
 * it by reading each public property of the record through reflection and passing the property
 * name and text to the activity, which chooses the text view. A PaintTask sleeps two seconds in
 * the background and then clears the isDrawing and isFontSizeChanged flags that GetView sets and
 * checks. NewsItemSort orders records newest first by Time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using WELTEVIA.APP.DataHolder;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.Activity;

using WELTEVIACommonLIB.DataHolder;
using WELTEVIAGlobalObject;

using Xamarin.Essentials;
using Java.Nio.Channels;

namespace WELTEVIA.APP.ViewHolder.NewsHolders
{
    public class NewsAdapter : BaseAdapter<clsNewsBind>
    {

        /// <summary>
        /// Keeps the caller's list reference, so Count, the indexer and GetView all read it live
        /// and see later changes by the caller.
        /// </summary>
        List<clsNewsBind> lstNews;
        LayoutInflater l_Inflater;
        Android.Content.Context contex;
        NewsActivity frgNews;
        /// <summary>
        /// With objLastViewHolder, records the last position and row holder that got a full bind;
        /// GetView compares against both to spot a repeat call.
        /// </summary>
        public int iRowPos = -1;
        NewsViewHolder objLastViewHolder;
        /// <summary>
        /// Set true by GetView when a delay starts and cleared by PaintTask on its background
        /// thread about two seconds later; while true, repeat calls for the same row skip the bind.
        /// </summary>
        public bool isDrawing = false;
        /// <summary>
        /// Public so the activity can force the next GetView to bind in full; PaintTask clears it
        /// together with isDrawing.
        /// </summary>
        public bool isFontSizeChanged = false;
        PaintTask objPaintTask;
        /// <summary>
        /// A PaintTask is created but not started, so Dispose always has a task to cancel even if
        /// no delay ever ran.
        /// </summary>
        public NewsAdapter(NewsActivity cont, List<clsNewsBind> results)
        {
            lstNews = results;
            contex = cont.BaseContext;
            frgNews = cont;
            l_Inflater = LayoutInflater.From(contex);
            objPaintTask = new PaintTask(this);
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            NewsViewHolder r_viewHolder = null;
            // A new row is inflated and its holder stored in Tag, so a recycled row reuses the
            // holder instead of searching its child views again.
            if (convertView == null)
            {
                convertView = l_Inflater.Inflate(Resource.Layout.layout_news_grid_row, parent, false);
                r_viewHolder = new NewsViewHolder(convertView);
                convertView.Tag = r_viewHolder;
            }
            else
            {
                r_viewHolder = (convertView.Tag as NewsViewHolder);
            }
            // With an empty list the row is returned without binding, so no index is read.
            if (lstNews.Count == 0)
            {
                return convertView;
            }
            // When clsConstant.ISDBUG is true the throttle is skipped and every call binds the row
            // in full.
            if (clsConstant.ISDBUG == false)
            {
                // A full bind runs when no delay is pending, the position or row view changed, or
                // the font size changed. A repeat call for the same position and row within the
                // delay returns the row unchanged.
                if (isDrawing == false || iRowPos != position || r_viewHolder != objLastViewHolder || isFontSizeChanged == true)
                {
                    iRowPos = position;
                    objLastViewHolder = r_viewHolder;
                    if (isDrawing == false)
                    {
                        isDrawing = true;
                        // The last delay task cleared isDrawing as its final step, so each new
                        // delay gets its own task and at most one delay is pending at a time.
                        objPaintTask = new PaintTask(this);
                        objPaintTask.ExecuteOnExecutor();
                    }
                }
                else
                {
                    return convertView;
                }
            }
            // Every news row takes the same RowColor from the activity; the holder keeps it in
            // objColors.
            r_viewHolder.objColors = frgNews.RowColor;
            convertView.SetBackgroundColor(r_viewHolder.objColors.BackColor);

            clsCommon.SetNewsGridLine(r_viewHolder, frgNews.GridLineDirection, false, frgNews.GridLineColor);
            // Each public property of the record's runtime type is sent with its name as the
            // column key. A null value becomes an empty string through Convert.ToString. A getter
            // that throws skips only that property, leaving its text view as it was.
            foreach (var prop in lstNews[position].GetType().GetProperties())
            {
                string value = "";
                try
                {
                    value = Convert.ToString(prop.GetValue(lstNews[position]));
                }
                catch (Exception ex)
                {
                    continue;
                }
                frgNews.GetTextViewByColIndex(r_viewHolder, prop.Name, value);
            }

            return convertView;
        }
        /// <summary>
        /// Exceptions from cancelling are swallowed so base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                objPaintTask.Cancel(true);
            }
            catch (Exception)
            {

            }
            base.Dispose(disposing);
        }



        /// <summary>
        /// Returns null for a null list or a position at or past the end; a negative position is
        /// not checked and the list indexer throws.
        /// </summary>
        public override clsNewsBind this[int position]
        {
            get
            {
                if (lstNews == null || position >= lstNews.Count)
                {
                    return null;
                }
                return lstNews[position];
            }
        }

        public override int Count
        {
            get { return lstNews.Count; }
        }

        /// <summary>
        /// The id is the row position, so ids shift whenever the list order changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return Convert.ToInt64(position);
        }
        private class PaintTask1
        {
            NewsAdapter adp;
            public bool IsCompleted = true;
            public PaintTask1(NewsAdapter adp1)
            {
                adp = adp1;
            }
        }
        /// <summary>
        /// Does nothing on the UI thread. It only waits two seconds and clears the flags, and it
        /// does not refresh the list, so a row skipped during the wait stays as last drawn until
        /// GetView is called for it again.
        /// </summary>
        private class PaintTask : AsyncTaskExecutorService<Java.Lang.Object, Java.Lang.Object, Java.Lang.Object>
        {
            NewsAdapter adp;


            public PaintTask(NewsAdapter adp1)
            {
                adp = adp1;
            }


            protected override void OnPreExecute()
            {
                base.OnPreExecute();
            }
            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                Java.Lang.Thread.Sleep(2000);
                adp.isDrawing = false;
                adp.isFontSizeChanged = false;
                return null;
            }
            protected override void OnPostExecute(Java.Lang.Object result)
            {
                base.OnPostExecute(result);
            }
        }
        /// <summary>
        /// Compares y to x so later times sort first, e.g. 10:05 comes before 09:30. If either Time
        /// fails to convert, the pair counts as equal.
        /// </summary>
        public class NewsItemSort : System.Collections.Generic.IComparer<clsNewsBind>
        {


            public int Compare(clsNewsBind x, clsNewsBind y)
            {
                try
                {
                    return Convert.ToDateTime(y.Time).CompareTo(Convert.ToDateTime(x.Time));
                }
                catch (Exception ex)
                {

                }
                return 0;
            }
        }
    }


    /// <summary>
    /// Caches the three text views, three line views and hView1 of one news row, looked up once
    /// when the row is inflated.
    /// </summary>
    public class NewsViewHolder : Java.Lang.Object
    {
        public TextView txtBhav0;
        public TextView txtBhav1;
        public TextView txtBhav2;
        public View vLine0;
        public View vLine1;
        public View vLine2;
        public View hView1;
        /// <summary>
        /// Set on every full bind to the color object used for the row background.
        /// </summary>
        public clsBlink objColors;
        public NewsViewHolder(View v) : base()
        {
            this.txtBhav0 = v.FindViewById<TextView>(Resource.Id.txtBhav0);
            this.txtBhav1 = v.FindViewById<TextView>(Resource.Id.txtBhav1);
            this.txtBhav2 = v.FindViewById<TextView>(Resource.Id.txtBhav2);
            this.vLine0 = v.FindViewById<View>(Resource.Id.vLine0);
            this.vLine1 = v.FindViewById<View>(Resource.Id.vLine1);
            this.vLine2 = v.FindViewById<View>(Resource.Id.vLine2);
            this.hView1 = v.FindViewById<View>(Resource.Id.hView1);
        }
    }
}

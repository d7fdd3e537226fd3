/*
 * Feeds a file explorer list: ExplorerAdapter renders each ExplorerItem into an inflated
 * rowExplorerList row, caching the row's views in an ExplorerViewHolder kept in the view's Tag so
 * recycled rows skip lookups. ExplorerItemSort orders items newest first by parsing their
 * DateModified text. ImgIndex picks one of three icons from a fixed table.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace WELTEVIA.APP.ViewHolder.ExplorerHolders
{
    internal class ExplorerAdapter : BaseAdapter<ExplorerItem>
    {
        private LayoutInflater l_Inflater;
        private Context mContext;
        public override ExplorerItem this[int position]
        {
            get
            {

                // Returns null when the list is null or the position is at or past its end.
                if (lstItems == null || position >= lstItems.Count)
                    return null;

                return lstItems[position];
            }
        }
        public override int Count
        {
            get
            {
                // Reads the caller's list directly; the adapter stores the reference, not a copy,
                // so caller changes show up here.
                return lstItems.Count;
            }
        }
        private List<ExplorerItem> lstItems;
        /// <summary>
        /// ImgIndex 0, 1 and 2 select these icons in order; any other index throws in GetView.
        /// </summary>
        int[] imgid =
         {
                Resource.Drawable.MyDocuments2,
                Resource.Drawable.Folder,
                Resource.Drawable.Document
            };
        public ExplorerAdapter(Context cont, List<ExplorerItem> objects) : base()
        {
            mContext = cont;
            lstItems = objects;
            l_Inflater = LayoutInflater.From(mContext);
        }

        public override long GetItemId(int position)
        {
            // Ids are positions, so they change when the list is reordered.
            return Convert.ToInt64(position);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ExplorerViewHolder holder = null;
            // A new row is inflated only when there is nothing to recycle; attachToRoot is false
            // because the ListView adds the row itself.
            if (convertView == null)
            {
                convertView = l_Inflater.Inflate(Resource.Layout.rowExplorerList, parent, false);
                holder = new ExplorerViewHolder(convertView);
                convertView.Tag = holder;
            }
            else
            {
                holder = (ExplorerViewHolder)convertView.Tag;
            }

            var item = lstItems[position];
            if (item != null)
            {
                // Used without a null check, so the row layout must contain imgFileDir.
                holder.imgFileDir.SetImageResource(imgid[item.ImgIndex]);

                // Text views are optional: a missing id leaves the field null and that value is
                // skipped.
                if (holder.txtExplorerDirName != null)
                {
                    holder.txtExplorerDirName.Text = item.Name;
                }
                if (holder.txtExplorerDirItemCount != null)
                {
                    holder.txtExplorerDirItemCount.Text = item.Data;
                }
                if (holder.txtExplorerDirDate != null)
                {
                    holder.txtExplorerDirDate.Text = item.DateModified;
                }
            }
            return convertView;
        }
    }


    public class ExplorerItemSort : IComparer<ExplorerItem>
    {
        #region IComparer<ExplorerItem> Members

        public int Compare(ExplorerItem x, ExplorerItem y)
        {
            // Compares y to x, so a later date sorts first. Parsing uses the current culture;
            // unparseable text throws, and null parses as DateTime.MinValue.
            return Convert.ToDateTime(y.DateModified).CompareTo(Convert.ToDateTime(x.DateModified));
        }

        #endregion
    }


    /// <summary>
    /// Derives from Java.Lang.Object so it can be stored in View.Tag.
    /// </summary>
    public class ExplorerViewHolder : Java.Lang.Object
    {
        //explorer row item control        
        public TextView txtExplorerDirName;
        public TextView txtExplorerDirItemCount;
        public TextView txtExplorerDirDate;
        public ImageView imgFileDir;
        
        public ExplorerViewHolder(View v) : base()
        {
            txtExplorerDirName = v.FindViewById<TextView>(Resource.Id.txtExplorerDirName);
            txtExplorerDirItemCount = v.FindViewById<TextView>(Resource.Id.txtExplorerDirItemCount);
            txtExplorerDirDate = v.FindViewById<TextView>(Resource.Id.txtExplorerDirDate);
            imgFileDir = v.FindViewById<ImageView>(Resource.Id.imgFileDir);                        
        }
    }


    public class ExplorerItem
    {
        public string Name;
        public string Data;
        public string DateModified;
        public string Path;
        public string Image;
        public int ImgIndex;

        /// <summary>
        /// Arguments map in order to Name, Data, DateModified, Path, Image and ImgIndex.
        /// </summary>
        public ExplorerItem(string n, string d, string dt, string p, string img, int imgInd)
        {
            Name = n;
            Data = d;
            DateModified = dt;
            Path = p;
            Image = img;
            ImgIndex = imgInd;
        }
    }
}

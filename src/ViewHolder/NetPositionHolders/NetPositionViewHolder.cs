/*
 * Caches the text and divider views of one net position row so they are looked up once per
 * inflated row. NetPositionAdapter builds the holder when it inflates a new row, stores it in the
 * row's Tag and reads it back when a row is recycled. It derives from Java.Lang.Object because
 * View.Tag holds only Java objects. The adapter then passes it, with each value to show, to the
 * fragment's and clsCommon's row methods.
 */
using WELTEVIA.APP.DataHolder;
using System;
using Android.Views;
using Android.Widget;


namespace WELTEVIA.APP.ViewHolder.NetPositionHolders
{
    /// <summary>
    /// View holder for Net position list view
    /// Cell coloring based on valid state
    /// </summary>
    public class NetPositionViewHolder : Java.Lang.Object
    {
        /// <summary>
        /// Sixteen value cells, txtBhav0 to txtBhav15, each bound to the id with the same number.
        /// </summary>
        public TextView txtBhav0, txtBhav1, txtBhav2, txtBhav3, txtBhav4, txtBhav5, txtBhav6, txtBhav7, txtBhav8, txtBhav9, txtBhav10, txtBhav11, txtBhav12,
      txtBhav13, txtBhav14, txtBhav15;
        /// <summary>
        /// Sixteen divider views, each from the viewLine id with the same number, plus hView1.
        /// </summary>
        public View vLine0, vLine1, vLine2, vLine3, vLine4, vLine5, vLine6, vLine7, vLine8, vLine9, vLine10, vLine11
                  , vLine12, vLine13, vLine14, vLine15, hView1;
        /// <summary>
        /// Row colors, which the adapter sets on each bind it doesn't skip, before using BackColor
        /// as the row background.
        /// </summary>
        public clsBlink objColors;

        /// <summary>
        /// Cell with for cell coloring
        /// </summary>
        /// <param name="v"></param>
        public NetPositionViewHolder(View v)
        {
            // FindViewById returns null when the layout has no such id, so a field stays null if
            // the row layout lacks that view.
            txtBhav0 = v.FindViewById<TextView>(Resource.Id.txtBhav0);
            txtBhav1 = v.FindViewById<TextView>(Resource.Id.txtBhav1);
            txtBhav2 = v.FindViewById<TextView>(Resource.Id.txtBhav2);
            txtBhav3 = v.FindViewById<TextView>(Resource.Id.txtBhav3);
            txtBhav4 = v.FindViewById<TextView>(Resource.Id.txtBhav4);
            txtBhav5 = v.FindViewById<TextView>(Resource.Id.txtBhav5);
            txtBhav6 = v.FindViewById<TextView>(Resource.Id.txtBhav6);
            txtBhav7 = v.FindViewById<TextView>(Resource.Id.txtBhav7);
            txtBhav8 = v.FindViewById<TextView>(Resource.Id.txtBhav8);
            txtBhav9 = v.FindViewById<TextView>(Resource.Id.txtBhav9);
            txtBhav10 = v.FindViewById<TextView>(Resource.Id.txtBhav10);
            txtBhav11 = v.FindViewById<TextView>(Resource.Id.txtBhav11);
            txtBhav12 = v.FindViewById<TextView>(Resource.Id.txtBhav12);
            txtBhav13 = v.FindViewById<TextView>(Resource.Id.txtBhav13);
            txtBhav14 = v.FindViewById<TextView>(Resource.Id.txtBhav14);
            txtBhav15 = v.FindViewById<TextView>(Resource.Id.txtBhav15);


            vLine0 = v.FindViewById<View>(Resource.Id.viewLine0);
            vLine1 = v.FindViewById<View>(Resource.Id.viewLine1);
            vLine2 = v.FindViewById<View>(Resource.Id.viewLine2);
            vLine3 = v.FindViewById<View>(Resource.Id.viewLine3);
            vLine4 = v.FindViewById<View>(Resource.Id.viewLine4);
            vLine5 = v.FindViewById<View>(Resource.Id.viewLine5);
            vLine6 = v.FindViewById<View>(Resource.Id.viewLine6);
            vLine7 = v.FindViewById<View>(Resource.Id.viewLine7);
            vLine8 = v.FindViewById<View>(Resource.Id.viewLine8);
            vLine9 = v.FindViewById<View>(Resource.Id.viewLine9);
            vLine10 = v.FindViewById<View>(Resource.Id.viewLine10);
            vLine11 = v.FindViewById<View>(Resource.Id.viewLine11);
            vLine12 = v.FindViewById<View>(Resource.Id.viewLine12);
            vLine13 = v.FindViewById<View>(Resource.Id.viewLine13);
            vLine14 = v.FindViewById<View>(Resource.Id.viewLine14);
            vLine15 = v.FindViewById<View>(Resource.Id.viewLine15);
            // hView1 uses the h_line id instead of the numbered pattern.
            hView1 = v.FindViewById<View>(Resource.Id.h_line);
        }

    }
}

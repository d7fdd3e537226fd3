/*
 * Caches the child views of one trade book row so that they are looked up once, when the row is
 * built, and not on every bind. It finds twelve text views, twelve line views and one horizontal
 * view by resource id and keeps a color slot for the row. It extends Java.Lang.Object so that it
 * can be stored in an Android view's Tag.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIACommonLIB.DataHolder;
using WELTEVIAGlobalObject;
using Xamarin.Essentials;

namespace WELTEVIA.APP.ViewHolder.TradeBookHolders
{
    /// <summary>
    /// The fields are public, so code holding the row's view holder reads and writes these views
    /// directly.
    /// </summary>
    public class TradeBookViewHolder : Java.Lang.Object
    {
        public TextView txtBhav0;
        public TextView txtBhav1;
        public TextView txtBhav2;
        public TextView txtBhav3;
        public TextView txtBhav4;
        public TextView txtBhav5;
        public TextView txtBhav6;
        public TextView txtBhav7;
        public TextView txtBhav8;
        public TextView txtBhav9;
        public TextView txtBhav10;
        public TextView txtBhav11;
        public View vLine0;
        public View vLine1;
        public View vLine2;
        public View vLine3;
        public View vLine4;
        public View vLine5;
        public View vLine6;
        public View vLine7;
        public View vLine8;
        public View vLine9;
        public View vLine10;
        public View vLine11;
        public View hView1;

        /// <summary>
        /// Not set by the constructor, so it stays null until a bind assigns the row colors.
        /// </summary>
        public clsBlink objColors;
        /// <summary>
        /// The given view must be the inflated row; any id not found in it leaves its field null,
        /// and code that uses that field then fails.
        /// </summary>
        public TradeBookViewHolder(View v) : base()
        {
            // The text views follow the numbered ids txtBhav0 to txtBhav11 of the row layout.
            this.txtBhav0 = v.FindViewById<TextView>(Resource.Id.txtBhav0);
            this.txtBhav1 = v.FindViewById<TextView>(Resource.Id.txtBhav1);
            this.txtBhav2 = v.FindViewById<TextView>(Resource.Id.txtBhav2);
            this.txtBhav3 = v.FindViewById<TextView>(Resource.Id.txtBhav3);
            this.txtBhav4 = v.FindViewById<TextView>(Resource.Id.txtBhav4);
            this.txtBhav5 = v.FindViewById<TextView>(Resource.Id.txtBhav5);
            this.txtBhav6 = v.FindViewById<TextView>(Resource.Id.txtBhav6);
            this.txtBhav7 = v.FindViewById<TextView>(Resource.Id.txtBhav7);
            this.txtBhav8 = v.FindViewById<TextView>(Resource.Id.txtBhav8);
            this.txtBhav9 = v.FindViewById<TextView>(Resource.Id.txtBhav9);
            this.txtBhav10 = v.FindViewById<TextView>(Resource.Id.txtBhav10);
            this.txtBhav11 = v.FindViewById<TextView>(Resource.Id.txtBhav11);
            // The line views follow the ids vLine0 to vLine11 in the same order, one for each text
            // view index.
            this.vLine0 = v.FindViewById<View>(Resource.Id.vLine0);
            this.vLine1 = v.FindViewById<View>(Resource.Id.vLine1);
            this.vLine2 = v.FindViewById<View>(Resource.Id.vLine2);
            this.vLine3 = v.FindViewById<View>(Resource.Id.vLine3);
            this.vLine4 = v.FindViewById<View>(Resource.Id.vLine4);
            this.vLine5 = v.FindViewById<View>(Resource.Id.vLine5);
            this.vLine6 = v.FindViewById<View>(Resource.Id.vLine6);
            this.vLine7 = v.FindViewById<View>(Resource.Id.vLine7);
            this.vLine8 = v.FindViewById<View>(Resource.Id.vLine8);
            this.vLine9 = v.FindViewById<View>(Resource.Id.vLine9);
            this.vLine10 = v.FindViewById<View>(Resource.Id.vLine10);
            this.vLine11 = v.FindViewById<View>(Resource.Id.vLine11);
            this.hView1 = v.FindViewById<View>(Resource.Id.hView1);
        }
    }
}

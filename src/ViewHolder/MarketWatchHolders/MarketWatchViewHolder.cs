/*
 * Caches the views of one market-watch row, each looked up once by resource id, so a recycled row
 * can be refilled without searching again. It derives from Java.Lang.Object so it can be stored in
 * View.Tag. Bid and ask each have both a text view and a button. Any id missing from the inflated
 * layout leaves its field null, so users must check before writing.
 */
using System;
using Android.Views;
using Android.Widget;
using Java.Lang;
using AndroidX.AppCompat.Widget;

namespace WELTEVIA.APP.ViewHolder.MarketWatchHolders
{
    public class MarketWatchViewHolder : Java.Lang.Object
    {
        public TextView txtSymbol;
        public TextView txtValueDate;
        public TextView txtTime;
        public TextView txtBid;
        /// <summary>
        /// Bid and ask buttons are AppCompatButton, so the layout must declare that type or a
        /// subclass for the lookup to succeed.
        /// </summary>
        public AppCompatButton btnBid;
        public TextView txtAsk;
        public AppCompatButton btnAsk;
        public TextView txtHigh;
        public TextView txtLow;
        public TextView txtDayChg;
        public MarketWatchViewHolder(View convertView) : base()
        {
            txtSymbol = convertView.FindViewById<TextView>(Resource.Id.txtSymbol);
            txtValueDate = convertView.FindViewById<TextView>(Resource.Id.txtValueDate);
            txtTime = convertView.FindViewById<TextView>(Resource.Id.txtTime);
            txtBid = convertView.FindViewById<TextView>(Resource.Id.txtBid);
            btnBid = convertView.FindViewById<AppCompatButton>(Resource.Id.btnBid);
            txtAsk = convertView.FindViewById<TextView>(Resource.Id.txtAsk);
            btnAsk = convertView.FindViewById<AppCompatButton>(Resource.Id.btnAsk);
            txtHigh = convertView.FindViewById<TextView>(Resource.Id.txtHigh);
            txtLow = convertView.FindViewById<TextView>(Resource.Id.txtLow);
            txtDayChg = convertView.FindViewById<TextView>(Resource.Id.txtDayChg);
        }
    }
}

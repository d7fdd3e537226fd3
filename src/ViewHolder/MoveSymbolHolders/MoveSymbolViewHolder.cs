using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace WELTEVIA.APP.ViewHolder.MoveSymbolHolders
{
    /// <summary>
    /// View holder to hold moe symbol details
    /// </summary>
    public class MoveSymbolViewHolder : Java.Lang.Object
    {

        public TextView tvMoveSymbol;
        public RadioButton rdoMoveSymbol;
        /// <summary>
        /// Position the row is bound to. The adapter updates it when the row is recycled for
        /// another position.
        /// </summary>
        public int iPostion;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="v"></param>
        /// <param name="pos"></param>
        public MoveSymbolViewHolder(View v, int pos)
        {
            iPostion = pos;
           tvMoveSymbol = v.FindViewById<TextView>(Resource.Id.txtSymbol);
            rdoMoveSymbol = v.FindViewById<RadioButton>(Resource.Id.rdoMoveSymbol);
        }

    }
}

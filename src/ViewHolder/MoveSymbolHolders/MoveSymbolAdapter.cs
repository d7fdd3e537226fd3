using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.ViewHolder.MoveSymbolHolders;



namespace WELTEVIA.APP.ViewHolder.MoveSymbolHolders
{
	/// <summary>
	/// LisAdapter for Move symbol screen
	/// </summary>
    class MoveSymbolAdapter : BaseAdapter<MoveSymbolItem>
	{
		Context context;
		List<MoveSymbolItem> lstSymbol;
		LayoutInflater l_Inflater;

		public MoveSymbolAdapter(Context cont,List<MoveSymbolItem> objMoveSymbol)
		{
			context = cont;
			lstSymbol = objMoveSymbol;
			l_Inflater = LayoutInflater.From(context);

		}

        /// <summary>
        /// Get view for row and load the data to cell
        /// </summary>
        /// <param name="position"></param>
        /// <param name="convertView"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			MoveSymbolViewHolder holder = null;
			if (convertView == null)
			{
                convertView = l_Inflater.Inflate(Resource.Layout.xml_new_movesymbol_row, parent, false);
				holder = new MoveSymbolViewHolder(convertView, position);
				// The click handlers are set only when a row is first inflated. They read the
				// position the row is bound to now, which a recycled row updates below.
				convertView.Click += (sender, e) =>
				{
					UpdateView(holder.iPostion);
				};


                holder.rdoMoveSymbol.Click += (sender, e) =>
                {
                    UpdateView(holder.iPostion);
                };
                
				convertView.Tag = holder;
			}
			else
			{
				holder = (MoveSymbolViewHolder)convertView.Tag;
			}
            holder.iPostion = position;
            holder.rdoMoveSymbol.Tag = position;
            // Text and check state are rebound on every call, including for recycled rows.
            holder.tvMoveSymbol.Text = lstSymbol[position].Symbol;
            holder.rdoMoveSymbol.Checked = lstSymbol[position].IsChecked;
			return convertView;
		}

        /// <summary>
        /// Update view on radio button click
        /// </summary>
        /// <param name="position"></param>
		public void UpdateView(int position)
		{
            try
            {
                // Every check is cleared first so that at most one item is checked. Errors while
                // clearing are swallowed, and the new check is still set.
                for (int i = 0; i < lstSymbol.Count; i++)
                {
                    if (lstSymbol[i].IsChecked)
                    { lstSymbol[i].IsChecked = false; }
                }
            }
            catch (Exception)
            {
            }

            // position must be inside the list, otherwise this line throws.
            lstSymbol[position].IsChecked = true;
            NotifyDataSetChanged();
		}

        /// <summary>
        /// Move MarketWatch Symbol Up
        /// </summary>
        /// <param name="symCurrent"></param>
        /// <param name="symReplace"></param>
        /// <param name="indCurrent"></param>
        public void MoveUp(string symCurrent, string symReplace, int indCurrent)
        {
            // Swaps by writing fresh items: symCurrent lands checked at indCurrent - 1, and
            // symReplace lands unchecked at indCurrent. For example, [A,B,C] with
            // MoveUp("C","B",2) gives [A,C*,B]. indCurrent must be at least 1.
            MoveSymbolItem moveSymCurrent = new MoveSymbolItem();
            moveSymCurrent.IsChecked = true;
            moveSymCurrent.Symbol = symCurrent;
            lstSymbol[(indCurrent - 1)] = moveSymCurrent;
            MoveSymbolItem moveSymH = new MoveSymbolItem();
            moveSymH.IsChecked = false;
            moveSymH.Symbol = symReplace;
            lstSymbol[indCurrent] = moveSymH;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Move MarketWatch symbol down
        /// </summary>
        /// <param name="symCurrent"></param>
        /// <param name="symReplace"></param>
        /// <param name="indCurrent"></param>
        public void MoveDown(string symCurrent, string symReplace, int indCurrent)
        {
            // Mirror of MoveUp: symCurrent lands checked at indCurrent + 1, so indCurrent must be
            // below Count - 1. For example, [A,B,C] with MoveDown("A","B",0) gives [B,A*,C].
            MoveSymbolItem moveSymCurrent = new MoveSymbolItem();
            moveSymCurrent.IsChecked = true;
            moveSymCurrent.Symbol = symCurrent;
            lstSymbol[indCurrent + 1] = moveSymCurrent;
            MoveSymbolItem moveSymH = new MoveSymbolItem();
            moveSymH.IsChecked = false;
            moveSymH.Symbol = symReplace;
            lstSymbol[indCurrent] = moveSymH;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Get default select symbol
        /// </summary>
        /// <returns></returns>
        public string GetCheckedSymbol()
        {
            // Returns the first checked symbol, or an empty string when nothing is checked.
            for (int i = 0; i < lstSymbol.Count; i++)
            {
                if (lstSymbol[i].IsChecked)
                {
                    return lstSymbol[i].Symbol;
                }
            }
            return "";
        }

        /// <summary>
        /// Get item at position
        /// </summary>
        public override MoveSymbolItem this[int position]
        {
            get
            {
                if (lstSymbol == null || position >= lstSymbol.Count)
                { return null; }
                return lstSymbol[position];
            }
        }

        /// <summary>
        /// Get Item count
        /// </summary>
        public override int Count
        {
            get
            {
                return lstSymbol.Count;
            }
        }

        /// <summary>
        /// Get item based on position
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override long GetItemId(int position)
        {
            // The id is the position, so it changes when MoveUp or MoveDown reorders the list.
            return Convert.ToInt64(position);
        }
	}
}

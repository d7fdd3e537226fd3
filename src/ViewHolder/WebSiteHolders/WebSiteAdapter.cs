/*
 * Shows rate rows of symbol, lot description, price and bracketed day change, and applies live
 * quotes that arrive as '^^^'-separated text. A changed price paints the price cell with an up or
 * down colour and queues that cell with its time in a static queue. UpdaterTask drains the queue
 * and switches each cell to the rateupdate colour about 400 ms after its change. The item list can
 * also be written to a Parcel and rebuilt from it, field by field in a fixed order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WELTEVIA.APP.Classes;

namespace WELTEVIA.APP.ViewHolder.WebSiteHolders
{
    public class WebSiteAdapter : BaseAdapter<WebSiteItem>, IParcelable, IParcelableCreator
    {
        /// <summary>
        /// The queue is static, so every adapter instance shares it, and CancelTask empties it for
        /// all of them.
        /// </summary>
        static ConcurrentQueue<Tuple<TextView, DateTime>> cqUpdater = new ConcurrentQueue<Tuple<TextView, DateTime>>();

        List<WebSiteItem> lstItems;
        LayoutInflater l_Inflater;
        float fTextSize;
        UpdaterTask tskUpdater = null;

        public WebSiteAdapter(Context cont, List<WebSiteItem> items, float textSize)
        {
            lstItems = items;
            fTextSize = textSize;
            l_Inflater = LayoutInflater.From(cont);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            WebSiteViewHolder holder;
            if (convertView == null)
            {
                convertView = l_Inflater.Inflate(Resource.Layout.website_row, parent, false);
                holder = new WebSiteViewHolder(convertView, fTextSize);
                convertView.Tag = holder;
            }
            else
            {
                holder = (WebSiteViewHolder)convertView.Tag;
            }
            WebSiteItem item = lstItems[position];
            holder.txtSymbol.SetText(item.Symbol, TextView.BufferType.Normal);
            holder.txtLotDesc.SetText(item.LotDesc, TextView.BufferType.Normal);
            holder.txtPrice.SetText(item.Price, TextView.BufferType.Normal);
            holder.txtDayChange.SetText(item.DayChge, TextView.BufferType.Normal);
            SetDayChangeColor(holder, item.DayChge);
            return convertView;
        }

        /// <summary>
        /// Brackets and '+' are trimmed before parsing. '[+1.25]' gives 1.25 and green, '[-0.5]'
        /// gives orange-red, and text that fails to parse counts as zero and shows grey.
        /// </summary>
        private void SetDayChangeColor(WebSiteViewHolder holder, string dayChange)
        {
            double.TryParse(dayChange.Trim('[', ']', '+'), NumberStyles.Float, CultureInfo.InvariantCulture, out double dValue);
            Color color = dValue > 0 ? Color.LimeGreen : dValue < 0 ? Color.OrangeRed : Color.LightGray;
            holder.txtSymbol.SetTextColor(color);
            holder.txtDayChange.SetTextColor(color);
        }

        public View UpdateView(int index, View row, string message)
        {
            // The message needs at least five parts; part 1 is the price and part 2 the day
            // change, and the others are not read here.
            var arrdata = message.Split(new string[] { "^^^" }, StringSplitOptions.None);
            if (arrdata.Length < 5 || index < 0 || index >= lstItems.Count)
            {
                return row;
            }
            // The item is updated even when row is null, so a later GetView shows the latest
            // quote.
            WebSiteItem item = lstItems[index];
            double.TryParse(item.Price, NumberStyles.Float, CultureInfo.InvariantCulture, out double prevPrice);
            double.TryParse(arrdata[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double newPrice);
            item.Price = arrdata[1];
            item.DayChge = "[" + arrdata[2] + "]";

            WebSiteViewHolder holder = row?.Tag as WebSiteViewHolder;
            if (holder != null)
            {
                holder.txtPrice.SetText(item.Price, TextView.BufferType.Normal);
                holder.txtDayChange.SetText(item.DayChge, TextView.BufferType.Normal);
                SetDayChangeColor(holder, item.DayChge);
                // There is no flash when the old price was zero or unparsable, as on the first
                // quote, or when the price is unchanged. Example: a move from 101.5 to 101.7
                // paints rateup, and the reset follows about 400 ms later.
                if (prevPrice != 0 && prevPrice != newPrice)
                {
                    holder.txtPrice.SetBackgroundResource(newPrice > prevPrice ? Resource.Color.rateup : Resource.Color.ratedown);
                    cqUpdater.Enqueue(Tuple.Create(holder.txtPrice, DateTime.Now));
                    // A task is started only if none is running; a running task picks up the new
                    // entry from the queue.
                    if (tskUpdater == null || tskUpdater.IsCompleted)
                    {
                        tskUpdater = new UpdaterTask();
                        tskUpdater.ExecuteOnExecutor();
                    }
                }
            }
            return row;
        }

        /// <summary>
        /// Stops the running task and discards pending resets. Cells already painted up or down
        /// keep that colour.
        /// </summary>
        public void CancelTask()
        {
            if (tskUpdater != null && !tskUpdater.IsCompleted)
            {
                tskUpdater.Cancel(true);
                tskUpdater = null;
            }
            while (cqUpdater.TryDequeue(out var objUpdater))
            {
            }
        }

        private class UpdaterTask : AsyncTaskExecutorService<Java.Lang.Object, TextView, Java.Lang.Boolean>
        {
            protected override Java.Lang.Boolean DoInBackground(params Java.Lang.Object[] @params)
            {
                // Entries are taken in arrival order, so each sleep is at most 400 ms; a cell
                // queued 150 ms ago waits 250 ms.
                while (!isCancelled && cqUpdater.TryDequeue(out var objUpdater))
                {
                    double dWait = 400 - (DateTime.Now - objUpdater.Item2).TotalMilliseconds;
                    if (dWait > 0)
                    {
                        Java.Lang.Thread.Sleep((long)dWait);
                    }
                    // PublishProgress hands the cell to OnProgressUpdate, which sets the neutral
                    // colour.
                    PublishProgress(objUpdater.Item1);
                }
                return Java.Lang.Boolean.False;
            }

            protected override void OnProgressUpdate(TextView tv)
            {
                tv.SetBackgroundResource(Resource.Color.rateupdate);
            }
        }

        public override WebSiteItem this[int position]
        {
            get { return lstItems == null || position >= lstItems.Count ? null : lstItems[position]; }
        }

        public override int Count
        {
            get { return lstItems.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Fields are read in exactly the order WriteToParcel writes them: the count, then two ints
        /// and four strings per item.
        /// </summary>
        public WebSiteAdapter(Parcel source)
        {
            lstItems = new List<WebSiteItem>();
            int count = source.ReadInt();
            for (int i = 0; i < count; i++)
            {
                lstItems.Add(new WebSiteItem() { SymbolID = source.ReadInt(), SymbolIndex = source.ReadInt(), Symbol = source.ReadString(), LotDesc = source.ReadString(), DayChge = source.ReadString(), Price = source.ReadString() });
            }
        }

        public int DescribeContents()
        {
            return 0;
        }

        public void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
        {
            dest.WriteInt(lstItems.Count);
            foreach (WebSiteItem item in lstItems)
            {
                dest.WriteInt(item.SymbolID);
                dest.WriteInt(item.SymbolIndex);
                dest.WriteString(item.Symbol);
                dest.WriteString(item.LotDesc);
                dest.WriteString(item.DayChge);
                dest.WriteString(item.Price);
            }
        }

        public Java.Lang.Object CreateFromParcel(Parcel source)
        {
            return new WebSiteAdapter(source);
        }

        public Java.Lang.Object[] NewArray(int size)
        {
            return new WebSiteAdapter[size];
        }
    }

    public class WebSiteViewHolder : Java.Lang.Object
    {
        public TextView txtSymbol, txtLotDesc, txtPrice, txtDayChange;

        public WebSiteViewHolder(View v, float textSize)
        {
            txtSymbol = v.FindViewById<TextView>(Resource.Id.txtWebSymbol);
            txtLotDesc = v.FindViewById<TextView>(Resource.Id.txtWebLotDesc);
            txtPrice = v.FindViewById<TextView>(Resource.Id.txtWebPrice);
            txtDayChange = v.FindViewById<TextView>(Resource.Id.txtWebDayChange);
            // All four cells get the text size that was passed to the adapter.
            foreach (TextView tv in new[] { txtSymbol, txtLotDesc, txtPrice, txtDayChange })
            {
                tv.TextSize = textSize;
            }
        }
    }
}

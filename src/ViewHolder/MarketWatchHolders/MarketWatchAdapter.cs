/*
 * Binds live rate rows to a market-watch list and briefly highlights each changed price. GetView
 * fills a whole row from the adapter's list. UpdateView applies one incoming tick: it compares the
 * tick with the stored entry, redraws only the fields that changed, and writes the new values back
 * into the list. A rise or fall in Bid or Ask tints that cell and queues a reset entry on a static
 * queue. A background UpdaterTask drains that queue and clears the tint on the UI thread about 400
 * ms after each change. When trading is enabled, the Bid and Ask buttons open an order dialog for
 * the row's symbol.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using WELTEVIA.APP.Activity;
using WELTEVIA.APP.Classes;
using WELTEVIA.APP.DataHolder;
using WELTEVIACommonLIB.DataHolder;
using Java.Lang;

namespace WELTEVIA.APP.ViewHolder.MarketWatchHolders
{
    class MarketWatchAdapter : BaseAdapter<clsLiveRateHolder>,  Java.IO.ISerializable, IParcelable, IParcelableCreator
    {
        /// <summary>
        /// Label prefixes shared by GetView and UpdateView, so a full bind and a partial update
        /// render identical text.
        /// </summary>
        const string DAY_CHG_TEXT = "Day Chg :  ";
        const string HIGH_TEXT = "High : ";
        const string LOW_TEXT = "Low : ";
        const long serialVersionUID = 4L;
        /// <summary>
        /// Static, so every adapter instance shares one queue of pending background resets;
        /// CancelTask on any instance empties it for all of them.
        /// </summary>
        static ConcurrentQueue<clsUpdater> cqUpdater = new ConcurrentQueue<clsUpdater>();

        /// <summary>
        /// Holds the caller's list reference itself, so the values UpdateView writes back are the
        /// baseline the next tick is compared against.
        /// </summary>
        List<clsLiveRateHolder> lstLiveRate;

        private int mData;
        LayoutInflater l_Inflater;
        public OrderEntryDialog objOrderEntryDialog;
        Context contex;
        UpdaterTask tskUpdater = null;

        /// <summary>
        /// Field selectors passed to SetTextToUpdaterFields; any value other than iBid is treated
        /// as Ask there.
        /// </summary>
        public int iBid = 2, iAsk = 3;

        /// <summary>
        /// Only this constructor sets the list, context and inflater that GetView, UpdateView and
        /// the click handlers rely on.
        /// </summary>
        public MarketWatchAdapter(Context cont, List<clsLiveRateHolder> results)
        {
            lstLiveRate = results;
            contex = cont;
            l_Inflater = LayoutInflater.From(contex);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            MarketWatchViewHolder holder = null;
            if (convertView == null)
            {
                convertView = l_Inflater.Inflate(Resource.Layout.MarketWatchRow, parent, false);
                holder = new MarketWatchViewHolder(convertView);

                // Event for Bid and Ask buttons.
                // Handlers are attached only when a view is first inflated, so a recycled row
                // never gets a second subscription.
                holder.btnAsk.Click += BtnAsk_Click;

                holder.btnBid.Click += BtnBid_Click;
                convertView.Tag = holder;
            }
            else
            {
                holder = (MarketWatchViewHolder)convertView.Tag;
            }
            // The buttons carry the position they are bound to now, so a recycled row orders
            // the symbol it shows.
            holder.btnAsk.Tag = position;
            holder.btnBid.Tag = position;

            //Set display values.
            holder.txtSymbol.SetText(lstLiveRate[position].Symbol, TextView.BufferType.Normal);
            holder.txtValueDate.SetText(lstLiveRate[position].ExpireDate, TextView.BufferType.Normal);
            holder.txtTime.SetText(lstLiveRate[position].Time, TextView.BufferType.Normal);

            clsSpotSymbolHolder objSpotSym;
            clsStatic.cDictSpotSymbolNew.TryGetValue(lstLiveRate[position].SymbolID, out objSpotSym);
            // Tappable buttons are shown only when the global trading switch is on and the symbol
            // is found and not read-only; otherwise plain text views are shown.
            if (clsStatic.isTradingSwitchON && objSpotSym != null && !objSpotSym.ReadOnly)
            {
                holder.txtBid.Visibility = ViewStates.Gone;
                holder.txtAsk.Visibility = ViewStates.Gone;
                holder.btnBid.Visibility = ViewStates.Visible;
                holder.btnAsk.Visibility = ViewStates.Visible;
            }
            else
            {
                holder.txtBid.Visibility = ViewStates.Visible;
                holder.txtAsk.Visibility = ViewStates.Visible;
                holder.btnBid.Visibility = ViewStates.Gone;
                holder.btnAsk.Visibility = ViewStates.Gone;
            }
            // Prices go into both the text view and the button, so only visibility differs between
            // the two modes and switching modes needs no rebinding.
            holder.txtBid.SetText(lstLiveRate[position].BidPrice, TextView.BufferType.Normal);
            holder.btnBid.SetText(lstLiveRate[position].BidPrice, TextView.BufferType.Normal);
            holder.txtAsk.SetText(lstLiveRate[position].AskPrice, TextView.BufferType.Normal);
            holder.btnAsk.SetText(lstLiveRate[position].AskPrice, TextView.BufferType.Normal);
            holder.txtHigh.SetText(HIGH_TEXT + lstLiveRate[position].High, TextView.BufferType.Normal);
            holder.txtLow.SetText(LOW_TEXT + lstLiveRate[position].Low, TextView.BufferType.Normal);
            // Positive changes get an explicit plus sign, while negative ones carry their own
            // minus from ToString; for example 1.5 gives "Day Chg :  +1.5", -1.5 gives "Day Chg :
            // -1.5" and 0 gives "Day Chg :  0".
            var dayChagValue = Convert.ToDouble(lstLiveRate[position].DayChg);
            string strDayChg = "0";
            if (dayChagValue > 0)
            {
                strDayChg = "Day Chg :  +" + dayChagValue.ToString();
            }
            else
            {
                strDayChg = DAY_CHG_TEXT + dayChagValue.ToString();
            }
            holder.txtDayChg.SetText(strDayChg, TextView.BufferType.Normal);

            // Setting the Dynamical Color....based on the price change value....
            SetRowTextColor(holder, dayChagValue);

            return convertView;
        }

        // Event when a user clicks on Bid.
        void BtnBid_Click(object sender, EventArgs e)
        {
            // The global flag lets only one order form open at a time; a second tap on any row's
            // button is ignored while the flag is set.
            if (!clsStatic.IsOrderFormOpened)
            {
                clsStatic.IsOrderFormOpened = true;

                AppCompatButton btnClickingItem = ((AppCompatButton)sender);

                // The row index comes from the button's Tag, which GetView sets on every bind.
                clsLiveRateHolder objLiveRate = lstLiveRate[System.Convert.ToInt16(btnClickingItem.Tag)];

                //Show the dialog.
                if (objOrderEntryDialog != null)
                {
                    // Any earlier dialog held by this adapter is disposed before the new one
                    // replaces it.
                    objOrderEntryDialog.Dispose();
                }
                objOrderEntryDialog = null;
                // Bid passes false as the third argument, whereas BtnAsk_Click passes true;
                // otherwise the two handlers are identical.
                objOrderEntryDialog = new OrderEntryDialog(contex, objLiveRate.Symbol, false, false, null);
            }
        }

        // Event when a user clicks on Ask.
        void BtnAsk_Click(object sender, EventArgs e)
        {
            if (!clsStatic.IsOrderFormOpened)
            {
                clsStatic.IsOrderFormOpened = true;

                AppCompatButton btnClickingItem = ((AppCompatButton)sender);

                clsLiveRateHolder objLiveRate = lstLiveRate[System.Convert.ToInt16(btnClickingItem.Tag)];

                //Show the dialog.
                if (objOrderEntryDialog != null)
                {
                    objOrderEntryDialog.Dispose();
                }
                objOrderEntryDialog = null;
                objOrderEntryDialog = new OrderEntryDialog(contex, objLiveRate.Symbol, true, false, null);
            }
        }

        // Update the row.
        public View UpdateView(int index, View v, ref clsLiveRateHolder objLiveRate)
        {
            // Applies one tick to a row. Each field is compared with lstLiveRate[index] before
            // that entry is overwritten, so the comparison order below matters.
            MarketWatchViewHolder holder;
            if (v == null)
            {
                v = l_Inflater.Inflate(Resource.Layout.MarketWatchRow, null);
                holder = new MarketWatchViewHolder(v);
                v.Tag = holder;
            }
            else
            {
                holder = (MarketWatchViewHolder)v.Tag;
            }

            // The row index is passed along unchanged as the row value stored in each reset entry.
            int i_rowBackColor = index;
            var curDayChgValue = Convert.ToDouble(objLiveRate.DayChg);
            var prevDayChgValue = Convert.ToDouble(lstLiveRate[index].DayChg);
            bool isUpdater;
            // Day Chg Color Row
            if (prevDayChgValue != curDayChgValue)
            {
                // Row colours are recomputed only when the sign class changes. For example, -0.5
                // to 0.3 recolours, and 0.2 to 0 recolours to grey, but 0.2 to 0.4 only rewrites
                // the text.
                if ((prevDayChgValue < 0 && curDayChgValue >= 0) || (prevDayChgValue > 0 && curDayChgValue <= 0) || (prevDayChgValue == 0 && curDayChgValue != 0))
                {
                    // color change between positive to negative to positive changer
                    SetRowTextColor(holder, curDayChgValue);
                }
                lstLiveRate[index].DayChg = objLiveRate.DayChg;
                string strDayChg = "0";
                if (curDayChgValue > 0)
                {
                    strDayChg = "Day Chg :  +" + curDayChgValue.ToString();
                }
                else
                {
                    strDayChg = DAY_CHG_TEXT + curDayChgValue.ToString();
                }
                holder.txtDayChg.SetText(strDayChg, TextView.BufferType.Normal);
                
            }

            // From here on this holds the new day change, which each queued reset entry records.
            prevDayChgValue = curDayChgValue;

            // when price updater before how many days price is zero
            isUpdater = Convert.ToDouble(lstLiveRate[index].AskPrice) != 0;

            // Ask update with color code green or red
            if (lstLiveRate[index].AskPrice != objLiveRate.AskPrice)
            {
                holder.txtAsk.SetText(objLiveRate.AskPrice, TextView.BufferType.Normal);
                holder.btnAsk.SetText(objLiveRate.AskPrice, TextView.BufferType.Normal);
                // Runs before the Bid check and stores the new Ask in the list, but isUpdater was
                // already computed from the old Ask.
                SetTextToUpdaterFields(holder.btnAsk, holder.txtAsk, iAsk, index, objLiveRate.AskPrice, lstLiveRate[index].AskPrice, isUpdater, prevDayChgValue, i_rowBackColor);
            }

            // Bid update with color code green or red
            if (lstLiveRate[index].BidPrice != objLiveRate.BidPrice)
            {
                holder.txtBid.SetText(objLiveRate.BidPrice, TextView.BufferType.Normal);
                holder.btnBid.SetText(objLiveRate.BidPrice, TextView.BufferType.Normal);
                SetTextToUpdaterFields(holder.btnBid, holder.txtBid, iBid, index, objLiveRate.BidPrice, lstLiveRate[index].BidPrice, isUpdater, prevDayChgValue, i_rowBackColor);
            }

            // Last, Open and PdClose are kept current in the list but have no view in this row.
            if (lstLiveRate[index].LastPrice != objLiveRate.LastPrice)
            {
                lstLiveRate[index].LastPrice = objLiveRate.LastPrice;
            }

            if (lstLiveRate[index].Open != objLiveRate.Open)
            {
                lstLiveRate[index].Open = objLiveRate.Open;
            }

            if (lstLiveRate[index].High != objLiveRate.High)
            {
                lstLiveRate[index].High = objLiveRate.High;
                holder.txtHigh.SetText(HIGH_TEXT + objLiveRate.High, TextView.BufferType.Normal);
            }

            if (lstLiveRate[index].Low != objLiveRate.Low)
            {
                lstLiveRate[index].Low = objLiveRate.Low;
                holder.txtLow.SetText(LOW_TEXT + objLiveRate.Low, TextView.BufferType.Normal);

            }

            if (lstLiveRate[index].PdClose != objLiveRate.PdClose)
            {
                lstLiveRate[index].PdClose = objLiveRate.PdClose;
            }

            // Time is copied and shown on every tick, whether or not it changed.
            lstLiveRate[index].Time = objLiveRate.Time;
            holder.txtTime.Text = objLiveRate.Time;

            return v;
        }

        /// <summary>
        /// Sets all four row labels to green for a positive change, orange-red for a negative one,
        /// and light grey for exactly zero.
        /// </summary>
        private void SetRowTextColor(MarketWatchViewHolder viewHolder, double dNewVal)
        {
            // Row color when DaychgPrice change..
            if (dNewVal > 0)
            {
                viewHolder.txtSymbol.SetTextColor(Color.LimeGreen);
                viewHolder.txtTime.SetTextColor(Color.LimeGreen);
                viewHolder.txtValueDate.SetTextColor(Color.LimeGreen);
                viewHolder.txtDayChg.SetTextColor(Color.LimeGreen);

            }
            else if (dNewVal < 0)
            {
                viewHolder.txtSymbol.SetTextColor(Color.OrangeRed);
                viewHolder.txtTime.SetTextColor(Color.OrangeRed);
                viewHolder.txtValueDate.SetTextColor(Color.OrangeRed);
                viewHolder.txtDayChg.SetTextColor(Color.OrangeRed);

            }
            else
            {
                viewHolder.txtSymbol.SetTextColor(Color.LightGray);
                viewHolder.txtTime.SetTextColor(Color.LightGray);
                viewHolder.txtValueDate.SetTextColor(Color.LightGray);
                viewHolder.txtDayChg.SetTextColor(Color.LightGray);
            }
        }

        public void SetStrikeThroughText(MarketWatchViewHolder viewHolder)
        {
            // ORing in the strike-through bit keeps whatever other paint flags the views already
            // have.
            viewHolder.txtSymbol.PaintFlags = viewHolder.txtSymbol.PaintFlags | PaintFlags.StrikeThruText;
            viewHolder.btnBid.PaintFlags = viewHolder.btnBid.PaintFlags | PaintFlags.StrikeThruText;
            viewHolder.btnAsk.PaintFlags = viewHolder.btnAsk.PaintFlags | PaintFlags.StrikeThruText;
        }

        public void RemoveStrikeThroughText(MarketWatchViewHolder viewHolder)
        {
            // ANDing with the complement clears only the strike-through bit and leaves other paint
            // flags intact.
            viewHolder.txtSymbol.PaintFlags = viewHolder.txtSymbol.PaintFlags & ~PaintFlags.StrikeThruText;
            viewHolder.btnBid.PaintFlags = viewHolder.btnBid.PaintFlags & ~PaintFlags.StrikeThruText;
            viewHolder.btnAsk.PaintFlags = viewHolder.btnAsk.PaintFlags & ~PaintFlags.StrikeThruText;

        }

        public void SwitchONOFF(bool isSwitch)
        {
        }

        /// <summary>
        /// One pending reset: the views to clear and the time the change was shown, which the task
        /// uses to hold the tint for about 400 ms.
        /// </summary>
        private class clsUpdater : Java.Lang.Object
        {
            public DateTime startTime;
            public AppCompatButton btn;
            public TextView tv;
            public int rowIndex;
            public double dayChg;
            public int rowBackColor;

            public clsUpdater(AppCompatButton txtp, TextView tvp, int row, double dayc, int rowBack)
            {
                startTime = DateTime.Now;
                btn = txtp;
                tv = tvp;
                rowIndex = row;
                dayChg = dayc;
                rowBackColor = rowBack;
            }
        }

        private class UpdaterTask : AsyncTaskExecutorService<Java.Lang.Object, Java.Lang.Object, Java.Lang.Boolean>
        {
            /// <summary>
            /// Set on the worker thread when an entry is published and cleared on the UI thread
            /// once it is applied, so only one reset is in flight at a time.
            /// </summary>
            private bool isProgressUpdated = false;

            protected override Java.Lang.Boolean DoInBackground(params Java.Lang.Object[] @params)
            {
                try
                {
                    // Runs until the queue is empty and then returns. SetUpdater starts a new task
                    // if a later change finds this one completed.
                    while (cqUpdater.TryDequeue(out clsUpdater objUpdater))
                    {
                        TimeSpan dtSpan = DateTime.Now - objUpdater.startTime;
                        var diffTime = dtSpan.TotalMilliseconds;

                        // Waits out the rest of the 400 ms window; an entry queued 150 ms ago
                        // sleeps 250 ms more.
                        if (diffTime < 400)
                        {
                            Thread.Sleep(System.Convert.ToInt16(400 - diffTime));
                        }

                        if (!isProgressUpdated)
                        {
                            isProgressUpdated = true;
                            PublishProgress(objUpdater);
                        }
                        else
                        {
                            // An entry dequeued while the previous reset is still pending on the
                            // UI thread is not published or requeued, and the loop moves on.
                            Thread.Sleep(20);
                            continue;
                        }

                        // The pause shrinks as the backlog grows: under 5 queued entries waits 25
                        // ms, 7 waits 20 ms, 15 waits 15 ms, and 20 or more waits 10 ms.
                        if (cqUpdater.Count < 5)
                        {
                            Thread.Sleep(25);
                        }

                        else if (cqUpdater.Count < 10)
                        {
                            Thread.Sleep(20);
                        }

                        else if (cqUpdater.Count < 20)
                        {
                            Thread.Sleep(15);
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception ends the drain loop; it is only logged and the task returns
                    // false.
                    Log.Error("WELTEVIA", "In Updater Task ***" + ex.Message);
                }
                return Java.Lang.Boolean.False;
            }

            protected override void OnProgressUpdate(Java.Lang.Object progress)
            {
                // Runs on the UI thread. It gives a visible button the neutral rateupdate
                // background and a visible text view a transparent background, removing the
                // up/down tint.
                clsUpdater objUpdater = (clsUpdater)progress;
                if (objUpdater.btn.Visibility == ViewStates.Visible)
                {
                    objUpdater.btn.SetBackgroundResource(Resource.Color.rateupdate);
                }
                if (objUpdater.tv.Visibility == ViewStates.Visible)
                {
                    objUpdater.tv.SetBackgroundColor(Color.Transparent);
                }
                
                base.OnProgressUpdate(progress);
                isProgressUpdated = false;
            }

            protected override void OnPostExecute(Java.Lang.Boolean result)
            {
                base.OnPostExecute(result);
            }
        }

        private void SetTextToUpdaterFields(AppCompatButton btn, TextView tv, int fieldType, int rowIndex, string sNewVal, string sPrevVal, bool isUpdater, double dayChg, int rowBackColor)
        {
            // Both values are parsed before the try block; failures inside it (the list write,
            // queueing and tinting) are silently ignored.
            var dblValNew = Convert.ToDouble(sNewVal);
            var prevVal = Convert.ToDouble(sPrevVal);

            try
            {
                // The new value is stored in the list before any early return, so the next tick
                // compares against it even when no tint is applied.
                if (fieldType == iBid)
                {
                    lstLiveRate[rowIndex].BidPrice = sNewVal;
                }
                else
                {
                    lstLiveRate[rowIndex].AskPrice = sNewVal;
                }
                if (!isUpdater)
                    return;
                // The reset is queued before the tint is applied, including when the values are
                // equal and no tint follows.
                SetUpdater(btn, tv, rowIndex, dayChg, rowBackColor);

                // Only visible views are tinted, so the hidden one of each text/button pair keeps
                // its background.
                if (prevVal > dblValNew) //decrease
                {
                    if (btn.Visibility == ViewStates.Visible)
                    {
                        btn.SetBackgroundResource(Resource.Color.ratedown);
                    }
                    if (tv.Visibility == ViewStates.Visible)
                    {
                        tv.SetBackgroundResource(Resource.Color.ratedown);
                    }
                }
                else if(prevVal < dblValNew) // increase
                {
                    if (btn.Visibility == ViewStates.Visible)
                    {
                        btn.SetBackgroundResource(Resource.Color.rateup);
                    }
                    if (tv.Visibility == ViewStates.Visible)
                    {
                        tv.SetBackgroundResource(Resource.Color.rateup);
                    }
                }
            }
            catch (System.Exception)
            { }
        }

        private void SetUpdater(AppCompatButton btn, TextView tv, int rowIndex, double dayChg, int rowBackColor)
        {
            // Enqueues before checking the task, so a newly started task finds this entry when it
            // begins draining.
            cqUpdater.Enqueue(new clsUpdater(btn, tv, rowIndex, dayChg, rowBackColor));
            if ((tskUpdater == null) || tskUpdater.IsCompleted)
            {
                tskUpdater = new UpdaterTask();
                tskUpdater.ExecuteOnExecutor();
            }
        }

        public void CancelTask()
        {
            // Only a running task is cancelled and cleared; a completed one stays referenced and
            // is replaced by the next SetUpdater call.
            if ((tskUpdater != null) && !tskUpdater.IsCompleted)
            {
                tskUpdater.Cancel(true);
                tskUpdater = null;
            }
            // Drains the shared static queue, so no earlier tint reset is applied after
            // cancelling.
            while (cqUpdater.TryDequeue(out clsUpdater val))
            {
            }
        }
        //---------------------------- Base Adapter over Ride Method-------------------------

        public override clsLiveRateHolder this[int position]
        {
            get
            {
                // Positions at or beyond Count, or a missing list, yield null instead of an index
                // error.
                if (lstLiveRate == null || position >= lstLiveRate.Count)
                    return null;
                else
                    return lstLiveRate[position];
            }
        }

        public override int Count
        {
            get
            {
                return lstLiveRate.Count;
            }
        }

        public override long GetItemId(int position)
        {
            // The position is the id, so ids follow row order rather than the symbol in the row.
            return Convert.ToInt64(position);
        }

        /// <summary>
        /// Restores only mData; the list, context and inflater stay unset on an adapter built this
        /// way.
        /// </summary>
        public MarketWatchAdapter(Parcel ini)
        {
            mData = ini.ReadInt();
        }

        public int DescribeContents()
        {
            // Zero means the parcel holds no special objects such as file descriptors.
            return 0;
        }
        public void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
        {
            // Writes the single int that the Parcel constructor reads back; both sides must stay
            // in the same order.
            dest.WriteInt(mData);
        }

        public Java.Lang.Object CreateFromParcel(Parcel source)
        {
            // Delegates to the Parcel constructor, so adapters recreated this way carry only
            // mData.
            return new MarketWatchAdapter(source);
        }

        public Java.Lang.Object[] NewArray(int size)
        {
            return new MarketWatchAdapter[size];
        }
    }
}

/*
 * Supplies the five tab pages of a ViewPager2. CreateFragment hands each request to GetItem, which
 * builds a new fragment for positions 0 to 4 and keeps the newest one of each kind in a field. The
 * page count comes from the static int_items. GetPageTitleFormatted gives a one-letter title per
 * position.
 */
using System;

using Android.OS;

using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.ViewPager2.Adapter;

using WELTEVIA.APP.Activity;

using Java.Lang;

namespace WELTEVIA.APP.ViewHolder.TabPagerHolders
{
    public class TabPagerAdaptor : FragmentStateAdapter
    {
         /// <summary>
         /// Each field holds only the newest fragment made for its position; none of them is read
         /// in this class.
         /// </summary>
         MarketWatchFragment objMarketFrg;
         OrderBookFragment objOrderBookFrg;
         TradeBookFragment objTradeBookFrg;
         NetPositionFragment objNetPositionFrg;

         SurveillanceFragment objSurveillanceFrg;

        /// <summary>
        /// No fragment is made here. GetItem makes a new one each time ViewPager2 asks for a
        /// position, since a page it destroyed cannot be added again.
        /// </summary>
        public TabPagerAdaptor(FragmentManager frg, Lifecycle lf) : base(frg,lf)
        {
        }

        /// <summary>
        /// Static and public, so a change affects ItemCount on every instance. A value above 5
        /// would ask GetItem for a position it returns null for.
        /// </summary>
        public static int int_items = 5;


        /// <summary>
        /// Any position outside 0 to 4 keeps the starting title "M".
        /// </summary>
        public ICharSequence GetPageTitleFormatted(int position)
        {
            ICharSequence title = new Java.Lang.String("M");
            switch (position)
            {
                case 0:
                    title = new Java.Lang.String("M");
                    break;
                case 1:
                    title = new Java.Lang.String("O");
                    break;
                case 2:
                    title = new Java.Lang.String("T");
                    break;
                case 3:
                    title = new Java.Lang.String("N");
                    break;
                case 4:
                    title = new Java.Lang.String("S");
                    break;
            }
            return title;
        }

        /// <summary>
        /// Returns a new fragment on every call; any position outside 0 to 4 gives null.
        /// </summary>
        public AndroidX.Fragment.App.Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0:
                    return objMarketFrg = new MarketWatchFragment();
                case 1:
                    return objOrderBookFrg = new OrderBookFragment();
                case 2:
                    return objTradeBookFrg = new TradeBookFragment();

                case 3:
                    return objNetPositionFrg = new NetPositionFragment();
                case 4:
                    return objSurveillanceFrg = new SurveillanceFragment();
            }
            return null;
        }
        public override AndroidX.Fragment.App.Fragment CreateFragment(int position)
        {
            return GetItem(position);
        }

        public int Count
        {
            get { return int_items; }
        }

        public override int ItemCount => Count;


    }
}

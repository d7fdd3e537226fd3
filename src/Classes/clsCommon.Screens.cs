/*
 * Passes the trade book row's twelve vertical separators and its horizontal line to the shared
 * SetGridLine.
 */
using Android.Graphics;
using WELTEVIA.APP.ViewHolder.TradeBookHolders;

namespace WELTEVIA.APP.Classes
{
    public static partial class clsCommon
    {
        public static void SetTradeBookGridLine(TradeBookViewHolder h, string direction, bool isHeader, Color lineColor)
        {
            SetGridLine(new[] { h.vLine0, h.vLine1, h.vLine2, h.vLine3, h.vLine4, h.vLine5, h.vLine6, h.vLine7, h.vLine8, h.vLine9, h.vLine10, h.vLine11 }, h.hView1, direction, isHeader, lineColor);
        }
    }
}

/*
 * One calc sheet cell: formula, rounding and position, with Row and Col starting at -1 and both
 * colors at System.Drawing.Color.Empty until set.
 */
using System.Drawing;

namespace WELTEVIA.APP.DataHolder
{
    public class clsCalcSheetCell
    {
        public short Round = 0;
        public short Row = -1;
        public short Col = -1;
        public string Formula = "";
        public Color CellForeColor = Color.Empty;
        public Color CellBackColor = Color.Empty;
    }
}

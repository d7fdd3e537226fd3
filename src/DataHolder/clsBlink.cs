/*
 * Pairs a foreground and a background Android color; the constructor takes the foreground first.
 */
using Android.Graphics;

namespace WELTEVIA.APP.DataHolder
{
    public class clsBlink
    {
        public clsBlink(Color f, Color b)
        {
            ForeColor = f;
            BackColor = b;
        }
        public Color BackColor
        {
            get;
            set;
        }
        public Color ForeColor
        {
            get;
            set;
        }

    }
}

/*
 * News list item derived from Java.Lang.Object so it can travel through Java-side APIs.
 */
using Java.Lang;

namespace WELTEVIA.APP.DataHolder
{
    public class clsNewsBind : Java.Lang.Object
    {
        public string Category { get; set; }
        public string Title { get; set; }
        public string Time { get; set; }

        /// <summary>
        /// A field, not a property.
        /// </summary>
        public uint NewsID;
    }
}

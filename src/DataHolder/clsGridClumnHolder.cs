/*
 * Holds a grid column's name, width, position index and visibility.
 */
namespace WELTEVIA.APP.DataHolder
{
    public class clsGridClumnHolder
    {
        public string Name { get; set; }
        public int Width { get; set; }
        public int Index { get; set; }
        public bool Visible { get; set; }
    }
}

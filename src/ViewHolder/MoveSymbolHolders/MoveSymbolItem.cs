/*
 * Holds one symbol row's text and whether its radio button is selected.
 */
namespace WELTEVIA.APP.ViewHolder.MoveSymbolHolders
{
    public class MoveSymbolItem
    {
        public string Symbol { get; set; }

        public bool IsChecked { get; set; }
        public MoveSymbolItem()
        {

        }
    }
}

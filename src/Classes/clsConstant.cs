/*
 * Holds one global flag; when it is true, TradeBookAdapter.GetView skips its bind throttle.
 */
namespace WELTEVIA.APP.Classes
{
    public static class clsConstant
    {
        public static bool ISDBUG = false;
    }
}

/*
 * Exposes one static clsEvents reference shared across the whole app.
 */
namespace WELTEVIA.APP.Classes
{
    public static class clsEventObjects
    {
        public static clsEvents objEvent;
    }
}

/*
 * Data shapes for a news item and an error code with its text; clsNews.Time is text that
 * NewsActivity shows as a date when it parses as whole seconds.
 */
namespace WELTEVIAGlobalObject.Network
{
    public class clsNews
    {
        public uint NewsID { get; set; }
        public uint CategoryID { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string Time { get; set; }
        public bool IsFlash { get; set; }
    }

    public class clsErrorCode
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }
}

namespace FT
{
    /// <summary>
    /// Base class of the site's pages
    /// </summary>
    public class BasePageUI : System.Web.UI.Page
    {
    }

    /// <summary>
    /// Writes a line to the site's log
    /// </summary>
    public static class LogWriter
    {
        public static void WriteLog(string page, string method, string text)
        {
            GenericBL.ErrorLog.WriteLog(page, method, text);
        }
    }
}

// Stand-in for SharePoint's farm and utility classes (Microsoft.SharePoint.dll): only the members
// the web part calls. The encoders hand on to System.Web.HttpUtility.
using System;
using System.Web;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        public static SPFarm Local { get; } = new SPFarm();

        /// <summary>SharePoint 2013's build unless set.</summary>
        public Version BuildVersion { get; set; } = new Version(15, 0, 4569, 1000);
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>The server's clock in UTC, which its caller turns into the web's local time.</summary>
        public static DateTime GetServerNow(SPWeb web) => DateTime.UtcNow;

        /// <summary>The plain difference between two dates, in its largest whole unit.</summary>
        public static string TimeDeltaAsString(DateTime from, DateTime to)
        {
            if (from == DateTime.MinValue || to == DateTime.MinValue)
                return "No Date";
            TimeSpan delta = (to - from).Duration();
            if (delta.Days > 0)
                return delta.Days + " days";
            return delta.Hours > 0 ? delta.Hours + " hours" : delta.Minutes + " minutes";
        }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string text) => HttpUtility.HtmlEncode(text);

        public static string EcmaScriptStringLiteralEncode(string text) => HttpUtility.JavaScriptStringEncode(text);
    }
}

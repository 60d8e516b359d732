// Stand-in for SharePoint's display form of a list item, <web>/Lists/<list>/DispForm.aspx?ID=n,
// where the web part's detail links go: a plain page with the item's fields. The example site's
// web.config maps every DispForm.aspx to it.
using System;
using System.Web;

namespace Microsoft.SharePoint.ApplicationPages
{
    public class DispForm : IHttpHandler
    {
        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            string path = context.Request.AppRelativeCurrentExecutionFilePath.Substring(1);
            int lists = path.LastIndexOf("/Lists/", StringComparison.OrdinalIgnoreCase);
            SPList list = SPContext.Current.Site.OpenWeb(path.Substring(0, lists)).Lists[path.Substring(lists + 7).Split('/')[0]];
            SPListItem item = list.Items.Find(i => i.ID.ToString() == context.Request.QueryString["ID"]);
            if (item == null)
                throw new HttpException(404, "No item " + context.Request.QueryString["ID"] + " in " + list.Title);
            context.Response.Write("<html><head><title>" + HttpUtility.HtmlEncode(list.Title) + "</title></head><body style='font-family:sans-serif'><h2>" +
                HttpUtility.HtmlEncode(list.Title) + "</h2><table>");
            foreach (SPField field in list.Fields)
                context.Response.Write("<tr><th align=left>" + HttpUtility.HtmlEncode(field.Title) + "</th><td>" +
                    HttpUtility.HtmlEncode(Convert.ToString(item[field.InternalName])) + "</td></tr>");
            context.Response.Write("</table></body></html>");
        }
    }
}

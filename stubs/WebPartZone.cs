// Stand-in for the parts of a SharePoint web part page that host a web part: the web part zone,
// CssRegistration with the CssLink control that writes the registered stylesheets, and the tool pane
// (?ToolPaneView=2) with the parts' editor parts. Mono's System.Web cannot run a web part in the
// page's control tree (no WebPartManager, WebPart.Direction throws: see README.md), so the zone keeps
// its parts outside it, runs their CreateChildControls during the page's Load and renders their
// contents itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    [ParseChildren(true), PersistChildren(false)]
    public class WebPartZone : Control
    {
        static readonly MethodInfo renderContents = typeof(WebControl).GetMethod("RenderContents", BindingFlags.Instance | BindingFlags.NonPublic);
        readonly Control parts = new Control();
        readonly List<EditorPart> editorParts = new List<EditorPart>();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate ZoneTemplate { get; set; }

        public IEnumerable<WebPart> WebParts => parts.Controls.OfType<WebPart>();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ZoneTemplate?.InstantiateIn(parts);
            parts.Page = Page;
            if (Page.Request.QueryString["ToolPaneView"] != "2")
                return;
            foreach (WebPart part in WebParts)
                foreach (EditorPart editorPart in (EditorPartCollection)part.GetType().GetMethod("CreateEditorParts").Invoke(part, null))
                {
                    editorPart.Page = Page;
                    editorParts.Add(editorPart);
                }
            Button ok = new Button { ID = "ToolPaneOK", Text = "OK" };
            ok.Click += delegate { editorParts.ForEach(editorPart => editorPart.ApplyChanges()); };
            Controls.Add(ok);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (WebPart part in WebParts)
                part.FindControl(part.ID); // runs the part's CreateChildControls
        }

        protected override void Render(HtmlTextWriter writer)
        {
            foreach (WebPart part in WebParts)
            {
                writer.Write("<div id=\"" + part.ClientID + "\" class=\"" + part.CssClass + "\">");
                renderContents.Invoke(part, new object[] { writer });
                writer.Write("</div>");
            }
            foreach (EditorPart editorPart in editorParts)
            {
                editorPart.SyncChanges();
                editorPart.RenderControl(writer);
            }
            RenderChildren(writer);
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class CssRegistration
    {
        /// <summary>Remembers a stylesheet for the current request; the page's CssLink writes it.</summary>
        public static void Register(string url)
        {
            if (HttpContext.Current.Items["CssRegistration"] == null)
                HttpContext.Current.Items["CssRegistration"] = new List<string>();
            ((List<string>)HttpContext.Current.Items["CssRegistration"]).Add(url);
        }
    }

    public class CssLink : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            foreach (string url in (List<string>)Context.Items["CssRegistration"] ?? new List<string>())
                writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\"/>\n");
        }
    }
}

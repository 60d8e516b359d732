/*
 * Builds a throwaway ASP.NET application in a temp folder and serves its pages in-process. The
 * constructor copies the test assemblies into bin and writes web.config, App_Data/site.xml and two
 * attachment files, then starts a hosted application domain whose Runner handles each request. Get
 * writes an .aspx page the first time it sees a combination of part attributes and Load
 * statements, and reuses that page afterwards. Dispose deletes the whole folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace AEListRotatorWebpart.Tests
{
    /// <summary>
    /// A small SharePoint site of the tests' own, served in-process by ASP.NET's hosting: each page
    /// holds the SharePoint zone stand-in with one AEListRotator, as a web part page joins them.
    /// </summary>
    public class ExampleSite : IDisposable
    {
        /// <summary>
        /// Item 1 gets today's month and day, and item 2 gets Day='0', so a filter on today's month
        /// and day can match only item 1. The two Dept values use different lookup text forms,
        /// Secret carries Read='false', Events has an item with no Start, and team is a sub-web.
        /// </summary>
        const string SiteXml = @"<Web>
  <List Title='News'>
    <Field Name='Title' Type='Text'/>
    <Field Name='Body' Type='Note'/>
    <Field Name='EventDate' DisplayName='Event Date' Type='DateTime'/>
    <Field Name='Link' Type='URL'/>
    <Field Name='Dept' DisplayName='Department' Type='Lookup'/>
    <Field Name='Month' Type='Number'/>
    <Field Name='Day' Type='Number'/>
    <Field Name='Attachments' Type='Attachments'/>
    <View Name='Support'><Where><BeginsWith><FieldRef Name='Dept'/><Value Type='Lookup'>Support</Value></BeginsWith></Where></View>
    <Item ID='1' Title='First news' Body='&lt;b&gt;Big&lt;/b&gt; day for all of us' EventDate='2026-03-04T10:30:00' Link='http://example.test/a,Read more' Dept='3;#Sales' Month='{month}' Day='{day}'/>
    <Item ID='2' Title='Second news' Body='A &quot;quiet&quot; day, isn&apos;t it' EventDate='2026-05-06T08:00:00' Link='http://example.test/b,Other' Dept='Support|7' Month='{month}' Day='0'/>
  </List>
  <List Title='Empty'><Field Name='Title'/></List>
  <List Title='Secret' Read='false'><Field Name='Title'/><Item ID='1' Title='Hidden'/></List>
  <List Title='Events'><Field Name='Title'/><Field Name='Start' Type='DateTime'/><Item ID='1' Title='Undated'/></List>
  <Web Url='team'>
    <List Title='Tasks'><Field Name='Title'/><Item ID='5' Title='Team task'/></List>
  </Web>
</Web>";

        /// <summary>
        /// A fresh GUID-named folder for each fixture, so concurrent or leftover runs never share
        /// files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "aelr-" + Guid.NewGuid().ToString("N"));
        readonly Runner runner;
        readonly Dictionary<string, string> pages = new Dictionary<string, string>();

        public ExampleSite()
        {
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(dll, Path.Combine(folder, "bin", Path.GetFileName(dll)));
            // Turning off request validation lets query strings that carry markup, such as
            // template=<i>{Title}</i>, reach the part instead of failing with a validation error.
            File.WriteAllText(Path.Combine(folder, "web.config"), "<configuration><system.web><httpRuntime requestValidationMode='2.0'/><pages validateRequest='false'/></system.web></configuration>");
            Directory.CreateDirectory(Path.Combine(folder, "App_Data"));
            // For example, on 7 March Month='{month}' becomes Month='3' and Day='{day}' becomes
            // Day='7'.
            File.WriteAllText(Path.Combine(folder, "App_Data", "site.xml"), SiteXml.Replace("{month}", DateTime.Today.Month.ToString()).Replace("{day}", DateTime.Today.Day.ToString()));
            // This is the folder the stub's attachment lookup maps for News item 1 in the root
            // web. Item 1 therefore has a.txt and photo.png, and item 2 has no folder and no
            // attachments.
            string attachments = Path.Combine(folder, "Lists", "News", "Attachments", "1");
            Directory.CreateDirectory(attachments);
            File.WriteAllText(Path.Combine(attachments, "a.txt"), "");
            File.WriteAllText(Path.Combine(attachments, "photo.png"), "");
            // The host runs in another application domain, so runner is a remoting proxy and Get's
            // strings cross the boundary by value.
            runner = (Runner)ApplicationHost.CreateApplicationHost(typeof(Runner), "/", folder);
        }

        /// <summary>
        /// Serves a page whose zone holds an AEListRotator with these attributes, with this query;
        /// the page's Load runs the statements onLoad on the part.
        /// </summary>
        public string Get(string attributes, string query = "", string onLoad = "")
        {
            // The key joins attributes and onLoad, so requests that differ only in query reuse one
            // page and its compiled class.
            if (pages.TryGetValue(attributes + onLoad, out string page))
                return runner.Get(page, query);
            // Names follow the count of pages so far: the first is page0.aspx, the next
            // page1.aspx.
            page = pages[attributes + onLoad] = "page" + pages.Count + ".aspx";
            // Page_Load runs on the page before its children's Load, so the onLoad statements,
            // with each part named part, run before the zone's OnLoad builds the part's controls.
            File.WriteAllText(Path.Combine(folder, page),
                "<%@ Page Language='C#' %><%@ Import Namespace='AEListRotatorWebpart' %>\n" +
                "<%@ Register TagPrefix='WebPartPages' Namespace='Microsoft.SharePoint.WebPartPages' Assembly='Microsoft.SharePoint' %>\n" +
                "<%@ Register TagPrefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint' %>\n" +
                "<%@ Register TagPrefix='AE' Namespace='AEListRotatorWebpart' Assembly='AEListRotatorWebpart' %>\n" +
                "<script runat='server'>void Page_Load(object sender, EventArgs e) { foreach (AEListRotator part in Main.WebParts) { " + onLoad + " } }</script>\n" +
                "<html><head><SharePoint:CssLink runat='server'/></head><body><form runat='server'>\n" +
                "<WebPartPages:WebPartZone runat='server' ID='Main'><ZoneTemplate>\n" +
                "<AE:AEListRotator runat='server' ID='wp1' " + attributes + "/>\n" +
                "</ZoneTemplate></WebPartPages:WebPartZone></form></body></html>");
            return runner.Get(page, query);
        }

        public void Dispose()
        {
            // Called once, after all tests that share this fixture, and removes the pages, the
            // data and the copied assemblies together.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Created inside the hosted domain, where HttpContext and the page compiler belong to the
        /// temp application.
        /// </summary>
        public class Runner : MarshalByRefObject
        {
            public string Get(string page, string query)
            {
                StringWriter output = new StringWriter();
                // The response is written into output; the request's path is the page and its
                // query string is query.
                HttpContext context = new HttpContext(new SimpleWorkerRequest(page, query, output));
                HttpContext.Current = context;
                IHttpHandler handler = System.Web.UI.PageParser.GetCompiledPageInstance("~/" + page, context.Server.MapPath("~/" + page), context);
                handler.ProcessRequest(context);
                // Flushing pushes the buffered response into output before it is read.
                context.Response.Flush();
                return output.ToString();
            }
        }
    }
}

/*
 * Checks the AEListRotator web part end to end by requesting pages from one shared ExampleSite and
 * searching the returned HTML for expected fragments. Each test picks part attributes, a query
 * string or Load statements to reach one behaviour, and its expectations follow from the data in
 * the site's site.xml. Query strings often override the attributes, for example list, view,
 * template and site. Pages are cached by attributes, so the page numbers in links depend on the
 * order the tests run.
 */
using System;
using Xunit;

namespace AEListRotatorWebpart.Tests
{
    /// <summary>One test for each job of the web part, through the zone as a page joins them.</summary>
    public class JobTests : IClassFixture<ExampleSite>
    {
        const string News = "ListName='News'";
        /// <summary>
        /// A Load statement that dates the install ten days back. It runs before the part builds
        /// its output, which keeps the part inside its 30-day evaluation, with 20 days left.
        /// </summary>
        const string TenDaysAgo = "part.InstallDate = DateTime.Today.AddDays(-10);";
        readonly ExampleSite site;

        /// <summary>
        /// xUnit creates one ExampleSite for the class and passes that same instance to every test.
        /// </summary>
        public JobTests(ExampleSite site)
        {
            this.site = site;
        }

        [Fact]
        public void RotatesTheItemsOfTheList()
        {
            string html = site.Get(News);
            // Both stylesheets come through CssRegistration and appear in the head through the
            // page's CssLink.
            Assert.Contains("<link rel=\"stylesheet\" type=\"text/css\" href=\"/_layouts/15/images/AEListRotatorWebpart/owl.carousel.min.css\"/>", html);
            Assert.Contains("href=\"/_layouts/15/images/AEListRotatorWebpart/owl.theme.default.min.css\"", html);
            Assert.Contains("<script language='javascript' src='https://ajax.aspnetcdn.com/ajax/jQuery/jquery-1.10.2.js'></script>", html);
            Assert.Contains("<script language='javascript' src='/_layouts/15/images/AEListRotatorWebpart/owl.carousel.min.js'></script>", html);
            Assert.Contains("<div id=\"wp1\" class=\"AELR AEWebpart\">", html);
            // wp1 in the class names is the part's ID from the page; each item gets its own div.
            Assert.Contains("<div class=AELRcontainer style='color:white;background-color:#f0f0f0;width:320px'><div class='AELRwp1 owl-carousel owl-theme'>" +
                "<div class=AELRitemwp1>First news<p class=AELRdetaillink", html);
            Assert.Contains("<div class=AELRitemwp1>Second news<p", html);
            Assert.Contains("var owl = $('.AELRwp1');\n owl.owlCarousel({", html);
        }

        [Fact]
        public void ChoosesTheItemsByViewCamlAndSite()
        {
            // The Value texts are the literal {month} and {day}. Only item 1 is expected to match,
            // which means they must become today's month and day, while item 2's Day of 0 fails
            // the second Eq.
            string caml = site.Get(News + " Options=\"caml=<And><Eq><FieldRef Name='Month'/><Value Type='Number'>{month}</Value></Eq>" +
                "<Eq><FieldRef Name='Day'/><Value Type='Number'>{day}</Value></Eq></And>\"");
            Assert.Contains(">First news<", caml);
            Assert.DoesNotContain("Second news", caml);
            // The Support view's BeginsWith on Dept matches item 2's Support|7 but not item 1's
            // 3;#Sales.
            string view = site.Get(News, "view=Support");
            Assert.Contains(">Second news<", view);
            Assert.DoesNotContain("First news", view);
            // The link's host is the one the in-process request reports, and /team is the
            // sub-web's path before Lists/Tasks/DispForm.aspx?ID=5.
            Assert.Contains("<div class=AELRitemwp1>Team task<p class=AELRdetaillink align=right style='margin-top:0px'>&raquo;&nbsp;" +
                "<a style='color:inherit' class=AELRdetails href=\"http://127.0.0.1/team/Lists/Tasks/DispForm.aspx?ID=5\">", site.Get("SiteName='team' ListName='Tasks'"));
        }

        [Fact]
        public void FillsTheTemplate()
        {
            // DetailLink='' removes the detail link. {Event Date} names a field by display name,
            // and {Body/more:3;~} asks for three words of Body followed by ~.
            string page = News + " DetailLink='' Template=\"{Title}|{Event Date}|{Dept}|{Link}[tip]|{Body/more:3;~}|{Attachments}\"";
            string html = site.Get(page);
            DateTime first = new DateTime(2026, 3, 4, 10, 30, 0);
            // Expected output for item 1: Body loses its tags and keeps three words; 3;#Sales
            // shows as Sales; the link joins URL and description without a comma; and only
            // photo.png, not a.txt, becomes an image.
            Assert.Contains("<div class=AELRitemwp1>First news|" + first.ToShortDateString() + " " + first.ToShortTimeString() +
                "|Sales|http://example.test/aRead more|Big day for~|<img class=AELRimage src=\"http://127.0.0.1/Lists/News/Attachments/1/photo.png\" style='max-width:100%'></div>", html);
            // Item 2 shows Support from Support|7, decoded quotes in its three words, and nothing
            // for its missing attachments.
            Assert.Contains("|Support|http://example.test/bOther|A \"quiet\" day,~|</div>", html);
            // A template given in the query replaces the attribute, and its markup comes out
            // HTML-encoded.
            Assert.Contains("<div class=AELRitemwp1>&lt;i&gt;First news&lt;/i&gt;</div>", site.Get(page, "template=" + Uri.EscapeDataString("<i>{Title}</i>")));
            // An item without a Start value gives an empty placeholder.
            Assert.Contains("<div class=AELRitemwp1>Undated|</div>", site.Get(page, "list=Events&template=" + Uri.EscapeDataString("{Title}|{Start}")));
        }

        [Fact]
        public void LinksToTheItemDetails()
        {
            Assert.Contains(">First news<p class=AELRdetaillink align=right style='margin-top:0px'>&raquo;&nbsp;" +
                "<a style='color:inherit' class=AELRdetails href=\"http://127.0.0.1/Lists/News/DispForm.aspx?ID=1\">view Details..</a></p></div>", site.Get(News));
            // With target=newtab, the same DispForm URL opens through an onclick script and
            // href='#'.
            Assert.Contains(">First news<p class=AELRdetaillink align=right style='margin-top:0px'>&raquo;&nbsp;<a style='color:inherit' class=AELRdetails " +
                "onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'http://127.0.0.1/Lists/News/DispForm.aspx?ID=1', title:'Details'})}tdql1();\" href='#'>view Details..</a>",
                site.Get(News, "target=newtab"));
            // DetailLink='More=Body' sets the link text to More and passes item 1's Body, with its
            // markup, to the dialog function.
            Assert.Contains(">First news<p class=AELRdetaillink align=right style='margin-top:0px'>&raquo;&nbsp;<a style='color:inherit' class=AELRdetails " +
                "onclick=\"javascript:openAELRDetailsDialog('<b>Big</b> day for all of us');\" href='#'>More</a>", site.Get(News + " DetailLink='More=Body'"));
        }

        [Fact]
        public void ConfiguresTheCarousel()
        {
            // Defaults: arrows on, bullets off, autoplay every 5000 ms.
            Assert.Contains("   nav: true,\n   dots: false,\n   loop: true,\n   autoplay: true,\n   autoplayTimeout:5000,\n   navText: [' < ',' > ']\n", site.Get(News));
            // speed=0 turns autoplay off and leaves no autoplayTimeout line.
            Assert.Contains("   nav: false,\n   dots: true,\n   loop: true,\n   autoplay: false,\n   navText:", site.Get(News, "buttons=0&bullets=1&speed=0"));
            // < in the item style comes out as \3c, so the value cannot close the style element or
            // add tags.
            Assert.Contains("<style> .AELRitemwp1 {color:red\\3c /style>\\3c b>x}</style>", site.Get(News, "itemstyle=" + Uri.EscapeDataString("color:red</style><b>x")));
        }

        [Fact]
        public void RunsInAnSPFxFrameAndOnATilePage()
        {
            // ifr=7 gives a full-width container, no detail links, and a script that sizes the
            // parent's AEIF_7 frame to the part.
            string frame = site.Get(News, "ifr=7");
            Assert.Contains("<div class=AELRcontainer style='color:white;background-color:#f0f0f0;width:100%'>", frame);
            Assert.DoesNotContain("AELRdetaillink", frame);
            Assert.Contains("window.onload=function() {window.parent.document.getElementById('AEIF_7').height=document.getElementById('wp1').scrollHeight};", frame);
            // An unreadable list hides the parent's AEWP_7 element.
            Assert.Contains("getElementById('AEWP_7').style.display='none'", site.Get(News, "ifr=7&list=Secret"));
            string tile = site.Get(News, "wp=1&x=a");
            // The Source parameter returns to this page with & encoded as %26; \d+ allows any
            // cached page number.
            Assert.Matches("href=\"http://127.0.0.1/Lists/News/DispForm\\.aspx\\?ID=1&Source=/page\\d+\\.aspx\\?wp=1%26x=a\"", tile);
            // No install date is set, yet the tile page shows only the evaluation badge, with no
            // expiry message.
            Assert.Contains("<font color=#c00>Evaluation Version</font></a><br>&copy; 2025", tile);
            Assert.DoesNotContain("expired", tile);
            // On the tile page, the jquery, css and owloptions values passed through options are
            // all ignored.
            string options = site.Get(News, "wp=1&options=" + Uri.EscapeDataString("jquery=/x.js|css=</style><b>x|owloptions=y:1"));
            Assert.Contains("jquery-1.10.2.js", options);
            Assert.DoesNotContain("<b>x", options);
            Assert.DoesNotContain("y:1", options);
        }

        [Fact]
        public void CountsTheEvaluationFromTheInstallDate()
        {
            string expired = site.Get(News);
            // With no install date, the expiry message shows DateTime.MinValue as its date.
            Assert.Contains("<br>30 day Evaluation period has expired on " + DateTime.MinValue + "!<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5796'><font color=#cc0000>Evaluation Version</font>", expired);
            string evaluating = site.Get(News, "", TenDaysAgo);
            Assert.Contains("First news", evaluating);
            Assert.DoesNotContain("Evaluation", evaluating);
        }

        [Fact]
        public void HandsTheEditorPartToTheToolPane()
        {
            // ToolPaneView=2 makes the zone add the part's editor parts and an OK button; 30 days
            // less the 10 used leaves 20.
            string html = site.Get(News, "ToolPaneView=2", TenDaysAgo);
            Assert.Contains("<div id=\"wp1_editorPart\">", html);
            Assert.Contains("NW List Rotator Web Part<br>&copy; 2025", html);
            Assert.Contains("<span style='color:gray'>Version 2.0.23</span>&nbsp;<a href='http://www.northwind.example/apps/page.asp?Q=5898' target=_blank>(Details..)</a>", html);
            Assert.Contains("<br/><font color=green>30 day Evaluation period: 20 days left</font>", html);
            Assert.Contains("<input type=\"submit\" name=\"ToolPaneOK\" value=\"OK\"", html);
        }

        [Fact]
        public void TracesAndSwitchesOff()
        {
            string trace = site.Get(News, "AEtrace=1");
            Assert.Contains("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'>", trace);
            Assert.Contains("<li>Version=2.0.23<li>SP Version=15|Build=4569", trace);
            Assert.Contains("<li>List=News", trace);
            // Disabling by query or by a Title ending in /disabled leaves an empty div with an
            // empty class.
            Assert.Contains("<div id=\"wp1\" class=\"\"></div>", site.Get(News, "AEdisabled=1"));
            Assert.Contains("<div id=\"wp1\" class=\"\"></div>", site.Get(News + " Title='News/disabled'"));
        }

        [Fact]
        public void ReportsWhatItCannotShow()
        {
            // An empty attribute list leaves the part without a list name.
            Assert.Contains(">EXAMPLE VENDOR</a>)Please define a Sharepoint List!</div>", site.Get(""));
            Assert.Contains(">Sharepoint View not found: Nope</div>", site.Get(News, "view=Nope"));
            Assert.Contains(">The specified Sharepoint List is empty!", site.Get(News, "list=Empty"));
            // The text after Error: is the message of the ArgumentException thrown for an unknown
            // list name.
            Assert.Contains(">Error:'Nothing' does not exist.</div>", site.Get(News, "list=Nothing"));
            // site=nowhere is a sub-web that site.xml does not have.
            Assert.Contains("><br>Site not found:nowhere<br>", site.Get(News, "site=nowhere"));
            // A placeholder with no closing brace is reported against the field it names.
            Assert.Contains(">Field error 'Title': ", site.Get(News, "list=Events&template={Title/more"));
            // An unreadable list returns no items, yet the part shows nothing at all, unlike the
            // message for the Empty list.
            Assert.Contains("<div id=\"wp1\" class=\"AELR AEWebpart\"></div>", site.Get(News, "list=Secret"));
        }
    }
}

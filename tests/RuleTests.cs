/*
 * These tests check the list rotator's rules by asking one shared ExampleSite fixture for the
 * rendered page. Each call passes web part property text and an optional query string, and the
 * test then looks for exact HTML fragments in the result. The facts cover option parsing and query
 * overrides, field formatting, detail links, the carousel script and license key errors. xUnit
 * builds the fixture once for the class, so every test reads the same list data. That data is the
 * item with ID 1, whose Body is "<b>Big</b> day for all of us".
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace AEListRotatorWebpart.Tests
{
    /// <summary>The rules and branches the jobs rest on, grouped by the part of the web part they are in.</summary>
    public class RuleTests : IClassFixture<ExampleSite>
    {
        /// <summary>
        /// NoLink sets DetailLink to empty so no detail link is rendered. The item div then closes
        /// right after the template output, and the fill assertions rely on that closing tag.
        /// </summary>
        const string News = "ListName='News'";
        const string NoLink = "ListName='News' DetailLink=''";
        readonly ExampleSite site;

        public RuleTests(ExampleSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// The query prefix is joined directly, so it must end with "&amp;". For example,
        /// Template("{Body}", "html=1&amp;") gives "html=1&amp;template=%7BBody%7D", because
        /// EscapeDataString encodes braces, spaces, slashes and colons.
        /// </summary>
        static string Template(string template, string query = "") => query + "template=" + Uri.EscapeDataString(template);

        [Fact]
        public void ReadsOptionsAndQueryStringOverrides()
        {
            // Options takes pipe-separated key=value pairs, while itemstyle, webpartstyle and bgc
            // come from the query string and end up in the same output.
            string html = site.Get(News + " Options='jquery=https://cdn.test/jq.js|https=0|css=.x{color:red}|trace=1'", "itemstyle=color:red&webpartstyle=width:100px&bgc=navy");
            // With https=0 the jquery address is written with http instead of https.
            Assert.Contains("<script language='javascript' src='http://cdn.test/jq.js'></script>", html);
            // The css option and itemstyle are combined in a single style element.
            Assert.Contains("<style>.x{color:red} .AELRitemwp1 {color:red}</style>", html);
            Assert.Contains("<div class=AELRcontainer style='width:100px;background:navy'>", html);
            Assert.Contains("<li>Option css=.x{color:red}<li>Option trace=1<li>Version=2.0.23", html);
            // Query options only take effect alongside wp=1: with it linkprefix=0 removes the »
            // marker, and without it the marker stays.
            Assert.DoesNotContain("&raquo;", site.Get(News, "wp=1&options=linkprefix%3D0"));
            Assert.Contains("&raquo;", site.Get(News, "options=linkprefix%3D0"));
        }

        [Fact]
        public void FillsDatesTeasersHtmlAndImages()
        {
            // more:2 drops the markup and keeps two words plus "...". The date uses
            // ToShortDateString, so the expected text follows the test machine's culture.
            Assert.Contains("<div class=AELRitemwp1>" + new DateTime(2026, 3, 4).ToShortDateString() + "|Big day...</div>",
                site.Get(NoLink, Template("{Event Date/date}|{Body/more:2}")));
            // The day count depends on today's date, so only its shape is matched.
            Assert.Matches("<div class=AELRitemwp1>\\d+ days</div>", site.Get(NoLink, Template("{Event Date/verbose}")));
            Assert.Contains("<div class=AELRitemwp1><b>Big</b> day for all of us</div>", site.Get(NoLink, Template("{Body}", "html=1&")));
            Assert.Contains("<img class=AELRimage src=\"http://127.0.0.1/Lists/News/Attachments/1/photo.png\" width=50></div>",
                site.Get(NoLink + " Options='imagewidth=50'", Template("{Attachments}")));
            // When imageheight is also set, height replaces width and width is reset to initial.
            Assert.Contains("/Attachments/1/photo.png\" height=40 style='width:initial'></div>",
                site.Get(NoLink + " Options='imagewidth=50|imageheight=40'", Template("{Attachments}")));
        }

        [Fact]
        public void LinksInEachForm()
        {
            Assert.Contains("<p class=AELRdetaillink align=right style='margin-top:0px'><a style='color:inherit' class=AELRdetails href=\"http://127.0.0.1/Lists/News/DispForm.aspx?ID=1\" target=_blank>view Details..</a>",
                site.Get(News + " Options='dialogpopup=0|linkprefix=0'", "target=newtab"));
            // The Body text is passed to the dialog call with its double quotes as &quot; and its
            // apostrophe as &acute;.
            Assert.Contains("<a style='color:inherit' class=AELRdetails onclick=\"javascript:openAELRDetailsDialog('A &quot;quiet&quot; day, isn&acute;t it');\" href='#'>More</a>",
                site.Get(News + " DetailLink='More=Body'", Template("{Body}")));
            Assert.Contains("<a style='color:inherit' class=AELRdetails href=\"http://example.test/a\">Visit</a>", site.Get(News + " DetailLink='Visit={Link}'"));
            // The [onclick] and [detailURL] placeholders expand inside the template itself.
            Assert.Contains("<div class=AELRitemwp1>onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'http://127.0.0.1/Lists/News/DispForm.aspx?ID=1', title:'Details'})}tdql1();\" " +
                "http://127.0.0.1/Lists/News/DispForm.aspx?ID=1<p", site.Get(News, Template("[onclick] [detailURL]", "target=newtab&")));
        }

        [Fact]
        public void WritesTheCarouselScript()
        {
            string html = site.Get(News + " Options='arrows=inside|top=20|jquerytoken=jQuery|jqueryload=1|owloptions=center:true'");
            // The carousel script must appear once even with jqueryload=1.
            Assert.Single(Regex.Matches(html, "owl.carousel.min.js'></script>"));
            Assert.Contains("<div id=\"wp1\" class=\"AELR AEWebpart\"><script language='javascript' src='/_layouts/15/images/AEListRotatorWebpart/owl.carousel.min.js'></script>", html);
            Assert.Contains("jQuery(document).ready(function() {\n var owl = jQuery('.AELRwp1');", html);
            Assert.Contains("   singleItem:true,\n   center:true,\n   nav: true,", html);
            Assert.Contains("navText: ['<img src=\"/_layouts/15/images/AEListRotatorWebpart/leftarrow.png\">','<img src=\"/_layouts/15/images/AEListRotatorWebpart/ritearrow.png\">']", html);
            Assert.Contains(".owl-prev {position:absolute;top:20%;left:4px;", html);
            // Without a top option, the inside next arrow sits at 35%.
            Assert.Contains(".owl-next {position:absolute;top:35%;right:9px;", site.Get(News + " Options='arrows=inside'", "bullets=1"));
            // view=Support turns carousel looping off.
            Assert.Contains("   loop: false,\n", site.Get(News, "view=Support"));
        }

        [Fact]
        public void RefusesKeysThatAreNotValid()
        {
            // A key with the wrong shape gives "License Key Error", while the next key has the
            // right shape but still fails as invalid.
            Assert.Contains("<br><br>License Key Error<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5796'>", site.Get(News + " LicenseKey='AELR'"));
            Assert.Contains("<br>Invalid License Key<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5796'>", site.Get(News + " LicenseKey='AELR-3-1-2-3-4'"));
            // With wp=1 the key can come from lk, and the page still renders after the error,
            // marked as an evaluation copy.
            string tile = site.Get(News, "wp=1&lk=AELR");
            Assert.Contains("<br><br>License Key Error<div class=AELRcontainer", tile);
            Assert.Contains("<font color=#c00>Evaluation Version</font>", tile);
        }
    }
}

using Xunit;

namespace AEListRotatorWebpart.Tests
{
    /// <summary>One test for each job of the web part, through the zone as a page joins them.</summary>
    public class JobTests : IClassFixture<ExampleSite>
    {
        readonly ExampleSite site;

        public JobTests(ExampleSite site)
        {
            this.site = site;
        }

        [Fact]
        public void RotatesTheItemsOfTheList()
        {
            string html = site.Get("ListName='News'");
            Assert.Contains("<link rel=\"stylesheet\" type=\"text/css\" href=\"/_layouts/15/images/AEListRotatorWebpart/owl.carousel.min.css\"/>", html);
            Assert.Contains("href=\"/_layouts/15/images/AEListRotatorWebpart/owl.theme.default.min.css\"", html);
            Assert.Contains("<script language='javascript' src='https://ajax.aspnetcdn.com/ajax/jQuery/jquery-1.10.2.js'></script>", html);
            Assert.Contains("<script language='javascript' src='/_layouts/15/images/AEListRotatorWebpart/owl.carousel.min.js'></script>", html);
            Assert.Contains("<div id=\"wp1\" class=\"AELR AEWebpart\">", html);
            Assert.Contains("<div class=AELRcontainer style='color:white;background-color:#f0f0f0;width:320px'><div class='AELRwp1 owl-carousel owl-theme'>" +
                "<div class=AELRitemwp1>First news<p class=AELRdetaillink", html);
            Assert.Contains("<div class=AELRitemwp1>Second news<p", html);
            Assert.Contains("var owl = $('.AELRwp1');\n owl.owlCarousel({", html);
        }
    }
}

/*
 * Tests page parsing in BingObject, error mapping in BingHelper and version checks in
 * VersionHelper. Each test runs against the Stand server or a one-shot Serve listener. Parallel
 * runs are off because http_proxy is process-wide and VersionHelper keeps static state.
 */
using System;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BingDownloader.Tests
{
    public class BingObjectTests
    {
        [Fact]
        public void AFullPageGivesTheImageUrlTitleFourTopicsAndTheImage()
        {
            Stand.Start();
            // Stand takes the last two characters of the host, "jp", and upper-cases them to build
            // the JP page.
            BingObject bo = new BingObject("Japan", "http://www.bing.co.jp");

            bo.GetBingImageFileAndHotHits();
            bo.DownloadImage();

            // The page's escaped path "\/az\/..." comes back unescaped and prefixed with
            // BingHelper.bing.
            Assert.Equal(BingHelper.bing + "/az/hprichbg/rb/Daily_JP.jpg", bo.ImageURL);
            Assert.Equal("Daily image of market JP", bo.ImageName);
            for (int i = 1; i < 5; i++)
            {
                Assert.Equal("Topic " + i + " in JP", bo.GetHotLinkDescription(i));
                Assert.EndsWith(";form=hphot" + i, bo.GetHotLinkURL(i));
            }
            // Stand writes four topics, so index 5 gives null.
            Assert.Null(bo.GetHotLinkDescription(5));
            Assert.Null(bo.GetHotLinkURL(5));
            // 640 is the width Stand draws.
            Assert.Equal(640, bo.Image.Width);
        }

        [Fact]
        public void APageWithoutHotTopicsStillGivesTheImageUrlAndTitle()
        {
            BingObject bo = new BingObject("Nowhere", Stand.Serve(200, "g_img={url:'\\/az\\/x.jpg'}<div>&copy;</div><span>A title</span>"));

            bo.GetBingImageFileAndHotHits();

            Assert.Equal(BingHelper.bing + "/az/x.jpg", bo.ImageURL);
            Assert.Equal("A title", bo.ImageName);
            Assert.Null(bo.GetHotLinkDescription(1));
            Assert.Null(bo.GetHotLinkURL(1));
        }
    }

    public class BingHelperTests
    {
        [Fact]
        public void AnUnreachableSiteAndAnErrorStatusGiveTheFirewallMessage()
        {
            // One port has no listener, so the connection fails, and the other answers 404. Both
            // must give the same message.
            foreach (string url in new[] { "http://localhost:" + Stand.FreePort() + "/", Stand.Serve(404, "missing") })
            {
                ApplicationException failure = Assert.Throws<ApplicationException>(() => BingHelper.RetrieveWebPageAsString(url));
                Assert.Equal("Internet Access is not available or your computer is behind a firewall!", failure.Message);
            }
        }
    }

    public class VersionHelperTests
    {
        [Fact]
        public void ANewerVersionIsFoundWithItsDownloadUri()
        {
            string url = Stand.Serve(200, "<PRODUCTS><PRODUCT NAME=\"BingDownloader\" VERSION=\"1.2.0.0\" DOWNLOADURL=\"http://localhost/get?name=BingDownloader&version=1.2\" /></PRODUCTS>");

            Assert.True(VersionHelper.CheckForLatestWithURL(url));
            Assert.Equal(new Version(1, 2, 0, 0), VersionHelper.latestVersion);
            Assert.Equal("http://localhost/get?name=BingDownloader&version=1.2", VersionHelper.downloadUri.ToString());
        }

        [Theory]
        [InlineData("BingDownloader", "1.0.0.0")]
        [InlineData("OtherProduct", "9.0.0.0")]
        public void TheSameVersionOrOnlyAnotherProductIsNotNewer(string name, string version)
        {
            // Clears the static value so an earlier test's result cannot leak in.
            VersionHelper.latestVersion = null;
            string url = Stand.Serve(200, "<PRODUCTS><PRODUCT NAME=\"" + name + "\" VERSION=\"" + version + "\" DOWNLOADURL=\"http://localhost/x.zip\" /></PRODUCTS>");

            Assert.False(VersionHelper.CheckForLatestWithURL(url));
        }

        [Fact]
        public void AnUnreachableListIsNotNewerButMalformedXmlThrows()
        {
            // An unreachable list gives false, but malformed XML is not caught and surfaces as
            // XmlException.
            Assert.False(VersionHelper.CheckForLatestWithURL("http://localhost:" + Stand.FreePort() + "/version.xml"));
            Assert.Throws<XmlException>(() => VersionHelper.CheckForLatestWithURL(Stand.Serve(200, "<PRODUCTS><PRODUCT")));
        }
    }
}

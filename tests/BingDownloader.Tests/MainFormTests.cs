/*
 * One MainForm is shared by every test through the Window fixture. Its constructor points
 * http_proxy at a one-shot listener that answers 503 and, while answering, puts http_proxy back to
 * the Stand server, so one market fails and the rest load. Tests pick markets through the combo
 * and find controls by name. The View test acts inside the modal dialog from a timer. The last
 * test closes the shared window, which is why declaration order is enforced.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BingDownloader.Tests
{
    /// <summary>
    /// Drives the main window against the stand-in. The window is opened once, because a process
    /// gets its images only once, and the tests run in the order they are declared, so that the
    /// last one closes it.
    /// </summary>
    [Collection("WinForms")]
    [TestCaseOrderer("BingDownloader.Tests.InDeclarationOrder", "BingDownloader.Tests")]
    public class MainFormTests : IClassFixture<MainFormTests.Window>
    {
        /// <summary>
        /// xUnit builds this once for the class and disposes it after the last test.
        /// </summary>
        public class Window : IDisposable
        {
            internal readonly MainForm Form;

            /// <summary>
            /// The first market's page fails, on a proxy that hands the next requests back to the
            /// stand-in, and the other six images still arrive.
            /// </summary>
            public Window()
            {
                Stand.Start();
                string stand = Environment.GetEnvironmentVariable("http_proxy");
                Environment.SetEnvironmentVariable("http_proxy",
                    Stand.Serve(503, "", () => Environment.SetEnvironmentVariable("http_proxy", stand)));
                Form = new MainForm();
                Form.Show();
                // Pump gives up after 30 seconds without failing, so a shortfall shows up in the
                // first test's caption assertion.
                Stand.Pump(() => Form.Text.EndsWith("6 of 7 images"));
            }

            public void Dispose()
            {
                Form.Dispose();
            }
        }

        private readonly MainForm form;

        public MainFormTests(Window window)
        {
            form = window.Form;
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches nested controls too; Single throws if the name is missing or repeated.
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void StartListsTheMarketsAndCountsEveryImage()
        {
            Assert.Equal("Bing Downloader - 6 of 7 images", form.Text);
            // Market 0 got the 503, so its image never arrived.
            Assert.Null(BingHelper.GetBingObject(0).Image);
            // The combo items must match CountryName in index order for all seven markets.
            Assert.Equal(Enumerable.Range(0, 7).Select(i => BingHelper.GetBingObject(i).CountryName),
                Find<ComboBox>("comboBoxCountry").Items.Cast<string>());
        }

        [Fact]
        public void PickingAMarketShowsItsImageTitleAndTopics()
        {
            // SelectedIndexChanged fires synchronously, so the controls are already updated
            // without pumping.
            Find<ComboBox>("comboBoxCountry").SelectedIndex = 2;

            Assert.Same(BingHelper.GetBingObject(2).Image, Find<PictureBox>("pictureBoxImage").Image);
            // These texts are what the Stand home page writes for market code JP.
            Assert.Equal("Daily image of market JP", Find<Label>("labelImageName").Text);
            Assert.Equal("Topic 1 in JP", Find<LinkLabel>("linkLabelHot1").Text);
            Assert.Equal("Topic 4 in JP", Find<LinkLabel>("linkLabelHot4").Text);
            Assert.True(Find<LinkLabel>("linkLabelHot4").Visible);
            Assert.True(Find<Button>("buttonView").Enabled);
            Assert.True(Find<Button>("buttonSave").Enabled);
        }

        [Fact]
        public void ATopicLinksToItsUrlOnTheMarketsSite()
        {
            Find<ComboBox>("comboBoxCountry").SelectedIndex = 1;

            // The expected value keeps "&amp;" exactly as the page's href wrote it, resolved
            // against the market URL.
            Assert.Equal("http://www.bing.com.sg/search?q=Topic+2+SG&amp;form=hphot2",
                Find<LinkLabel>("linkLabelHot2").Links[0].LinkData);
        }

        [Fact]
        public void ViewShowsTheImageFadedInAndItsCloseButtonClosesIt()
        {
            Find<ComboBox>("comboBoxCountry").SelectedIndex = 3;
            ImageForm shown = null;
            double opacity = 0;
            // ShowDialog blocks in its own message loop, so the timer ticks inside that loop about
            // 500 ms later. It stops first so it runs once, then reads and closes the dialog.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                shown = Application.OpenForms.OfType<ImageForm>().Single();
                opacity = shown.Opacity;
                ((Button)shown.Controls.Find("buttonClose", true).Single()).PerformClick();
            };
            timer.Start();

            Find<Button>("buttonView").PerformClick();

            Assert.Same(BingHelper.GetBingObject(3).Image, shown.BackgroundImage);
            Assert.True(opacity > 0.8);
            // True because buttonView_Click disposes the dialog after ShowDialog returns.
            Assert.True(shown.IsDisposed);
        }

        [Fact]
        public void ClosingTheWindowStopsGettingImages()
        {
            // Close raises FormClosing, which stops fetching; this must be the last test because
            // the window is shared.
            form.Close();
            int found = 0;
            BingHelper.ObjectFound = bo => Interlocked.Increment(ref found);

            BingHelper.BeginGettingBingImages();
            // Market 0, which failed at start, getting a topic proves fetching ran again. The
            // following sleep gives any callback time to arrive.
            Stand.Pump(() => BingHelper.GetBingObject(0).GetHotLinkDescription(1) != null);
            Thread.Sleep(1000);

            Assert.Equal(0, found);
        }
    }
}

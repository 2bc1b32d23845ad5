/*
 * Checks the rules behind the app's jobs: parsing colours, nav positions and alignments, reading
 * the gallery XML with its defaults, placing the layout cells, paging the thumbnails and alerting
 * on download failures. Some tests call SettingsHelper and GallerySettings directly, while the
 * rest start the app through Site.Start and inspect the page. Parse feeds an inline XML string to
 * GallerySettings, so no file is downloaded.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using SimpleViewer_SL.code;
using StandIn;
using Xunit;

namespace SimpleViewer_SL.Tests
{
    // The rules and error paths that the jobs rest on.
    public class RuleTests
    {
        static GallerySettings Parse(string xml)
        {
            // Starts from a fresh object, so any attribute the XML leaves out keeps the
            // constructor's default.
            var settings = new GallerySettings();
            using (var reader = XmlReader.Create(new StringReader(xml)))
                settings.ParseSettingsXmlFile(reader);
            return settings;
        }

        [Theory]
        [InlineData("0xFF8000", 255, 128, 0)]
        [InlineData("65280", 0, 255, 0)]
        [InlineData(" 0x0000FF ", 0, 0, 255)]
        [InlineData("0xZZ", 1, 2, 3)]
        public void SettingsHelper_ColoursInHexOrDecimalElseTheDefault(string text, byte r, byte g, byte b) =>
            Assert.Equal(Color.FromArgb(255, r, g, b), SettingsHelper.HexStringToColorWithDefault(text, Color.FromArgb(255, 1, 2, 3)));

        [Theory]
        [InlineData("BOTTOM", NavPosition.Bottom)]
        [InlineData(" top ", NavPosition.Top)]
        [InlineData("sideways", NavPosition.Right)]
        public void SettingsHelper_NavPositionWords(string text, NavPosition expected) =>
            Assert.Equal(expected, SettingsHelper.GetNavPositionWithDefault(text, NavPosition.Right));

        [Theory]
        [InlineData(true, "left", Align.Left)]
        [InlineData(false, "left", Align.Center)]
        [InlineData(false, " bottom ", Align.Bottom)]
        [InlineData(true, "bottom", Align.Center)]
        [InlineData(true, "Top", Align.Top)]
        public void SettingsHelper_AlignWordsPerAxis(bool horizontal, string text, Align expected) =>
            Assert.Equal(expected, SettingsHelper.GetAlignWithDefault(horizontal, text, Align.Center));

        [Fact]
        public void GallerySettings_ReadsAttributesThenImagesWithOptionalCaptions()
        {
            var settings = Parse("<simpleviewerGallery title='Trip' frameWidth='5' navPosition='bottom' textColor='0x112233'>" +
                "<image><name>a.jpg</name></image><image><name>b.jpg</name><caption>B</caption></image></simpleviewerGallery>");

            Assert.Equal(("Trip", 5, NavPosition.Bottom, Color.FromArgb(255, 0x11, 0x22, 0x33)), (settings.Title, settings.FrameWidth, settings.NavPosition, settings.TextColor));
            // An image without a caption element gets an empty caption.
            Assert.Equal(new[] { ("a.jpg", ""), ("b.jpg", "B") }, settings.ImagesSettings.Select(i => (i.Name, i.Caption)));
        }

        [Fact]
        public void GallerySettings_MissingOrBadAttributesAndAMissingGalleryKeepTheDefaults()
        {
            var defaults = new GallerySettings();
            // Unreadable values keep their defaults; enableRightClickOpen stays true.
            var bad = Parse("<simpleviewerGallery frameWidth='wide' enableRightClickOpen='maybe' />");
            // A root not named simpleviewerGallery is not read at all, so its images are ignored
            // and the count is 0.
            var none = Parse("<gallery><image><name>a.jpg</name></image></gallery>");

            Assert.Equal((defaults.FrameWidth, defaults.MaxImageWidth, true), (bad.FrameWidth, bad.MaxImageWidth, bad.EnableRightClickOpen));
            Assert.Equal((defaults.ImagePath, 0), (none.ImagePath, none.ImagesSettings.Count));
        }

        [Fact]
        public void InitializationSettings_MissingKeysAndABadNumberKeepTheDefaults()
        {
            // An unparsable firstImageIndex keeps 0, and missing keys take their defaults,
            // including a white preloader.
            var settings = Site.Start(initParams: "firstImageIndex=two").Settings;

            Assert.Equal(("gallery.xml", 0, "Open Image in New Window", "About", Color.FromArgb(255, 255, 255, 255)),
                (settings.XmlDataPath, settings.FirstImageIndex, settings.LangOpenImage, settings.LangAbout, settings.PreloaderColor));
        }

        [Theory]
        [InlineData("navPosition='left' hAlign='center'", true, 2, 1)]
        [InlineData("navPosition='right' hAlign='right'", true, 2, 3)]
        [InlineData("navPosition='top' vAlign='bottom'", false, 3, 2)]
        [InlineData("navPosition='bottom' vAlign='top'", false, 0, 1)]
        public void Page_CellIndicesByNavPositionAndAlign(string attributes, bool columns, int photo, int thumbnails)
        {
            Site.Start(attributes);

            var cell = columns ? Grid.ColumnProperty : Grid.RowProperty;
            Assert.Equal((photo, thumbnails), ((int)((Grid)Site.Page.FindName("LayoutPhoto")).GetValue(cell), (int)((Grid)Site.Page.FindName("LayoutThumbnails")).GetValue(cell)));
        }

        // The photo is 480 + 2 * 20 high, the thumbnails 3 * (65 + 2 * (8 + 2)) plus a 30 pixel
        // arrow row and a 30 pixel caption row.
        [Fact]
        public void Page_ShrinksThePhotoRowWhenTheHostIsTooLow()
        {
            Site.Start("navPosition='top'", width: 1024, height: 600);

            var viewer = (Grid)Site.Page.FindName("LayoutViewer");
            // 520 + 315 exceeds the host height of 600, so the photo row becomes a star row capped
            // at 520, while the thumbnail row keeps 255 + 30 + 30 = 315.
            Assert.Equal((new GridLength(1, GridUnitType.Star), 520.0), (viewer.RowDefinitions[2].Height, viewer.RowDefinitions[2].MaxHeight));
            Assert.Equal(new GridLength(315), viewer.RowDefinitions[1].Height);
        }

        // Two rows of two columns: five images make a full page and one with a single image.
        [Fact]
        public void Thumbnails_LastPageNotFullAndPageArrowsAtTheEnds()
        {
            Site.Start("thumbnailColumns='2' thumbnailRows='2'", images: 5);
            var thumbnails = Site.Thumbnails;
            var scroll = (TranslateTransform)thumbnails.FindName("GridTranslate");
            var last = (Border)thumbnails.FindName("Thumbnail4");
            // Thumbnail4 opens the second page, so columns continue across pages: it sits at row
            // 0, column 2. No sixth thumbnail exists.
            Assert.Equal((0, 2, null), ((int)last.GetValue(Grid.RowProperty), (int)last.GetValue(Grid.ColumnProperty), thumbnails.FindName("Thumbnail5")));

            PlugIn.Command("click Thumbnails/LeftNav");
            // LeftNav on the first page does nothing, and only the right arrow shows there.
            Assert.Equal((0.0, 0.0, 1.0), (scroll.X, Opacity("LeftNavArrow"), Opacity("RightNavArrow")));
            PlugIn.Command("click Thumbnails/RightNav");
            PlugIn.Command("click Thumbnails/RightNav");
            // The second RightNav click is past the last page, so the offset stays at one page of
            // 2 * 85 = 170, and the arrows swap.
            Assert.Equal((-170.0, 1.0, 0.0), (scroll.X, Opacity("LeftNavArrow"), Opacity("RightNavArrow")));
            double Opacity(string arrow) => ((UIElement)thumbnails.FindName(arrow)).Opacity;
        }

        [Theory]
        [InlineData("xmlDataPath=missing.xml", "missing.xml", "Please ensure that this file exists!")]
        [InlineData("xmlDataPath=ftp://localhost/gallery.xml", "ftp://localhost/gallery.xml", "Please ensure that this application is deployed on a web server!")]
        public void Page_DownloadFailureAlertsNamingTheFile(string initParams, string file, string advice)
        {
            Site.Start(initParams: initParams);

            var alert = Site.Output.ToString();
            // Alerts are written to Output prefixed by "alert: ".
            Assert.StartsWith("alert: Could not download the settings file: \n    ", alert);
            Assert.Contains(file, alert);
            Assert.Contains(advice, alert);
            // After a failed download, no thumbnails are built.
            Assert.Null(Site.Thumbnails);
        }
    }
}

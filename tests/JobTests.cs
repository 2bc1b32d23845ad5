/*
 * Tests that drive the app the way a user would. Each test starts the app through Site.Start,
 * which takes an optional string of gallery attributes, an image count, init parameters and
 * optionally a host size. It then sends PlugIn.Command strings such as "key Right", "click
 * Thumbnail4", "resize 500 400" or "move Photo/LayoutPhoto 300 10", and checks the named elements
 * of the page, the thumbnails and the photo through FindName. Later assertions depend on the state
 * left by the earlier commands in the same test.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using StandIn;
using Xunit;

namespace SimpleViewer_SL.Tests
{
    // One test a job of the app, driven through the plug-in as a user would.
    public class JobTests
    {
        /// <summary>
        /// Reads the URI text that the Image shows; the cast throws if the image's Source is not a
        /// BitmapImage.
        /// </summary>
        static string Source(Image image) => ((BitmapImage)image.Source).UriSource.OriginalString;

        [Fact]
        public void Start_ReadsTheInitParamsAndShowsAPage()
        {
            // Init parameters are comma-separated key=value pairs, and every value is a plain
            // string except the index and the colour.
            var app = Site.Start(initParams: "xmlDataPath=./gallery.xml,firstImageIndex=3,langOpenImage=Open,langAbout=Info,preloaderColor=0x00FF00");

            Assert.IsType<Page>(app.RootVisual);
            // The six-digit 0x00FF00 comes back fully opaque (alpha 255), so the preloader colour
            // gains an alpha of 255 when none is given.
            Assert.Equal(("./gallery.xml", 3, "Open", "Info", Color.FromArgb(255, 0, 255, 0)),
                (app.Settings.XmlDataPath, app.Settings.FirstImageIndex, app.Settings.LangOpenImage, app.Settings.LangAbout, app.Settings.PreloaderColor));
            // Thumbnails is only built once the gallery file has been read; compare the
            // download-failure test, where it stays null.
            Assert.NotNull(Site.Thumbnails);
        }

        [Fact]
        public void GalleryFile_IsDownloadedAndRead()
        {
            // The first argument holds the attributes of the gallery XML root, and images sets how
            // many image entries it lists.
            Site.Start("title='Trip' maxImageWidth='300'", images: 3);

            var settings = Site.Page.Settings;
            Assert.Equal(("Trip", 300), (settings.Title, settings.MaxImageWidth));
            // The middle image carries no caption, and that missing caption is read as an empty
            // string, not null.
            Assert.Equal(new[] { "Caption 0", "", "Caption 2" }, settings.ImagesSettings.Select(i => i.Caption));
            // Nothing written to Output means no alert was raised while downloading or parsing.
            Assert.Empty(Site.Output.ToString());
        }

        [Fact]
        public void Layout_BackgroundColoursAndCells()
        {
            Site.Start("backgroundImagePath='back.png' imageBackgroundColor='0x102030' thumbBackgroundColor='0x405060' navPosition='right' hAlign='left'");

            var root = (Grid)Site.Page.FindName("LayoutRoot");
            Grid photo = (Grid)Site.Page.FindName("LayoutPhoto"), thumbnails = (Grid)Site.Page.FindName("LayoutThumbnails");
            Assert.Equal("back.png", ((BitmapImage)((ImageBrush)root.Background).ImageSource).UriSource.OriginalString);
            Assert.Equal(Color.FromArgb(255, 0x10, 0x20, 0x30), ((SolidColorBrush)photo.Background).Color);
            Assert.Equal(Color.FromArgb(255, 0x40, 0x50, 0x60), ((SolidColorBrush)thumbnails.Background).Color);
            // With navPosition right and hAlign left, the photo takes column 0 and the thumbnails
            // take column 1 next to it.
            Assert.Equal((0, 1), ((int)photo.GetValue(Grid.ColumnProperty), (int)thumbnails.GetValue(Grid.ColumnProperty)));
        }

        // The photo is 480 + 2 * 20 wide, the thumbnails 3 * (65 + 2 * (8 + 2)).
        [Fact]
        public void Layout_ResizeRebuildsThePhotoWithItsIndexAndShrinksItsCell()
        {
            Site.Start();
            var viewer = (Grid)Site.Page.FindName("LayoutViewer");
            // The photo column starts at its full width: 480 + 2 * 20 = 520.
            Assert.Equal(new GridLength(520), viewer.ColumnDefinitions[2].Width);
            PlugIn.Command("key Right");
            // Right selects index 1 before the resize, so the test can check that the rebuilt
            // photo keeps that index.
            var before = Site.Photo;

            PlugIn.Command("resize 500 400");

            Assert.NotSame(before, Site.Photo);
            Assert.Equal(1, Site.Photo.SelectedPhotoIndex);
            // 500 is less than 520 + 255, so the photo column becomes a star column capped at 520,
            // and the thumbnail column keeps its fixed 255 (3 * 85).
            Assert.Equal((new GridLength(1, GridUnitType.Star), 520.0), (viewer.ColumnDefinitions[2].Width, viewer.ColumnDefinitions[2].MaxWidth));
            Assert.Equal(new GridLength(255), viewer.ColumnDefinitions[1].Width);
        }

        [Fact]
        public void Thumbnails_TitleCaptionAndClickToSelect()
        {
            Site.Start("title='Trip'", images: 12);
            var thumbnails = Site.Thumbnails;
            Assert.Equal("Trip", ((TextBlock)thumbnails.FindName("Title")).Text);
            // Before any click, the caption shows the first image's caption.
            Assert.Equal("Caption 0", ((TextBlock)thumbnails.FindName("Caption")).Text);

            PlugIn.Command("click Thumbnail0");
            // Clicking the thumbnail that is already selected leaves its border with no render
            // transform.
            Assert.Null(Site.Find<Border>("Thumbnail0").RenderTransform);
            PlugIn.Command("click Thumbnail4");
            // With 3 columns and 3 rows a page, Thumbnail9 lies on the second page, and the test
            // expects this click to leave the selection at 4.
            PlugIn.Command("click Thumbnail9");

            var selected = (Border)thumbnails.FindName("SelectedBorder");
            Assert.Equal(4, thumbnails.SelectedThumbnailIndex);
            // Index 4 in a 3-column grid sits at row 1, column 1 (4 = 1 * 3 + 1), and the
            // selection border there is fully shown.
            Assert.Equal((1, 1, 1.0), ((int)selected.GetValue(Grid.RowProperty), (int)selected.GetValue(Grid.ColumnProperty), selected.Opacity));
            Assert.Equal("Caption 4", ((TextBlock)thumbnails.FindName("Caption")).Text);
            // The newly selected thumbnail carries a TranslateTransform, unlike the re-clicked
            // Thumbnail0 above.
            Assert.IsType<TranslateTransform>(Site.Find<Border>("Thumbnail4").RenderTransform);
        }

        [Fact]
        public void Keyboard_MovesTheSelectionAndScrollsPages()
        {
            Site.Start(images: 12);
            var thumbnails = Site.Thumbnails;
            var scroll = (TranslateTransform)thumbnails.FindName("GridTranslate");

            // Each tuple holds a key, the index it should select and the scroll offset that should
            // follow. Left at 0 stays at 0, Right gives 1, and Down adds a row of 3, giving 4. End
            // goes to 11 on the second page, scrolled one page width (-255). Right at the last
            // image stays at 11. Up gives 8, back on the first page at 0. Home gives 0, and Up on
            // the top row stays at 0.
            foreach (var (key, index, x) in new[] { ("Left", 0, 0.0), ("Right", 1, 0), ("Down", 4, 0), ("End", 11, -255), ("Right", 11, -255), ("Up", 8, 0), ("Home", 0, 0), ("Up", 0, 0) })
            {
                PlugIn.Command("key " + key);
                // The key sits in both tuples so that a failing step names its key.
                Assert.Equal((key, index, x), (key, thumbnails.SelectedThumbnailIndex, scroll.X));
            }
        }

        [Fact]
        public void Preloading_BringsEachThumbnailToFullOpacityWithAProgressBar()
        {
            Site.Start(images: 4);
            var thumbnails = Site.Thumbnails;

            // Once preloading ends, every thumbnail is fully opaque.
            Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(1, ((Border)thumbnails.FindName("Thumbnail" + i)).Opacity));
            var bar = (Rectangle)thumbnails.FindName("ProgressRectangle");
            // The progress bar ends hidden (opacity 0) at width 100, in row 1, column 0.
            Assert.Equal((0.0, 100.0, 1, 0), (bar.Opacity, bar.Width, (int)bar.GetValue(Grid.RowProperty), (int)bar.GetValue(Grid.ColumnProperty)));
        }

        // The photo cell is 400 + 2 * 10 wide: the left half ends at 200, the right starts at 220.
        [Fact]
        public void Photo_FramedStepsByHalvesWithArrowsAndFades()
        {
            Site.Start("frameWidth='10' stagePadding='15' maxImageWidth='400' maxImageHeight='400'", images: 3);
            var photo = Site.Photo;
            var pictures = (Grid)photo.FindName("LayoutPhoto");
            FrameworkElement left = (FrameworkElement)photo.FindName("NavLeft"), right = (FrameworkElement)photo.FindName("NavRight");
            var frame = (Border)pictures.Children.Single();
            Assert.Equal("images/0.png", Source((Image)frame.Child));
            // The frame margin equals stagePadding (15) and the border thickness equals frameWidth
            // (10).
            Assert.Equal((400.0, 305.0, 1.0, new Thickness(15), new Thickness(10)), (frame.Width, frame.Height, frame.Opacity, frame.Margin, frame.BorderThickness));
            Assert.Equal(new Thickness(24), left.Margin);

            PlugIn.Command("click Photo/LayoutPhoto 10 10");
            // A click in the left half at the first image keeps index 0, since there is no earlier
            // image to step back to.
            Assert.Equal(0, photo.SelectedPhotoIndex);
            PlugIn.Command("click Photo/LayoutPhoto 300 10");
            frame = (Border)pictures.Children.Single();
            // A click in the right half steps to image 1; the new frame ends fully shown, and the
            // right arrow stays visible.
            Assert.Equal((1, "images/1.png", 1.0, 1.0), (photo.SelectedPhotoIndex, Source((Image)frame.Child), frame.Opacity, right.Opacity));

            PlugIn.Command("move Photo/LayoutPhoto 10 10");
            // Moving over a half shows only that half's arrow; leaving LayoutRoot then hides both.
            Assert.Equal((1.0, 0.0), (left.Opacity, right.Opacity));
            PlugIn.Command("move Photo/LayoutPhoto 300 10");
            Assert.Equal((0.0, 1.0), (left.Opacity, right.Opacity));
            PlugIn.Command("leave Photo/LayoutRoot");
            Assert.Equal((0.0, 0.0), (left.Opacity, right.Opacity));
        }

        [Fact]
        public void InStep_AChangeOnEitherSideSelectsTheSameIndexOnTheOther()
        {
            Site.Start(images: 3);

            // A thumbnail click moves the photo to the same index.
            PlugIn.Command("click Thumbnail2");
            Assert.Equal(2, Site.Photo.SelectedPhotoIndex);
            // A left-half photo click steps back from 2 to 1, and the thumbnails follow.
            PlugIn.Command("click Photo/LayoutPhoto 1 1");
            Assert.Equal(1, Site.Thumbnails.SelectedThumbnailIndex);
        }

        [Theory]
        [InlineData("firstImageIndex=2", 2, 2)]
        [InlineData("firstImageIndex=7", -1, 0)]
        public void InStep_FirstImageIndexIsTheFirstSelectionOfBoth(string initParams, int thumbnail, int photo)
        {
            Site.Start(images: 3, initParams: initParams);

            Assert.Equal((thumbnail, photo), (Site.Thumbnails.SelectedThumbnailIndex, Site.Photo.SelectedPhotoIndex));
            // The shown file is images/N.png for the photo's index N.
            Assert.Equal("images/" + photo + ".png", Source((Image)((Border)((Grid)Site.Photo.FindName("LayoutPhoto")).Children.Single()).Child));
        }
    }
}

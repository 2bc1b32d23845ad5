/*
 * Builds a grid of thumbnail images, split into pages, from the parent page's image settings, with
 * optional title, navigation-arrow and caption rows. The constructor works out row, column and
 * page counts from the settings, sizes the control, adds the layout rows, fills the grid page by
 * page and then starts preloading the full-size images. Selection always goes through
 * SelectedThumbnailIndex, which scrolls to the right page, moves a highlight border onto the
 * thumbnail, shows its caption and raises PropertyChanged. Mouse release on a thumbnail and
 * KeyboardHandler both set it. _currPage is the shared paging state read by the scroll methods,
 * the arrow visibility and the selection setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using SimpleViewer_SL.code;
using System.Windows.Browser;
using System.Windows.Threading;
using System.ComponentModel;

namespace SimpleViewer_SL
{
    public partial class Thumbnails : UserControl, INotifyPropertyChanged, ISimpleViewerSLControl {
        /// <summary>
        /// Source of Settings: rows, columns, padding, colors, paths and the image list.
        /// </summary>
        private Page _parent;
        private int _borderWidth = 2;  // width of the frame around each thumbnail

        /// <summary>
        /// -1 means nothing is selected yet; the setter only accepts in-range indexes, so it stays
        /// -1 until the first valid selection.
        /// </summary>
        int _selectedThumbnailIndex = -1;
        int _rowCount;              // number of thumbnail rows in viewer
        int _colCount;              // number of thumbnail columns per PAGE
        /// <summary>
        /// Images divided by rows, rounded up, e.g. 10 images in 2 rows need 5 columns.
        /// </summary>
        int _totalColCount;         // total number of thumbnail columns in viewer.  
        /// <summary>
        /// Columns divided by columns per page, rounded up, e.g. 5 columns at 3 per page give 2
        /// pages; 0 when there are no images.
        /// </summary>
        int _numPages;              // total number of pages in ui
        /// <summary>
        /// Index of the page scrolled into view; only ScrollLeft and ScrollRight change it.
        /// </summary>
        int _currPage = 0;
        Size _thumbSize = new Size(65, 65);     // size of each thumbnail
        /// <summary>
        /// Padding plus border on one side of a cell; set in the constructor from ThumbPadding and
        /// _borderWidth.
        /// </summary>
        int _borderPlusPaddingWidth;
        /// <summary>
        /// Set from the return value of CreateLayout; ControlHeight adds it to the thumbnail rows.
        /// </summary>
        int _staticControlHeight = 0;           // height of the non dynamic part of the control


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One page wide: each cell is the thumbnail plus border and padding on both sides, e.g.
        /// with padding 3, (65 + 5 * 2) * 3 columns = 225.
        /// </summary>
        public double ControlWidth 
        {
            get
            {
                return (_thumbSize.Width + _borderPlusPaddingWidth * 2) * _colCount;
            }
        }

        /// <summary>
        /// Until CreateLayout has run, _staticControlHeight is 0 and only the thumbnail rows are
        /// counted.
        /// </summary>
        public double ControlHeight 
        {
            get
            {
                return _staticControlHeight + (_thumbSize.Height + _borderPlusPaddingWidth * 2) * _rowCount;
            }
        }


        public Thumbnails(Page parent) {
            _parent = parent;

            _rowCount = _parent.Settings.ThumbnailRows;
            _colCount = _parent.Settings.ThumbnailColumns;
            // Counts columns across all pages, because DrawThumbnails lays every page side by side
            // in one grid.
            _totalColCount = (int) System.Math.Ceiling(((double) _parent.Settings.ImagesSettings.Count / _rowCount));
            _numPages = (int) System.Math.Ceiling(((double) _totalColCount / _colCount));
            _borderPlusPaddingWidth = _parent.Settings.ThumbPadding + _borderWidth;

            InitializeComponent();
            // The root is one page wide while the viewport is as wide as all pages together, so
            // one page shows at a time.
            LayoutRoot.Width = ControlWidth;
            LayoutThumbnailsViewport.Width = ControlWidth * _numPages;
            
            // Must follow InitializeComponent, since it places the named elements in rows; the
            // height it returns feeds ControlHeight.
            _staticControlHeight = CreateLayout();
            DrawThumbnails();
            EnableDisableNavigationArrows();
            PreloadImages();
        }

        public int SelectedThumbnailIndex {
            get {
                return _selectedThumbnailIndex;
            }
            set {
                // Out-of-range or unchanged values are ignored, so a key press past either end,
                // e.g. Left at index 0 giving -1, does nothing.
                if ((value >= 0) && (value < _parent.Settings.ImagesSettings.Count) && (value != _selectedThumbnailIndex)) {
                    _selectedThumbnailIndex = value;
                    
                    // Scroll to target index highlight it.
                    int pageNum = GetThumbnailPage(_selectedThumbnailIndex);
                    // Moves one page per call until _currPage matches; each step starts the scroll
                    // animation and updates the arrows.
                    while (pageNum < _currPage)
                    {
                        ScrollLeft();
                    }
                    while (pageNum > _currPage)
                    {
                        ScrollRight();
                    }

                    // Removing and re-adding puts the highlight last among the grid's children, so
                    // it is drawn above the thumbnail in the same cell.
                    LayoutThumbnails.Children.Remove(SelectedBorder);
                    int indexInPage = GetThumbnailIndexInPage(_selectedThumbnailIndex);
                    // Cell from the index within its page, e.g. 2 rows by 3 columns, index 10:
                    // page 1, index 4 in the page, row 1, column 1 + 3 = 4.
                    SelectedBorder.SetValue(Grid.RowProperty, indexInPage / _colCount);
                    SelectedBorder.SetValue(Grid.ColumnProperty, (indexInPage % _colCount) + (pageNum * _colCount));
                    LayoutThumbnails.Children.Add(SelectedBorder);
                    // Full opacity marks that a selection is shown; CanClickThumbnail reads this.
                    SelectedBorder.Opacity = 1;

                    // Captions are shown as given, so an empty caption clears the text.
                    Caption.Text = _parent.Settings.ImagesSettings[_selectedThumbnailIndex].Caption;
                    NotifyPropertyChanged("SelectedThumbnailIndex");
                }
            }
        }

       
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName) {
            if (null != PropertyChanged)
                 PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }


        protected int GetThumbnailPage (int thumbnailIndex) {
            // Thumbnails per page is rows times columns, e.g. 2 x 3 = 6, so index 10 is on page 1.
            return thumbnailIndex / ( _rowCount*_colCount);  
        }

        protected int GetThumbnailIndexInPage(int thumbnailIndex) {
           // Subtracts the indexes on earlier pages, e.g. 10 - 1 * 6 = 4.
           return thumbnailIndex - ((GetThumbnailPage(thumbnailIndex)) *_rowCount*_colCount);
        }

        protected void SetThumbnailNameAndTagProperty(Border thumbnail, int thumbnailIndex) {
            // The name lets GetThumbnail find the border through FindName, and the tag keeps the
            // index for GetThumbnailIndex.
            thumbnail.SetValue(Border.NameProperty, "Thumbnail" + thumbnailIndex.ToString());
            thumbnail.Tag = thumbnailIndex.ToString();
        }

        protected Border GetThumbnail(int thumbnailIndex) {
            return (Border)LayoutThumbnails.FindName("Thumbnail" + thumbnailIndex.ToString());
        }

        protected int GetThumbnailIndex(Border thumbnail) {
            // Works only on borders tagged by CreateThumbnail.
            return int.Parse((string)thumbnail.Tag);
        }

        
        /// <summary>
        /// Adds the rows for title, thumbnails, navigation and caption to the layout grid.
        /// </summary>
        /// <returns>The height of the rows that do not hold thumbnails</returns>
        protected int CreateLayout() {
            // Rows are added in the order title, thumbnails, navigation, caption; the counter
            // gives each element the next row.
            int rowIndexCounter = 0;
            int staticComponentHeight = 0;
            
            if (!String.IsNullOrEmpty(_parent.Settings.Title)) {   // add row for title
                    LayoutRoot.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
                    Title.SetValue(Grid.RowProperty, rowIndexCounter++);
                    staticComponentHeight += 50;
            }

            // A new RowDefinition has the default star height, so this row takes whatever height
            // the fixed rows leave.
            LayoutRoot.RowDefinitions.Add(new RowDefinition());  // rows for thumbnails - this height MUST not be fixed
            LayoutThumbnailsViewport.SetValue(Grid.RowProperty, rowIndexCounter++);

            // _numPages is above 0 whenever there is at least one image, so the nav row is left
            // out only for an empty image list.
            if (_numPages > 0) {  // add nav row if there is at least one page
                LayoutRoot.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
                RightNav.SetValue(Grid.RowProperty, rowIndexCounter);
                LeftNav.SetValue(Grid.RowProperty, rowIndexCounter++);
                staticComponentHeight += 30;
            }

            // One caption row is added if any image has a caption; the break stops the scan at the
            // first one found.
            for (int i = 0; i < _parent.Settings.ImagesSettings.Count; i++ )  // add caption row if caption attribute is not empty for some thumbnail
              if (!String.IsNullOrEmpty(_parent.Settings.ImagesSettings[i].Caption)) {
                  LayoutRoot.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
                  Caption.SetValue(Grid.RowProperty, rowIndexCounter++);
                  staticComponentHeight += 30;
                  break;
              }

            return staticComponentHeight;

        }

        protected void DrawThumbnails() {
            try {
                // Set some GUI colors and text properties
                RightNavArrow.Fill = new SolidColorBrush(_parent.Settings.FrameColor);
                LeftNavArrow.Fill  = new SolidColorBrush(_parent.Settings.FrameColor);
                SelectedBorder.BorderBrush = new SolidColorBrush(_parent.Settings.FrameColor);
                SelectingBorder.BorderBrush = new SolidColorBrush(_parent.Settings.FrameColor);
                Caption.Foreground = new SolidColorBrush(_parent.Settings.TextColor);

                Title.Foreground = new SolidColorBrush(_parent.Settings.TextColor);
                Title.Text = _parent.Settings.Title;
                
                // Add gird rows and colunms specified in the _colCount and _rowCount attributes
                for (int row = 0; row < _rowCount; row++) {
                    LayoutThumbnails.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(_thumbSize.Height + (_borderPlusPaddingWidth * 2)) });
                }
                // Columns for every page, not just one, so the later pages sit to the right of the
                // first.
                for (int col = 0; col < (_colCount * _numPages); col++) {
                    LayoutThumbnails.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(_thumbSize.Width + (_borderPlusPaddingWidth * 2)) });
                }

                // Create the thumbnails and add them to the grid
                int imageIndex = 0;
                int currentFirstCol = 0;
                // Fills each page row by row before moving to the next, e.g. 7 images in 2 rows of
                // 3: page 0 gets 0 to 5 and image 6 lands at row 0, column 3. The inner loop stops
                // when the images run out, leaving the remaining cells empty.
                for (int page = 0; page < _numPages; page++) {
                    for (int row = 0; row < _rowCount; row++)
                        for (int col = 0; (col < _colCount) && (imageIndex < _parent.Settings.ImagesSettings.Count); imageIndex++, col++)
                            CreateThumbnail(row, col + currentFirstCol, imageIndex);

                    currentFirstCol += _colCount;
                }

                // Pressing an arrow plays its nudge animation, leaving stops it, and releasing
                // stops it and scrolls one page.
                LeftNav.MouseLeftButtonDown += (sender, e) => LeftNavArrowTranslateStoryboard.Begin();
                LeftNav.MouseLeave += (sender, e) => LeftNavArrowTranslateStoryboard.Stop();
                LeftNav.MouseLeftButtonUp += (sender, e) => { LeftNavArrowTranslateStoryboard.Stop(); ScrollLeft(); };
                RightNav.MouseLeftButtonDown += (sender, e) => RightNavArrowTranslateStoryboard.Begin();
                RightNav.MouseLeave += (sender, e) => RightNavArrowTranslateStoryboard.Stop();
                RightNav.MouseLeftButtonUp += (sender, e) => { RightNavArrowTranslateStoryboard.Stop(); ScrollRight(); };

            }
            catch (Exception e) { HtmlPage.Window.Alert(e.Message); }
        }

        protected void CreateThumbnail(int row, int col, int imageIndex)
        {
            Image image = new Image();
            // The thumbnail comes from ThumbPath plus the image name, as a relative URI;
            // PreloadImages later downloads the full image from ImagePath.
            image.Source = new BitmapImage(new Uri(_parent.Settings.ThumbPath + _parent.Settings.ImagesSettings[imageIndex].Name, UriKind.Relative));

            // The border plus the ThumbPadding margin fills exactly one grid cell. Opacity starts
            // at 0.6 and is raised as each image is preloaded.
            Border container = new Border() {
                Width = _thumbSize.Width + _borderWidth * 2, Height = _thumbSize.Height + _borderWidth * 2, 
                BorderThickness = new Thickness(_borderWidth), BorderBrush = new SolidColorBrush(_parent.Settings.FrameColor), Margin = new Thickness(_parent.Settings.ThumbPadding), Opacity = 0.6
            };
            container.SetValue(Grid.RowProperty, row);
            container.SetValue(Grid.ColumnProperty, col);
            SetThumbnailNameAndTagProperty(container, imageIndex);
            container.Child = image;
            LayoutThumbnails.Children.Add(container);

            // pressing a thumbnail starts the press animation, releasing it selects the thumbnail
            container.MouseLeftButtonDown += new MouseButtonEventHandler((object sender, MouseButtonEventArgs e) => {
                if (CanClickThumbnail((Border)sender))
                   StartThumbnailTranslateTransform((Border)sender);
             });

            container.MouseLeftButtonUp += new MouseButtonEventHandler((object sender, MouseButtonEventArgs e) => {
                // Selects only if the release point lies inside the control's rendered area.
                Rect canvasRect = new Rect(0, 0, LayoutRoot.RenderSize.Width, LayoutRoot.RenderSize.Height);

                if (canvasRect.Contains(e.GetPosition(LayoutRoot))) {
                    StopThumbnailTranslateTransform();
                    Border thumbnailborder = (Border)sender;
                    SelectedThumbnailIndex = GetThumbnailIndex(thumbnailborder);
                }
            });

            container.MouseLeave += new MouseEventHandler((object sender, MouseEventArgs e) => StopThumbnailTranslateTransform());

        }



        /// <summary>
        /// Left and Right step by one, Up and Down by _colCount in the overall index, and Home and
        /// End jump to the first and last image; the setter rejects results outside the list.
        /// </summary>
        public void KeyboardHandler(object sender, KeyEventArgs e) {

                 switch (e.Key) {
                        case Key.Left:
                            SelectedThumbnailIndex--;
                            break;
                        case Key.Right:
                            SelectedThumbnailIndex++;
                            break;
                        case Key.Up:
                            SelectedThumbnailIndex -= _colCount;
                            break;
                        case Key.Down:
                            SelectedThumbnailIndex += _colCount;
                            break;
                        case Key.Home:
                            SelectedThumbnailIndex = 0;
                            break;
                        case Key.End:
                            SelectedThumbnailIndex = _parent.Settings.ImagesSettings.Count - 1;
                            break;
                     }
        }


        protected void StartThumbnailTranslateTransform(Border thumbnail) {
            // Stops any running press animation first, so at most one thumbnail is animated.
            ThumbnailTranslateStoryboard.Stop();

            // Each press gets a fresh transform, and the storyboard's X and Y animations are
            // retargeted to it before starting.
            TranslateTransform xlate = new TranslateTransform();
            thumbnail.RenderTransform = xlate;
            Storyboard.SetTarget(X, xlate);
            Storyboard.SetTargetProperty(X, new PropertyPath("X"));
            Storyboard.SetTarget(Y, xlate);
            Storyboard.SetTargetProperty(Y, new PropertyPath("Y"));

            ThumbnailTranslateStoryboard.Begin();
        }

        protected void StopThumbnailTranslateTransform() {
                ThumbnailTranslateStoryboard.Stop();
        }



        protected bool CanClickThumbnail(Border thumbnail)
        {
            // No press animation for the thumbnail that is already selected
            bool previewIsDisplayed = (SelectedBorder.Opacity == 1);
            // Compares the highlight's grid cell with the thumbnail's, as strings, to tell whether
            // this thumbnail is the selected one.
            if (previewIsDisplayed && SelectedBorder.GetValue(Grid.RowProperty).ToString() == thumbnail.GetValue(Grid.RowProperty).ToString() &&
                SelectedBorder.GetValue(Grid.ColumnProperty).ToString() == thumbnail.GetValue(Grid.ColumnProperty).ToString())
                return false;

            return true;
        }

        protected void ScrollRight() {
            if (this.CanScrollRight) {
                _currPage++;
                // Offset is minus one page width times the page index, e.g. a 225-wide page on
                // page 2 scrolls to -450.
                this.GridScrollAnimation.To = -((_thumbSize.Width + _borderPlusPaddingWidth * 2) * _colCount) * _currPage;
                this.GridScrollStoryboard.Begin();
                EnableDisableNavigationArrows();
            }
        }

        protected void ScrollLeft() {
            if (this.CanScrollLeft) {
                _currPage--;
                this.GridScrollAnimation.To = -((_thumbSize.Width + _borderPlusPaddingWidth * 2) * _colCount) * _currPage;
                this.GridScrollStoryboard.Begin();
                EnableDisableNavigationArrows();
            }
        }


        protected bool CanScrollRight {
            get {
                // True while a page exists after the current one.
                return _currPage + 1 < _numPages? true: false;
            }
        }


        protected bool CanScrollLeft {         
            get {
                return _currPage > 0 ? true : false;
            }
        }


        protected void EnableDisableNavigationArrows()  {
            // Hidden arrows still receive clicks, but ScrollLeft and ScrollRight check
            // CanScrollLeft and CanScrollRight first.
            this.LeftNavArrow.Opacity = this.CanScrollLeft ? 1 : 0;
            this.RightNavArrow.Opacity = this.CanScrollRight ? 1 : 0;
        }
      
        /// <summary>
        /// Downloads the full images one at a time in index order, showing a progress bar in each
        /// thumbnail's cell and fading the thumbnail in when its download ends.
        /// </summary>
        protected void PreloadImages() {
            ProgressRectangle.Fill = new SolidColorBrush(_parent.Settings.FrameColor);
            ProgressRectangle.Margin = new Thickness(_borderPlusPaddingWidth, 0, _borderPlusPaddingWidth, _borderPlusPaddingWidth);

            DispatcherTimer preloadImageTimer = new DispatcherTimer();
            // Captured by both handlers. It advances only when a download completes, so the timer
            // never starts a second download for the same image.
            int preloadImageIndex = 0; 
            WebClient preloadImageWebClient = new WebClient();

            preloadImageTimer.Tick += new EventHandler((object sender, EventArgs e) =>  {
                    // After the last image the timer stops.
                    if (preloadImageIndex >= _parent.Settings.ImagesSettings.Count) {
                        preloadImageTimer.Stop();
                        preloadImageTimer = null;
                    }
                    else if (!preloadImageWebClient.IsBusy) {
                        int pageNum = GetThumbnailPage(preloadImageIndex);
                        int indexInPage = GetThumbnailIndexInPage(preloadImageIndex);

                        // Re-added so the bar is drawn over the thumbnail, placed in the same cell
                        // the selection uses.
                        LayoutThumbnails.Children.Remove(ProgressRectangle);
                        ProgressRectangle.SetValue(Grid.RowProperty, (indexInPage / _colCount));
                        ProgressRectangle.SetValue(Grid.ColumnProperty, (indexInPage % _colCount) + (pageNum * _colCount));
                        ProgressRectangle.Width = 0;
                        LayoutThumbnails.Children.Add(ProgressRectangle);
                        ProgressRectangle.Opacity = 1;

                        preloadImageWebClient.OpenReadAsync(new Uri(_parent.Settings.ImagePath + _parent.Settings.ImagesSettings[preloadImageIndex].Name, UriKind.Relative));
                     }
             });

            // Width follows the percentage, so the bar grows to at most 100 pixels.
            preloadImageWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler((object sender, DownloadProgressChangedEventArgs e) => ProgressRectangle.Width = e.ProgressPercentage);
            preloadImageWebClient.OpenReadCompleted += new OpenReadCompletedEventHandler((object sender, OpenReadCompletedEventArgs e) => {
                    Border thumbnail = GetThumbnail(preloadImageIndex);
                    ProgressRectangle.Opacity = 0;
                    // Only the completion matters here; the stream is closed unread when the
                    // download succeeded.
                    if (e.Error == null)
                        e.Result.Dispose();

                    if (thumbnail != null) {   // Thumbnail may be null because it has been deleted.
                        ThumbnailOpacityStoryboard.Stop();

                        // the previously preloaded thumbnail keeps full opacity
                        if (preloadImageIndex > 0) {
                            Border prevThumbnail = GetThumbnail(preloadImageIndex - 1);
                            prevThumbnail.Opacity = 1;
                        }

                        // animate the opacity of the thumbnail whose image has just been loaded
                        Storyboard.SetTarget(this.ThumbnailOpacityAnimation, thumbnail);
                        ThumbnailOpacityStoryboard.Begin();
                    }
                    // Moves on even after a failed download, so the next tick starts the next
                    // image.
                    preloadImageIndex++;
             });

            // Every 50 ms the timer checks whether the next download can start.
            preloadImageTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            preloadImageTimer.Start();
        }

    }
}

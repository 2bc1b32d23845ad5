/*
 * Shows one image at a time from the parent page's image list inside a coloured frame, with left
 * and right arrows that fade in over each half of the control and step the selection when clicked.
 * Setting SelectedPhotoIndex checks the range, raises a change notification and calls ShowPhoto.
 * ShowPhoto inserts a hidden framed image at child index 0. Once the bitmap first reports a size,
 * the frame is sized and TransitionImage fades out the previous image at index 1, removes it, then
 * fades the new one in. Click flags, set on mouse down and cleared on mouse move, decide whether
 * an arrow reappears after the transition.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using SimpleViewer_SL.code;

namespace SimpleViewer_SL
{
    // Displays the currently selected image
    public partial class Photo : UserControl, INotifyPropertyChanged, ISimpleViewerSLControl
    {
        /// <summary>
        /// Source of every size, colour, path and image-list value used here; the constructor and
        /// both size properties dereference it, so it must not be null.
        /// </summary>
        private Page _parent;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// -1 means nothing shown yet, so the setter's inequality check still lets the first
        /// assignment of 0 through.
        /// </summary>
        private int _selectedPhotoIndex = -1;

        /// <summary>
        /// Set by a click on that side and cleared by any mouse move; read when the fade-in ends to
        /// re-show the arrow under a pointer that has not moved.
        /// </summary>
        private bool _leftArrowClicked = false;
        private bool _rightArrowClicked = false;

        /// <summary>
        /// One 0.2 s duration shared by the arrow fades and both halves of the cross-fade.
        /// </summary>
        private readonly TimeSpan AnimationDuration = TimeSpan.FromSeconds(.2);

        // Total width taken by the control
        public double ControlWidth
        {
            // Image area plus the frame on both sides, e.g. MaxImageWidth 400 and FrameWidth 5
            // give 410.
            get { return _parent.Settings.MaxImageWidth + _parent.Settings.FrameWidth * 2; }
        }

        // Total height taken by the control
        public double ControlHeight
        {
            get { return _parent.Settings.MaxImageHeight + _parent.Settings.FrameWidth * 2; }
        }

        public Photo(Page parent)
        {
            _parent = parent;

            this.InitializeComponent();

            // Initialize colors and durations
            this.NavLeftPath.Fill = new SolidColorBrush(_parent.Settings.FrameColor);
            this.NavRightPath.Fill = new SolidColorBrush(_parent.Settings.FrameColor);

            // Only the first animation inside each arrow storyboard gets the shared duration.
            NavLeftShowStoryboard.Children[0].Duration = NavLeftHideStoryboard.Children[0].Duration = AnimationDuration;
            NavRightShowStoryboard.Children[0].Duration = NavRightHideStoryboard.Children[0].Duration = AnimationDuration;

            // Handle navigation clicks
            LayoutRoot.MouseLeftButtonDown += (sender, e) =>
            {
                // Measured against LayoutPhoto with a 10-pixel dead zone around the centre: at
                // width 400, left is below 190, right is above 210, and a click in between does
                // nothing.
                Point mousePos = e.GetPosition(LayoutPhoto);

                if (mousePos.X < LayoutPhoto.ActualWidth / 2 - 10)
                {
                    _leftArrowClicked = true;
                    // The setter ignores out-of-range values, so at index 0 a left click only sets
                    // the flag.
                    SelectedPhotoIndex -= 1;
                }
                else if (e.GetPosition(LayoutPhoto).X > LayoutPhoto.ActualWidth / 2 + 10)
                {
                    _rightArrowClicked = true;
                    SelectedPhotoIndex += 1;
                }
            };

            // Handle navigation arrow display on mouse move
            LayoutRoot.MouseMove += (sender, e) =>
            {
                double mouseX = e.GetPosition(LayoutPhoto).X;

                // Any movement cancels the pending re-show of an arrow after a click-triggered
                // transition.
                _leftArrowClicked = _rightArrowClicked = false;

                // Opacity under 0.1 counts as hidden and any value above 0 as visible, so a
                // storyboard starts only when the arrow's state has to change, not on every move
                // event.
                if (NavLeft.Opacity < 0.1 && mouseX < LayoutPhoto.ActualWidth / 2 - 10)
                {
                    ShowLeftNav();
                }
                else if (NavLeft.Opacity > 0 && mouseX >= LayoutPhoto.ActualWidth / 2 - 10)
                {
                    NavLeftHideStoryboard.Begin();
                }

                if (NavRight.Opacity < 0.1 && mouseX > LayoutPhoto.ActualWidth / 2 + 10)
                {
                    ShowRightNav();
                }
                else if (NavRight.Opacity > 0 && mouseX <= LayoutPhoto.ActualWidth / 2 + 10)
                {
                    NavRightHideStoryboard.Begin();
                }
            };

            // Handle navigation arrow hide on mouse leave
            LayoutRoot.MouseLeave += (sender, e) =>
            {
                // Leaving the control hides both arrows whatever their current state.
                NavLeftHideStoryboard.Begin();
                NavRightHideStoryboard.Begin();
            };
        }

        // Indicates which image should be displayed
        public int SelectedPhotoIndex
        {
            get { return this._selectedPhotoIndex; }
            set
            {
                // Out-of-range values and the current index are ignored silently, with no
                // notification and no redraw.
                if (value >= 0 && value < _parent.Settings.ImagesSettings.Count && value != _selectedPhotoIndex)
                {
                    this._selectedPhotoIndex = value;
                    this.NotifyPropertyChanged("SelectedPhotoIndex");
                    ShowPhoto(_selectedPhotoIndex);
                }
            }
        }

        protected void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers the event is null, so it is only raised when something listens.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Shows the border around the image
        protected void DrawBorderAroundImage(Border imageBorder, Size imageSize)
        {
            // The border's outer size is the image plus the frame on each side, e.g. a 300×200
            // image with FrameWidth 5 gives 310×210.
            imageBorder.Width = imageSize.Width + _parent.Settings.FrameWidth * 2;
            imageBorder.Height = imageSize.Height + _parent.Settings.FrameWidth * 2;

            // Only when a single image is present: the arrows are aligned to the image's left edge
            // within LayoutRoot, minus one pixel.
            if (LayoutPhoto.Children.Count == 1)
            {
                GeneralTransform gt = ((Border)LayoutPhoto.Children[0]).Child.TransformToVisual(this.LayoutRoot);
                Point screenTopLeft = gt.Transform(new Point(0, 0));

                NavLeft.Margin = NavRight.Margin = new Thickness(screenTopLeft.X - 1);
            }
        }

        // Shows the current image
        protected void ShowPhoto(int photoIndex)
        {
            // Negative indices show nothing.
            if (photoIndex >= 0)
            {
                // Clear out the area
                try
                {
                    // Keeps only child 0, the image currently shown. After the insert below, the
                    // new image is at 0 and the old one at 1, which is the layout TransitionImage
                    // expects.
                    while (LayoutPhoto.Children.Count > 1)
                    {
                        LayoutPhoto.Children.RemoveAt(LayoutPhoto.Children.Count - 1);
                    }

                    // Image control
                    var image = new Image { MaxWidth = _parent.Settings.MaxImageWidth - _parent.Settings.FrameWidth * 2, MaxHeight = _parent.Settings.MaxImageHeight - _parent.Settings.FrameWidth * 2 };

                    // Image border control
                    var imageBorder = new Border
                                          {
                                              BorderThickness = new Thickness(_parent.Settings.FrameWidth),
                                              BorderBrush = new SolidColorBrush(_parent.Settings.FrameColor),
                                              Margin = new Thickness(_parent.Settings.StagePadding),
                                              Opacity = 0
                                          };

                    imageBorder.Child = image;

                    // The URI is a plain concatenation, so ImagePath must carry its own trailing
                    // separator, e.g. "images/" + "a.jpg".
                    image.Source = new BitmapImage(new Uri(_parent.Settings.ImagePath + _parent.Settings.ImagesSettings[photoIndex].Name, UriKind.Relative));

                    LayoutPhoto.Children.Insert(0, imageBorder);

                    // Set the image size when it is finished loading
                    image.SizeChanged += (sender, e) =>
                        {
                            // Acts only on the first change away from 0×0, i.e. once the bitmap
                            // has loaded; later resizes neither redraw the frame nor re-run the
                            // transition.
                            if (e.PreviousSize.Width == 0 &&
                                e.PreviousSize.Height == 0 &&
                                e.NewSize != e.PreviousSize)
                            {
                                DrawBorderAroundImage(imageBorder, e.NewSize);
                                TransitionImage();
                            }
                        };
                }
                catch (Exception exc)
                {
                    // Any failure while building the image is shown as a browser alert prefixed
                    // "ShowPhoto:".
                    System.Windows.Browser.HtmlPage.Window.Alert("ShowPhoto:" + exc.Message);
                }
            }
        }

        // Transitions the images
        protected void TransitionImage()
        {
            // More than one child means a previous image must fade out first. Otherwise the new
            // image is just made fully visible with no animation.
            if (LayoutPhoto.Children.Count > 1)
            {
                var transitionImage = new Storyboard();

                var transitionImageHide = new DoubleAnimation();
                Storyboard.SetTarget(transitionImageHide, LayoutPhoto.Children[1]);
                Storyboard.SetTargetProperty(transitionImageHide, new PropertyPath("Opacity"));
                transitionImageHide.To = 0;
                transitionImageHide.Duration = AnimationDuration;

                transitionImage.Children.Add(transitionImageHide);

                // The storyboard is kept in Resources under a fixed key, replacing the last one;
                // it is removed first because Add throws on an existing key.
                this.Resources.Remove("transitionImageHide");
                this.Resources.Add("transitionImageHide", transitionImage);

                transitionImage.Begin();

                NavLeftHideStoryboard.Begin();
                NavRightHideStoryboard.Begin();

                transitionImage.Completed += (sender, e) =>
                {
                    // Remove the old image control
                    if (LayoutPhoto.Children.Count > 1)
                    {
                        LayoutPhoto.Children.RemoveAt(1);
                    }

                    var newImageShow = new Storyboard();

                    var transitionImageShow = new DoubleAnimation();
                    Storyboard.SetTarget(transitionImageShow, LayoutPhoto.Children[0]);
                    Storyboard.SetTargetProperty(transitionImageShow, new PropertyPath("Opacity"));
                    transitionImageShow.To = 1;
                    transitionImageShow.Duration = AnimationDuration;

                    newImageShow.Children.Add(transitionImageShow);

                    this.Resources.Remove("transitionImageShow");
                    this.Resources.Add("transitionImageShow", newImageShow);

                    // Re-aligns the arrows to the new image's left edge now that it is the only
                    // child.
                    GeneralTransform gt = ((Border)LayoutPhoto.Children[0]).Child.TransformToVisual(this.LayoutRoot);
                    Point screenTopLeft = gt.Transform(new Point(0, 0));

                    NavLeft.Margin = NavRight.Margin = new Thickness(screenTopLeft.X - 1);

                    newImageShow.Begin();

                    // An arrow reappears only if the user clicked that side, has not moved since,
                    // and more images remain that way.
                    if (_leftArrowClicked && CanLeftNav())
                    {
                        NavLeftShowStoryboard.Begin();
                    }

                    if (_rightArrowClicked && CanRightNav())
                    {
                        NavRightShowStoryboard.Begin();
                    }
                };
            }
            else if (LayoutPhoto.Children.Count > 0)
            {
                // First image: no old image to fade, so it is shown at once.
                LayoutPhoto.Children[0].Opacity = 1;
            }
        }

        // Whether a left navigation can be done
        protected Boolean CanLeftNav()
        {
            // At index 0 there is nothing to the left.
            return SelectedPhotoIndex > 0;
        }

        // Whether a right navigation can be done
        protected Boolean CanRightNav()
        {
            // With 5 images, index 4 returns false; an empty list gives Count - 1 = -1, so it is
            // always false.
            return SelectedPhotoIndex < _parent.Settings.ImagesSettings.Count - 1;
        }

        // Shows the left navigator
        protected void ShowLeftNav()
        {
            if (CanLeftNav())
            {
                NavLeftShowStoryboard.Begin();
            }
        }

        // Shows the right navigator
        protected void ShowRightNav()
        {
            if (CanRightNav())
            {
                NavRightShowStoryboard.Begin();
            }
        }
    }
}

/*
 * Loads the gallery's XML settings asynchronously, then builds a grid that holds one Photo control
 * and one Thumbnails control, either side by side or stacked. The download callback parses the XML
 * into Settings and calls CreateLayout. CreateLayout picks grid cells from the nav position and
 * alignment, sizes them through AdjustLayout and adds both controls. The two controls keep their
 * selections in step through PropertyChanged handlers that read the current _photo and _thumbnails
 * fields. Until the download has been handled, resize and key events do nothing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SimpleViewer_SL.code;
using System.IO;
using System.Xml;

namespace SimpleViewer_SL
{
    public partial class Page : UserControl
    {
        /// <summary>
        /// Starts with built-in defaults; its values are overwritten from the downloaded XML when
        /// the completion callback runs.
        /// </summary>
        public SimpleViewer_SL.code.GallerySettings Settings { get; set; }

        private Photo    _photo = null;
        private Thumbnails _thumbnails = null;
        /// <summary>
        /// Grid column or row indexes of the photo and thumbnail panes. They stay -1 until
        /// CreateLayout sets them, which keeps AdjustLayout from touching the grid.
        /// </summary>
        private int _photoIndex = -1;
        private int _thumbnailsIndex = -1;
		
        public Page()
        {
            Settings = new SimpleViewer_SL.code.GallerySettings();
            InitializeComponent();
            try
            {
                WebClient webClient = new WebClient();
                Uri fullUri;
                // Resolves the configured data path against the application's source URI. The
                // resulting URI string is also passed as UserState so error messages can name the
                // file.
                Uri.TryCreate(Application.Current.Host.Source, ((App)Application.Current).Settings.XmlDataPath, out fullUri);
                webClient.DownloadStringAsync(fullUri, fullUri.ToString());
                webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(GalleryXml_DownloadStringCompleted);
            }
            catch(Exception exc)
            {
                System.Windows.Browser.HtmlPage.Window.Alert("Page:" +  exc.Message);
            }
			// On resize the old Photo is taken out of LayoutPhoto. Once the layout exists, the
			// grid is re-sized and a new Photo is added in its place.
			this.SizeChanged += (sender, e) =>
			{
				if( _photo != null )
				{
					LayoutPhoto.Children.Remove(_photo);
				}	
				if(_thumbnails != null)
				{
					AdjustLayout();
					AddPhotoWindow(true);
				}
			};

            // Keyboard input is forwarded to the thumbnails control only after that control
            // exists.
            this.KeyDown +=(sender, e) =>
            {
                if (_thumbnails != null)
                    _thumbnails.KeyboardHandler(sender, e);
            };
        }

        protected void GalleryXml_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // Rethrowing the download error lets a WebException reach the branch below with
                // its specific message.
                if (e.Error != null)
                    throw e.Error;
                using (XmlReader reader = XmlReader.Create(new StringReader(e.Result)))
                {
                    Settings.ParseSettingsXmlFile(reader);
                }
                CreateLayout();
            }
            catch (WebException exc)
            {
                // UserState is the full settings URI given to DownloadStringAsync, so the alert
                // names the file that failed.
                string strErr = "Could not download the settings file: \n    " + e.UserState.ToString() + "\n";
                if (exc.InnerException is System.NotSupportedException)
                    strErr += "\nPlease ensure that this application is deployed on a web server!";
                else if (exc.InnerException is System.Net.WebException)
                    strErr += "\nPlease ensure that this file exists!";
                else
                    strErr += exc.ToString();

                System.Windows.Browser.HtmlPage.Window.Alert(strErr);
            }
            catch (Exception exc)
            {
                System.Windows.Browser.HtmlPage.Window.Alert("GalleryXml_DownloadStringCompleted:" + exc.ToString());
            }
        }

        protected void CreateLayout()
        {
            if(!String.IsNullOrEmpty(Settings.BackgroundImagePath))
            {
                LayoutRoot.Background = new ImageBrush() { ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(Settings.BackgroundImagePath, UriKind.Relative)), Stretch = Stretch.Fill };
            }
            // NoColor marks an unset color. A shared band color covers both panes; otherwise each
            // pane gets its own color only if one is set.
            if (!Settings.ImageAndThumbBandBackgroundColor.Equals(Settings.NoColor))
            {
                LayoutViewer.Background = new SolidColorBrush(Settings.ImageAndThumbBandBackgroundColor);
            }
            else
            {
                if (!Settings.ImageBackgroundColor.Equals(Settings.NoColor))
                    LayoutPhoto.Background = new SolidColorBrush(Settings.ImageBackgroundColor);
                if (!Settings.ThumbBackgroundColor.Equals(Settings.NoColor))
                    LayoutThumbnails.Background = new SolidColorBrush(Settings.ThumbBackgroundColor);
            }
            // The controls are created once and reused. Both must exist before AdjustLayout will
            // change anything.
            if (_thumbnails == null)
            {
                _thumbnails = new Thumbnails(this);
            }
            if (_photo == null)
                _photo = new Photo(this);
            // Four cells are made but only two hold controls; the empty ones absorb spare space to
            // place the pair. Example: NavPosition Right with HAlign Center gives start 1, photo
            // in column 1 and thumbnails in column 2, with columns 0 and 3 empty. NavPosition Left
            // with HAlign Left gives start 0, thumbnails in column 0 and photo in column 1.
            if (Settings.NavPosition == NavPosition.Right || Settings.NavPosition == NavPosition.Left)
            {
                LayoutViewer.ColumnDefinitions.Add(new ColumnDefinition());
                LayoutViewer.ColumnDefinitions.Add(new ColumnDefinition());
                LayoutViewer.ColumnDefinitions.Add(new ColumnDefinition());
                LayoutViewer.ColumnDefinitions.Add(new ColumnDefinition());
                // Any HAlign other than Left or Center, including Right, maps to start 2, which
                // puts the pair in columns 2 and 3.
                int start = Settings.HAlign == Align.Left ? 0 : Settings.HAlign == Align.Center ? 1 : 2;
                _photoIndex = start + (Settings.NavPosition == NavPosition.Right ? 0 : 1);
                _thumbnailsIndex = start + (Settings.NavPosition == NavPosition.Right ? 1 : 0);
                LayoutPhoto.SetValue(Grid.ColumnProperty, _photoIndex);
                LayoutThumbnails.SetValue(Grid.ColumnProperty, _thumbnailsIndex);
                // In column mode, the vertical alignment is applied to the whole viewer rather
                // than through the grid cells.
                LayoutViewer.VerticalAlignment = Settings.VAlign == Align.Top ? VerticalAlignment.Top : Settings.VAlign == Align.Center ? VerticalAlignment.Center : VerticalAlignment.Bottom;
            }
            else if (Settings.NavPosition == NavPosition.Top || Settings.NavPosition == NavPosition.Bottom)
            {
                LayoutViewer.RowDefinitions.Add(new RowDefinition());
                LayoutViewer.RowDefinitions.Add(new RowDefinition());
                LayoutViewer.RowDefinitions.Add(new RowDefinition());
                LayoutViewer.RowDefinitions.Add(new RowDefinition());
                // Row mode mirrors the column case, with VAlign choosing the start row and HAlign
                // applied to the whole viewer.
                int start = Settings.VAlign == Align.Top ? 0 : Settings.VAlign == Align.Center ? 1 : 2;
                _photoIndex = start + (Settings.NavPosition == NavPosition.Bottom ? 0 : 1);
                _thumbnailsIndex = start + (Settings.NavPosition == NavPosition.Bottom ? 1 : 0);
                LayoutPhoto.SetValue(Grid.RowProperty, _photoIndex);
                LayoutThumbnails.SetValue(Grid.RowProperty, _thumbnailsIndex);
                LayoutViewer.HorizontalAlignment = Settings.HAlign == Align.Left ? HorizontalAlignment.Left : Settings.HAlign == Align.Center ? HorizontalAlignment.Center : HorizontalAlignment.Right;
            }

            //initial layout
            AdjustLayout();

            //only required on first run
            AddThumbnailWindow();
            AddPhotoWindow(false);
        }

        protected void AdjustLayout()
        {
            // Sizes the grid cells from each control's ControlWidth or ControlHeight, compared
            // with the host's current size.
            if (_photo != null && _thumbnails != null && _photoIndex >= 0 && _thumbnailsIndex >= 0)
            {
                if (LayoutViewer.ColumnDefinitions.Count > 0)
                {
                    // When the pair is wider than the host, empty columns become Auto and
                    // collapse, and the photo column takes a star share capped at the photo's
                    // width, so only the photo shrinks. Example: a 600-wide photo plus 300-wide
                    // thumbnails in an 800-wide host leaves the photo column at 500.
                    if (_photo.ControlWidth + _thumbnails.ControlWidth > Application.Current.Host.Content.ActualWidth)
                    {
                        for (int i = 0; i < LayoutViewer.ColumnDefinitions.Count; i++)
                            LayoutViewer.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Auto);
                        LayoutViewer.ColumnDefinitions[_photoIndex].Width = new GridLength(1, GridUnitType.Star);
                        LayoutViewer.ColumnDefinitions[_photoIndex].MaxWidth = _photo.ControlWidth;
                    }
                    else
                    {
                        // When the pair fits, the empty columns share the leftover space equally
                        // as stars around the fixed photo and thumbnail columns. This aligns the
                        // pair as configured.
                        for (int i = 0; i < LayoutViewer.ColumnDefinitions.Count; i++)
                            LayoutViewer.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Star);
                        LayoutViewer.ColumnDefinitions[_photoIndex].Width = new GridLength(_photo.ControlWidth);
                    }
                    LayoutViewer.ColumnDefinitions[_thumbnailsIndex].Width = new GridLength(_thumbnails.ControlWidth);
                }
                else if (LayoutViewer.RowDefinitions.Count > 0)
                {
                    // Row mode follows the same rules, comparing heights with the host's
                    // ActualHeight.
                    if (_photo.ControlHeight + _thumbnails.ControlHeight > Application.Current.Host.Content.ActualHeight)
                    {
                        for (int i = 0; i < LayoutViewer.RowDefinitions.Count; i++)
                            LayoutViewer.RowDefinitions[i].Height = new GridLength(1, GridUnitType.Auto);
                        LayoutViewer.RowDefinitions[_photoIndex].Height = new GridLength(1, GridUnitType.Star);
                        LayoutViewer.RowDefinitions[_photoIndex].MaxHeight = _photo.ControlHeight;
                    }
                    else
                    {
                        for (int i = 0; i < LayoutViewer.RowDefinitions.Count; i++)
                            LayoutViewer.RowDefinitions[i].Height = new GridLength(1, GridUnitType.Star);
                        LayoutViewer.RowDefinitions[_photoIndex].Height = new GridLength(_photo.ControlHeight);                 
                    }
                    LayoutViewer.RowDefinitions[_thumbnailsIndex].Height = new GridLength(_thumbnails.ControlHeight);
                }
            }
            
        }

        /// <summary>
        /// Called from CreateLayout. The handler looks up _photo when it fires, so it also reaches
        /// a Photo created later on resize.
        /// </summary>
        protected void AddThumbnailWindow()
        {
            if (_thumbnails != null)
            {
                LayoutThumbnails.Children.Add(_thumbnails);
                // The initial selection comes from application-level settings, not from the
                // gallery XML.
                _thumbnails.SelectedThumbnailIndex = ((App)Application.Current).Settings.FirstImageIndex;
                _thumbnails.PropertyChanged +=  (sender, e) =>
                {
                    if (_photo != null && e.PropertyName.Equals("SelectedThumbnailIndex"))
						_photo.SelectedPhotoIndex = _thumbnails.SelectedThumbnailIndex;
                };
            }
        }

        /// <summary>
        /// With bCreateWindow, a new Photo replaces the current one and keeps its selected index;
        /// without it, the existing Photo is used and starts at the selected thumbnail, or at index
        /// 0 when none is selected.
        /// </summary>
        protected void AddPhotoWindow(bool bCreateWindow)
        {
            int selectedPhotoIndex = Math.Max(_thumbnails.SelectedThumbnailIndex, 0);
            if (bCreateWindow)
            {
                selectedPhotoIndex = _photo !=null ? _photo.SelectedPhotoIndex : 0;
                _photo = new Photo(this);
            }
            _photo.SelectedPhotoIndex = selectedPhotoIndex;
            LayoutPhoto.Children.Add(_photo);
            // Each new Photo gets its own handler. Casting sender ties the update to the Photo
            // that raised the event.
            _photo.PropertyChanged += (sender, e) =>
                {
                    if (_thumbnails != null && e.PropertyName.Equals("SelectedPhotoIndex"))
                        _thumbnails.SelectedThumbnailIndex = ((Photo)sender).SelectedPhotoIndex;
                };
        }
    }
}

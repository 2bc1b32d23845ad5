/*
 * Holds the gallery's display settings and image list, starting from built-in defaults.
 * ParseSettingsXmlFile reads the attributes of the simpleviewerGallery element and overwrites each
 * setting through SettingsHelper. SettingsHelper keeps the current value when an attribute is
 * missing or cannot be parsed. The method then reads each following image element into a
 * GalleryImageSettings appended to ImagesSettings. The list is appended to and never cleared, so a
 * second parse would add the images again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml;

namespace SimpleViewer_SL.code
{
    /// <summary>
    /// One enum serves both axes; GetAlignWithDefault limits which names each axis accepts.
    /// </summary>
    public enum Align { Left, Top, Right, Bottom, Center };
    public enum NavPosition { Left, Top, Right, Bottom };

    public class GallerySettings
    {
        /// <summary>
        /// Setters are private, so values change only through the constructor and
        /// ParseSettingsXmlFile.
        /// </summary>
        public int MaxImageWidth { get; private set; }
        public int MaxImageHeight { get; private set; }
        public Color TextColor { get; private set; }
        public Color FrameColor { get; private set; }
        public int FrameWidth { get; private set; }
        public int StagePadding { get; private set; }
        public int NavPadding { get; private set; }
        public int ThumbPadding { get; private set; }
        public int ThumbnailColumns { get; private set; }
        public int ThumbnailRows { get; private set; }
        public NavPosition NavPosition { get; private set; }
        public Align VAlign { get; private set; }
        public Align HAlign { get; private set; }
        public string Title { get; private set; }
        public bool EnableRightClickOpen { get; private set; }
        public string BackgroundImagePath { get; private set; }
        public string ImagePath { get; private set; }
        public string ThumbPath { get; private set; }
        public Color ImageAndThumbBandBackgroundColor { get; private set; }
        public Color ImageBackgroundColor { get; private set; }
        public Color ThumbBackgroundColor { get; private set; }

        public List<GalleryImageSettings> ImagesSettings { get; private set; }
        /// <summary>
        /// Fully transparent marker for an unset color. Parsed colors always get alpha 255, so a
        /// color read from the XML never equals it.
        /// </summary>
        public Color NoColor = Color.FromArgb(0, 0, 0, 0);
        
        public GallerySettings()
        {
            MaxImageWidth = 480;
            MaxImageHeight = 480;
            TextColor = Color.FromArgb(255, 255, 255, 255);
            FrameColor = Color.FromArgb(255, 255, 255, 255);
            FrameWidth = 20;
            StagePadding = 40;
            NavPadding = 40;
            ThumbPadding = 8;
            ThumbnailColumns = 3;
            ThumbnailRows = 3;
            NavPosition = NavPosition.Left;
            VAlign = Align.Center;
            HAlign = Align.Center;
            Title = "";
            EnableRightClickOpen = true;
            BackgroundImagePath = string.Empty;
            ImagePath = "images/";
            ThumbPath = "thumbs/";
            // All three background colors begin unset, so Page applies none of them unless the XML
            // supplies one.
            ImageAndThumbBandBackgroundColor = ImageBackgroundColor = ThumbBackgroundColor = NoColor;
            ImagesSettings = new List<GalleryImageSettings>();
        }

        public void ParseSettingsXmlFile(XmlReader reader)
        {
            // Positions the reader on the gallery element, and each GetAttribute call below reads
            // from that element. If the element is absent, GetAttribute returns null and every
            // default stands.
            reader.ReadToFollowing("simpleviewerGallery");
            MaxImageWidth = SettingsHelper.GetAttributeIntWithDefault(reader.GetAttribute("maxImageWidth"), MaxImageWidth);
            MaxImageHeight = SettingsHelper.GetAttributeIntWithDefault(reader.GetAttribute("maxImageHeight"), MaxImageHeight);
            TextColor = SettingsHelper.HexStringToColorWithDefault(reader.GetAttribute("textColor"), TextColor);
            FrameColor = SettingsHelper.HexStringToColorWithDefault(reader.GetAttribute("frameColor"), FrameColor);
            FrameWidth = SettingsHelper.GetAttributeIntWithDefault(reader.GetAttribute("frameWidth"), FrameWidth);
            StagePadding = SettingsHelper.GetAttributeIntWithDefault(reader.GetAttribute("stagePadding"), StagePadding);
            NavPadding = SettingsHelper.GetAttributeIntWithDefault(reader.GetAttribute("navPadding"), NavPadding);
            ThumbPadding = SettingsHelper.GetAttributeIntWithDefault(reader.GetAttribute("thumbPadding"), ThumbPadding);
            ThumbnailColumns = SettingsHelper.GetAttributeIntWithDefault(reader.GetAttribute("thumbnailColumns"), ThumbnailColumns);
            ThumbnailRows = SettingsHelper.GetAttributeIntWithDefault(reader.GetAttribute("thumbnailRows"), ThumbnailRows);
            NavPosition = SettingsHelper.GetNavPositionWithDefault(reader.GetAttribute("navPosition"), NavPosition);
            VAlign = SettingsHelper.GetAlignWithDefault(false, reader.GetAttribute("vAlign"), VAlign);
            // The first argument names the axis being parsed, so hAlign accepts left and right and
            // vAlign accepts bottom.
            HAlign = SettingsHelper.GetAlignWithDefault(true, reader.GetAttribute("hAlign"), HAlign);
            Title = SettingsHelper.GetAttributeStringWithDefault(reader.GetAttribute("title"), Title);
            bool enableRightClickOpen;
            // TryParse accepts only true or false, in any letter case; any other text leaves the
            // current value, which defaults to true.
            if (Boolean.TryParse(reader.GetAttribute("enableRightClickOpen"), out enableRightClickOpen))
                EnableRightClickOpen = enableRightClickOpen;
            BackgroundImagePath = SettingsHelper.GetAttributeStringWithDefault(reader.GetAttribute("backgroundImagePath"), BackgroundImagePath);
            ImagePath = SettingsHelper.GetAttributeStringWithDefault(reader.GetAttribute("imagePath"), ImagePath);
            ThumbPath = SettingsHelper.GetAttributeStringWithDefault(reader.GetAttribute("thumbPath"), ThumbPath);
            ImageAndThumbBandBackgroundColor = SettingsHelper.HexStringToColorWithDefault(reader.GetAttribute("imageAndThumbBandBackgroundColor"), ImageAndThumbBandBackgroundColor);
            ImageBackgroundColor = SettingsHelper.HexStringToColorWithDefault(reader.GetAttribute("imageBackgroundColor"), ImageBackgroundColor);
            ThumbBackgroundColor = SettingsHelper.HexStringToColorWithDefault(reader.GetAttribute("thumbBackgroundColor"), ThumbBackgroundColor);

            // Image elements are found in document order. ReadSubtree confines the name and
            // caption searches to the current image. Disposing the subtree leaves the outer reader
            // at the end of that element, ready for the next search.
            while (reader.ReadToFollowing("image"))
            {
                using (XmlReader imageReader = reader.ReadSubtree())
                {
                    GalleryImageSettings imgSettings = new GalleryImageSettings();
                    imageReader.ReadToFollowing("name");
                    imgSettings.Name = imageReader.ReadElementContentAsString();
                    // After the name the reader may already stand on the caption, which
                    // ReadToFollowing would step past.
                    if (imageReader.IsStartElement("caption") || imageReader.ReadToFollowing("caption"))
                        imgSettings.Caption = imageReader.ReadElementContentAsString();
                    // An image without a caption is still added, with Caption left empty.
                    this.ImagesSettings.Add(imgSettings);
                }
            }
        }

    }
}

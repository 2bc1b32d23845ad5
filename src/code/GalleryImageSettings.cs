/*
 * Holds one gallery image's name and caption, both empty until parsed.
 */
namespace SimpleViewer_SL.code
{
    public class GalleryImageSettings
    {
        public string Name { get; set; }
        public string Caption { get; set; }

        public GalleryImageSettings()
        {
            Name = string.Empty;
            Caption = string.Empty;
        }
    }
}

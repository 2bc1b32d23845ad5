/*
 * Holds the viewer's start-up options with built-in defaults and overrides them from the host's
 * InitParams. For each known key that is present, the raw value is passed to a SettingsHelper
 * conversion together with the current value as a fallback. Absent keys keep their defaults. The
 * private setters mean values change only in the constructor and LoadInitializationParams.
 */
using System.Windows;
using System.Windows.Media;

namespace SimpleViewer_SL.code
{
    // Stores the initialization settings passed in to the Silverlight control
    public class InitializationSettings
    {
        public string XmlDataPath { get; private set; }
        public int FirstImageIndex { get; private set; }
        public string LangOpenImage { get; private set; }
        public string LangAbout { get; private set; }
        public Color PreloaderColor { get; private set; }

        public InitializationSettings()
        {
            // Defaults used when the matching init parameter is absent.
            XmlDataPath = "gallery.xml";
            FirstImageIndex = 0;
            LangOpenImage = "Open Image in New Window";
            LangAbout = "About";
            // Opaque white.
            PreloaderColor = Color.FromArgb(255, 255, 255, 255);
        }

        // Loads parameters passed into the Silverlight control
        public void LoadInitializationParams(StartupEventArgs e)
        {
            string paramValue;

            // Each key is looked up on its own, so any subset may be given, e.g. omitting
            // "firstImageIndex" leaves it at 0.
            if (e.InitParams.TryGetValue("xmlDataPath", out paramValue))
            {
                XmlDataPath = SettingsHelper.GetAttributeStringWithDefault(paramValue, XmlDataPath);
            }

            if (e.InitParams.TryGetValue("firstImageIndex", out paramValue))
            {
                FirstImageIndex = SettingsHelper.GetAttributeIntWithDefault(paramValue, FirstImageIndex);
            }

            if (e.InitParams.TryGetValue("langOpenImage", out paramValue))
            {
                LangOpenImage = SettingsHelper.GetAttributeStringWithDefault(paramValue, LangOpenImage);
            }

            if (e.InitParams.TryGetValue("langAbout", out paramValue))
            {
                LangAbout = SettingsHelper.GetAttributeStringWithDefault(paramValue, LangAbout);
            }

            if (e.InitParams.TryGetValue("preloaderColor", out paramValue))
            {
                // A hex string is converted to a Color, with the current white passed as the
                // fallback.
                PreloaderColor = SettingsHelper.HexStringToColorWithDefault(paramValue, PreloaderColor);
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using StandIn;
using Xunit;

// Application.Current is static: tests that start the app run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleViewer_SL.Tests
{
    // Starts the app through the stand-in plug-in on a gallery written to a temporary folder:
    // images N.png (dawn 640x480, moon 500x500, tower 360x540, again and again), each with the
    // caption "Caption N" except image 1, which has none.
    static class Site
    {
        public static StringWriter Output;

        static string _site;

        // The site of the test before is no longer in use: it goes.
        public static string Write(string attributes, int images)
        {
            if (_site != null)
                Directory.Delete(_site, true);
            var site = _site = Directory.CreateTempSubdirectory("gallery").FullName;
            var pictures = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "pictures")).OrderBy(f => f).ToArray();
            var xml = new StringBuilder("<simpleviewerGallery " + attributes + ">\n");
            foreach (var folder in new[] { "images", "thumbs" })
                Directory.CreateDirectory(Path.Combine(site, folder));
            for (int i = 0; i < images; i++)
            {
                foreach (var folder in new[] { "images", "thumbs" })
                    File.Copy(pictures[i % pictures.Length], Path.Combine(site, folder, i + ".png"));
                xml.Append("  <image><name>" + i + ".png</name>" + (i == 1 ? "" : "<caption>Caption " + i + "</caption>") + "</image>\n");
            }
            File.WriteAllText(Path.Combine(site, "gallery.xml"), xml + "</simpleviewerGallery>");
            return site;
        }

        public static App Start(string attributes = "", int images = 5, string initParams = "", double width = 1024, double height = 768)
        {
            PlugIn.Output = Output = new StringWriter();
            return (App)PlugIn.Start(() => new App(), Write(attributes, images), initParams, width, height);
        }

        public static Page Page => (Page)Application.Current.RootVisual;
        public static Thumbnails Thumbnails => (Thumbnails)PlugIn.Find("Thumbnails");
        public static Photo Photo => (Photo)PlugIn.Find("Photo");
        public static T Find<T>(string path) where T : UIElement => (T)PlugIn.Find(path);
    }
}

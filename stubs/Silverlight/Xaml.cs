// Stand-in for the Silverlight runtime's XAML reader: builds the tree of a .xaml file that the
// app assembly carries as a resource onto the object that InitializeComponent hands in.
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] Namespaces = { "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media.Animation", "System.Windows.Media", "System.Windows" };

        // The locator reads "/Assembly;component/Path.xaml".
        internal static void Load(object component, Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            using (var stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]) ?? throw new ArgumentException("No XAML resource " + resourceLocator))
                Build(XElement.Load(stream), component);
            if (component is FrameworkElement root)
                foreach (var timeline in Below(root).OfType<Timeline>())
                    if (timeline.GetValue(Storyboard.TargetNameProperty) is string name)
                        Storyboard.SetTarget(timeline, (DependencyObject)root.FindName(name));
        }

        static System.Collections.Generic.IEnumerable<DependencyObject> Below(DependencyObject item) =>
            item.Logical.SelectMany(child => Below(child).Prepend(child));

        static Type TypeOf(string name) =>
            Namespaces.Select(ns => typeof(Xaml).Assembly.GetType(ns + "." + name)).FirstOrDefault(t => t != null)
            ?? throw new NotSupportedException("Unknown XAML element " + name);

        static object Build(XElement element, object item = null)
        {
            item ??= Activator.CreateInstance(TypeOf(element.Name.LocalName));
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var name = attribute.Name.LocalName.Split('.');
                if (attribute.Name.Namespace == X)
                {
                    if (name[0] == "Name")
                        ((DependencyObject)item).SetValue(FrameworkElement.NameProperty, attribute.Value);
                }
                else if (name.Length == 2)
                {
                    var dp = (DependencyProperty)TypeOf(name[0]).GetField(name[1] + "Property").GetValue(null);
                    ((DependencyObject)item).SetValue(dp, Convert(attribute.Value, dp.PropertyType));
                }
                else
                {
                    // An unknown element or attribute throws NotSupportedException in this stub,
                    // where Silverlight reports a XamlParseException.
                    var property = item.GetType().GetProperty(name[0]) ?? throw new NotSupportedException("Unknown XAML attribute " + name[0]);
                    property.SetValue(item, Convert(attribute.Value, property.PropertyType));
                }
            }
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName.Split('.');
                if (name.Length == 2)
                {
                    var property = item.GetType().GetProperty(name[1]);
                    foreach (var value in child.Elements())
                        if (property.GetValue(item) is ResourceDictionary resources)
                            resources.Add((string)(value.Attribute(X + "Key") ?? value.Attribute(X + "Name")), Build(value));
                        else
                            property.SetValue(item, Build(value));
                }
                else
                {
                    var content = Build(child);
                    switch (item)
                    {
                        case UserControl control: control.Content = (UIElement)content; break;
                        case Panel panel: panel.Children.Add((UIElement)content); break;
                        case Border border: border.Child = (UIElement)content; break;
                        case Storyboard storyboard: storyboard.Children.Add((Timeline)content); break;
                        default: throw new NotSupportedException(element.Name.LocalName + " takes no content");
                    }
                }
            }
            return item;
        }

        static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Thickness))
            {
                var n = text.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            // Only "Transparent" and hex digits are read in this stub, so a named colour such as
            // Red throws, whereas Silverlight's XAML parser accepts named colours.
            if (type == typeof(Brush))
            {
                // "Transparent" or "#AARRGGBB".
                uint argb = text == "Transparent" ? 0x00FFFFFFu : uint.Parse(text.TrimStart('#'), NumberStyles.HexNumber);
                return new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            }
            if (type == typeof(Duration))
                return new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(PropertyPath))
                return new PropertyPath(text);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}

// Stand-in for the Silverlight runtime's media: colours, brushes, transforms, bitmaps and
// storyboards. It keeps state; it draws nothing. Only the members that the app calls are here.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Threading;

namespace System.Windows.Media
{
    public enum Stretch { Fill }

    public record struct Color(byte A, byte R, byte G, byte B)
    {
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color(a, r, g, b);
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Fill;
    }

    public class GeneralTransform : DependencyObject
    {
        public virtual Point Transform(Point point) => point;
    }

    public class Transform : GeneralTransform
    {
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
        public override Point Transform(Point point) => new Point(point.X + X, point.Y + Y);
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }

        // Pixel size from the file's header: PNG or JPEG.
        internal Size PixelSize()
        {
            var data = WebClient.Read(UriSource);
            if (data.Length > 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                return new Size(data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19], data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23]);
            // JPEG: walk the segments after the start marker to the first start-of-frame one.
            for (int i = 2; data[0] == 0xFF && data[1] == 0xD8 && i + 8 < data.Length; i += 2 + (data[i + 2] << 8 | data[i + 3]))
                if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3)
                    return new Size(data[i + 7] << 8 | data[i + 8], data[i + 5] << 8 | data[i + 6]);
            throw new NotSupportedException("Not a PNG or JPEG picture: " + UriSource);
        }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
    }

    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = new DependencyProperty(typeof(string), null);
        public static readonly DependencyProperty TargetPropertyProperty = new DependencyProperty(typeof(PropertyPath), null);
        static readonly DependencyProperty TargetProperty = new DependencyProperty(typeof(DependencyObject), null);

        // The values that Begin replaced, which Stop puts back.
        readonly List<(object Target, PropertyInfo Property, object Value)> _replaced = new List<(object, PropertyInfo, object)>();

        public List<Timeline> Children { get; } = new List<Timeline>();
        public event EventHandler Completed;

        public static void SetTarget(Timeline timeline, DependencyObject target) => timeline.SetValue(TargetProperty, target);
        public static void SetTargetProperty(Timeline element, PropertyPath path) => element.SetValue(TargetPropertyProperty, path);

        internal override IEnumerable<DependencyObject> Logical => Children;

        // Each animation's target takes its To value at once; Completed follows through the
        // dispatcher.
        public void Begin()
        {
            foreach (var animation in Children.OfType<DoubleAnimation>())
            {
                // Only a target set with SetTarget is found. TargetName is never read here, where
                // Silverlight looks the name up in the name scope.
                var target = animation.GetValue(TargetProperty);
                // The path is matched only as one plain property name on the target. A
                // parenthesised, owner-qualified path finds nothing here and the animation is
                // skipped, where Silverlight resolves it.
                var property = target?.GetType().GetProperty(((PropertyPath)animation.GetValue(TargetPropertyProperty))?.Path ?? "");
                if (property == null || animation.To == null)
                    continue;
                if (!_replaced.Any(r => r.Target == target && r.Property == property))
                    _replaced.Add((target, property, property.GetValue(target)));
                property.SetValue(target, animation.To.Value);
            }
            Dispatcher.Post(() => Completed?.Invoke(this, EventArgs.Empty));
        }

        public void Stop()
        {
            foreach (var (target, property, value) in _replaced)
                property.SetValue(target, value);
            _replaced.Clear();
        }
    }
}

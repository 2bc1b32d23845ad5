// Stand-in for the Silverlight runtime's controls, panels and shapes. It keeps state and
// raises events; it draws nothing. Only the members that the app calls are here.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement _owner;

        internal UIElementCollection(UIElement owner) { _owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            // Silverlight throws when the element already has a parent. Here the element is taken
            // over without a check, and any collection it was in still lists it.
            item.Parent = _owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }

    public class UserControl : FrameworkElement
    {
        UIElement _content;

        public UIElement Content { get => _content; set => _content = Adopt(this, _content, value); }

        internal override IEnumerable<UIElement> Visual => _content == null ? base.Visual : new[] { _content };

        // Makes the new single child this element's own and lets the old one go.
        internal static UIElement Adopt(UIElement owner, UIElement old, UIElement child)
        {
            if (old != null)
                old.Parent = null;
            if (child != null)
                child.Parent = owner;
            return child;
        }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> Visual => Children;
    }

    public class Canvas : Panel
    {
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
        public double MaxHeight { get; set; } = double.PositiveInfinity;
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
        public double MaxWidth { get; set; } = double.PositiveInfinity;
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = new DependencyProperty(typeof(int), 0);
        public static readonly DependencyProperty ColumnProperty = new DependencyProperty(typeof(int), 0);

        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        internal double[] ColumnWidths => Share(ColumnDefinitions.Select(d => (d.Width, d.MaxWidth)).ToList(), RenderSize.Width);
        internal double[] RowHeights => Share(RowDefinitions.Select(d => (d.Height, d.MaxHeight)).ToList(), RenderSize.Height);

        internal Rect Cell(UIElement child)
        {
            double[] widths = ColumnWidths, heights = RowHeights;
            int column = Math.Min((int)child.GetValue(ColumnProperty), widths.Length - 1);
            int row = Math.Min((int)child.GetValue(RowProperty), heights.Length - 1);
            return new Rect(widths.Take(column).Sum(), heights.Take(row).Sum(), widths[column], heights[row]);
        }

        // Pixel lengths first, then the stars share what is left, each held under its maximum.
        // Auto cells hold nothing in this app, so they take no room.
        static double[] Share(List<(GridLength Length, double Max)> definitions, double total)
        {
            if (definitions.Count == 0)
                return new[] { total };
            var sizes = new double[definitions.Count];
            double stars = definitions.Where(d => d.Length.GridUnitType == GridUnitType.Star).Sum(d => d.Length.Value);
            double left = total - definitions.Where(d => d.Length.GridUnitType == GridUnitType.Pixel).Sum(d => Math.Min(d.Length.Value, d.Max));
            for (int i = 0; i < sizes.Length; i++)
            {
                var (length, max) = definitions[i];
                sizes[i] = length.GridUnitType == GridUnitType.Pixel ? Math.Min(length.Value, max)
                    : length.GridUnitType == GridUnitType.Star ? Math.Min(Math.Max(left, 0) * length.Value / stars, max) : 0;
            }
            return sizes;
        }
    }

    public class Border : FrameworkElement
    {
        UIElement _child;

        public UIElement Child { get => _child; set => _child = UserControl.Adopt(this, _child, value); }
        public Thickness BorderThickness { get; set; }
        public Brush BorderBrush { get; set; }
        internal override IEnumerable<UIElement> Visual => _child == null ? base.Visual : new[] { _child };
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
        public double FontSize { get; set; } = 11;
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
    }

    public class Image : FrameworkElement
    {
        ImageSource _source;
        Size _pictureSize = new Size(0, 0);

        // A BitmapImage loads through the dispatcher; then SizeChanged comes from 0x0 to the
        // picture's pixel size fitted inside MaxWidth and MaxHeight. A picture that cannot be read
        // leaves the image empty.
        public ImageSource Source
        {
            get => _source;
            set
            {
                _source = value;
                if (value is BitmapImage bitmap)
                    Dispatcher.Post(() =>
                    {
                        Size pixels;
                        // A picture that cannot be read raises nothing here, where Silverlight's
                        // Image raises ImageFailed.
                        try { pixels = bitmap.PixelSize(); }
                        catch (Exception) { return; }
                        double scale = Math.Min(1, Math.Min(MaxWidth / pixels.Width, MaxHeight / pixels.Height));
                        _pictureSize = new Size(pixels.Width * scale, pixels.Height * scale);
                        OnSizeChanged(new Size(0, 0), _pictureSize);
                    });
            }
        }

        internal override Size OwnSize => new Size(double.IsNaN(Width) ? _pictureSize.Width : Width, double.IsNaN(Height) ? _pictureSize.Height : Height);
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
    }

    /// <summary>
    /// Data is a plain string in this stub, where Silverlight's Path.Data is a Geometry that the
    /// markup is parsed into.
    /// </summary>
    public class Path : Shape
    {
        // The path markup as written; the stand-in draws nothing.
        public string Data { get; set; }
    }

    public class Rectangle : Shape
    {
    }
}

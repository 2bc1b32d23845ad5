// Stand-in for the Silverlight runtime's System.Windows core: application, properties, elements,
// the plain size pass and input events. It keeps state and raises events; it draws nothing. Only
// the members that the app calls are here.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { Wrap, NoWrap }
    public enum GridUnitType { Auto, Pixel, Star }

    public record struct Point(double X, double Y);
    public record struct Size(double Width, double Height);

    public record struct Rect(double X, double Y, double Width, double Height)
    {
        public bool Contains(Point point) =>
            point.X >= X && point.X <= X + Width && point.Y >= Y && point.Y <= Y + Height;
    }

    public record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
    }

    public record struct GridLength(double Value, GridUnitType GridUnitType)
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
    }

    public record struct Duration(TimeSpan TimeSpan)
    {
        public static implicit operator Duration(TimeSpan timeSpan) => new Duration(timeSpan);
    }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; }
    }

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class SizeChangedEventArgs : EventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize) { PreviousSize = previousSize; NewSize = newSize; }
        public Size PreviousSize { get; }
        public Size NewSize { get; }
    }

    public class Content
    {
        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }
    }

    public class SilverlightHost
    {
        public Uri Source { get; internal set; }
        public Content Content { get; } = new Content();
    }

    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }
        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) => Xaml.Load(component, resourceLocator);

        internal void OnStartup(StartupEventArgs e) => Startup?.Invoke(this, e);
        internal void OnExit() => Exit?.Invoke(this, EventArgs.Empty);

        internal bool OnUnhandledException(Exception ex)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }
    }

    public class DependencyProperty
    {
        internal DependencyProperty(Type propertyType, object defaultValue) { PropertyType = propertyType; DefaultValue = defaultValue; }
        internal Type PropertyType { get; }
        internal object DefaultValue { get; }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp) => _values.TryGetValue(dp, out var value) ? value : dp.DefaultValue;
        /// <summary>
        /// Any value is stored without a check against PropertyType, where Silverlight rejects a
        /// value of the wrong type.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value) => _values[dp] = value;
        internal bool IsSet(DependencyProperty dp) => _values.ContainsKey(dp);

        // What FindName searches below this object: content, resources, transforms, timelines.
        internal virtual IEnumerable<DependencyObject> Logical => Enumerable.Empty<DependencyObject>();
    }

    public class UIElement : DependencyObject
    {
        internal UIElement Parent;

        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseLeave;
        public event KeyEventHandler KeyDown;

        // The plain size pass: explicit size, else a loaded picture's size, else the grid cell,
        // else the parent's size; the root visual has the plug-in's size.
        public Size RenderSize
        {
            get
            {
                var element = this as FrameworkElement;
                var own = element == null ? new Size(double.NaN, double.NaN) : element.OwnSize;
                if (!double.IsNaN(own.Width) && !double.IsNaN(own.Height))
                    return own;
                var content = Application.Current.Host.Content;
                // Margin, border thickness, MaxWidth, MaxHeight and the alignments take nothing
                // off this room, apart from an Image's picture fit. Silverlight's layout subtracts
                // margins and borders, clamps to the maximums and sizes a non-stretched element to
                // its content.
                var room = Application.Current.RootVisual == this ? new Size(content.ActualWidth, content.ActualHeight)
                    : Parent is Grid grid ? new Size(grid.Cell(this).Width, grid.Cell(this).Height)
                    : Parent?.RenderSize ?? new Size(0, 0);
                return new Size(double.IsNaN(own.Width) ? room.Width : own.Width, double.IsNaN(own.Height) ? room.Height : own.Height);
            }
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Point from = Origin(), to = visual.Origin();
            return new TranslateTransform { X = from.X - to.X, Y = from.Y - to.Y };
        }

        // Top left corner in the root visual's coordinates: grid cell, border, margin, translation.
        internal Point Origin()
        {
            if (Parent == null)
                return new Point(0, 0);
            var at = Parent.Origin();
            if (Parent is Grid grid)
                at = new Point(at.X + grid.Cell(this).X, at.Y + grid.Cell(this).Y);
            if (Parent is Border border)
                at = new Point(at.X + border.BorderThickness.Left, at.Y + border.BorderThickness.Top);
            if (this is FrameworkElement element)
                at = new Point(at.X + element.Margin.Left, at.Y + element.Margin.Top);
            if (RenderTransform is TranslateTransform shift)
                at = new Point(at.X + shift.X, at.Y + shift.Y);
            return at;
        }

        // What the element holds on screen: content, children, child.
        internal virtual IEnumerable<UIElement> Visual => Enumerable.Empty<UIElement>();

        internal override IEnumerable<DependencyObject> Logical =>
            RenderTransform == null ? Visual : Visual.Append<DependencyObject>(RenderTransform);

        internal IEnumerable<UIElement> Ancestry()
        {
            for (var element = this; element != null; element = element.Parent)
                yield return element;
        }

        internal void RaiseMouseLeftButtonDown(Point at)
        {
            var e = new MouseButtonEventArgs(at);
            // The args carry no Handled flag, so every ancestor's handler always runs, where
            // Silverlight's bubbling stops at a handler that sets Handled.
            foreach (var element in Ancestry())
                element.MouseLeftButtonDown?.Invoke(element, e);
        }

        internal void RaiseMouseLeftButtonUp(Point at)
        {
            var e = new MouseButtonEventArgs(at);
            foreach (var element in Ancestry())
                element.MouseLeftButtonUp?.Invoke(element, e);
        }

        internal void RaiseMouseMove(Point at)
        {
            var e = new MouseEventArgs(at);
            foreach (var element in Ancestry())
                element.MouseMove?.Invoke(element, e);
        }

        internal void RaiseMouseLeave(Point at) => MouseLeave?.Invoke(this, new MouseEventArgs(at));

        internal void RaiseKeyDown(Key key)
        {
            var e = new KeyEventArgs { Key = key };
            // As with the mouse buttons, no Handled flag stops the bubble here, where
            // Silverlight's KeyEventArgs has one.
            foreach (var element in Ancestry())
                element.KeyDown?.Invoke(element, e);
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty NameProperty = new DependencyProperty(typeof(string), null);

        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        /// <summary>
        /// ActualWidth and ActualHeight are worked out afresh on every read, so they change before
        /// any SizeChanged is raised. Silverlight's keep the last layout pass's values and are 0
        /// before the first pass.
        /// </summary>
        public double ActualWidth => RenderSize.Width;
        public double ActualHeight => RenderSize.Height;
        public event SizeChangedEventHandler SizeChanged;

        internal virtual Size OwnSize => new Size(Width, Height);

        internal void OnSizeChanged(Size previousSize, Size newSize) =>
            SizeChanged?.Invoke(this, new SizeChangedEventArgs(previousSize, newSize));

        internal override IEnumerable<DependencyObject> Logical => base.Logical.Concat(Resources.Values.OfType<DependencyObject>());

        public object FindName(string name) => Find(this, name, this);

        // Another UserControl's names are its own: the search does not enter it.
        static DependencyObject Find(DependencyObject item, string name, DependencyObject scope)
        {
            if ((string)item.GetValue(NameProperty) == name)
                return item;
            if (item != scope && item is UserControl)
                return null;
            return item.Logical.Select(child => Find(child, name, scope)).FirstOrDefault(found => found != null);
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }
}

namespace System.Windows.Input
{
    public enum Key { Left, Up, Right, Down, Home, End }
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class KeyEventArgs : EventArgs
    {
        public Key Key { get; internal set; }
    }

    public class MouseEventArgs : EventArgs
    {
        readonly Point _at;

        internal MouseEventArgs(Point at) { _at = at; }

        public Point GetPosition(UIElement relativeTo)
        {
            // A null relativeTo throws here, where Silverlight gives the position relative to the
            // plug-in's content.
            var origin = relativeTo.Origin();
            return new Point(_at.X - origin.X, _at.Y - origin.Y);
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs(Point at) : base(at) { }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public class HtmlWindow
    {
        /// <summary>
        /// The text goes to PlugIn.Output and the call returns at once, where Silverlight shows a
        /// modal browser alert.
        /// </summary>
        public void Alert(string alertText) => StandIn.PlugIn.Output.WriteLine("alert: " + alertText);
    }
}

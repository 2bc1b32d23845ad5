// Stand-in for the browser plug-in's part: it creates the application, hands it the initParams,
// gives the root visual its size, pumps the dispatcher, delivers keys and mouse events, and
// prints the element tree as text in place of drawing it. The start program and the tests use it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace StandIn
{
    public static class PlugIn
    {
        public static TextWriter Output { get; set; } = Console.Out;

        static UIElement Root => Application.Current.RootVisual;

        // SITE is the folder the app is served from; INITPARAMS reads "key=value,key=value".
        public static Application Start(Func<Application> create, string site, string initParams, double width, double height)
        {
            Dispatcher.Reset();
            var app = create();
            // Silverlight's Host.Source is the address the page loaded the .xap from; here it is a
            // file path in the site folder, named after the app's assembly with ".xap" added.
            app.Host.Source = new Uri(Path.Combine(Path.GetFullPath(site), app.GetType().Assembly.GetName().Name + ".xap"));
            var parameters = (initParams ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1] : "");
            Dispatcher.Run(() => app.OnStartup(new StartupEventArgs { InitParams = parameters }));
            Resize(width, height);
            Dispatcher.Pump();
            return app;
        }

        // The root visual gets SizeChanged, the first time included.
        public static void Resize(double width, double height)
        {
            var content = Application.Current.Host.Content;
            var previous = new Size(content.ActualWidth, content.ActualHeight);
            content.ActualWidth = width;
            content.ActualHeight = height;
            Dispatcher.Run(() => (Root as FrameworkElement)?.OnSizeChanged(previous, new Size(width, height)));
        }

        /// <summary>
        /// The application's exit runs only when the host calls this. Silverlight raises Exit
        /// itself as the plug-in unloads.
        /// </summary>
        public static void Exit() => Application.Current.OnExit();

        // Steps split by '/', each matching a Name or a class name, depth first below the last.
        public static UIElement Find(string path)
        {
            IEnumerable<UIElement> below = new[] { Root };
            UIElement found = null;
            foreach (var step in path.Split('/'))
            {
                if ((found = Search(below, step)) == null)
                    return null;
                below = found.Visual;
            }
            return found;
        }

        static UIElement Search(IEnumerable<UIElement> elements, string step)
        {
            foreach (var element in elements)
                if ((element as FrameworkElement)?.Name == step || element.GetType().Name == step)
                    return element;
                else if (Search(element.Visual, step) is UIElement found)
                    return found;
            return null;
        }

        // One command a line (see README.md); the dispatcher is pumped after each.
        public static void Command(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            double Number(int i, double otherwise) => words.Length > i ? double.Parse(words[i], CultureInfo.InvariantCulture) : otherwise;
            try
            {
                var element = words[0] is "click" or "move" or "leave" && words.Length > 1 ? Find(words[1]) : null;
                Point At() { var origin = element.Origin(); return new Point(origin.X + Number(2, 1), origin.Y + Number(3, 1)); }
                switch (words[0])
                {
                    case "key" when words.Length == 2 && Enum.TryParse<Key>(words[1], out var key):
                        Dispatcher.Run(() => Root.RaiseKeyDown(key));
                        break;
                    case "click" when element != null:
                        var at = At();
                        Dispatcher.Run(() => element.RaiseMouseLeftButtonDown(at));
                        Dispatcher.Run(() => element.RaiseMouseLeftButtonUp(at));
                        break;
                    case "move" when element != null && words.Length == 4:
                        Dispatcher.Run(() => element.RaiseMouseMove(At()));
                        break;
                    case "leave" when element != null:
                        Dispatcher.Run(() => element.RaiseMouseLeave(At()));
                        break;
                    case "resize" when words.Length == 3:
                        Resize(Number(1, 0), Number(2, 0));
                        break;
                    case "show":
                        Output.Write(Show());
                        break;
                    case "key" or "click" or "move" or "leave" or "resize":
                        Output.WriteLine("nothing matches: " + line);
                        break;
                    default:
                        Output.WriteLine("unknown command: " + line);
                        break;
                }
            }
            catch (FormatException)
            {
                Output.WriteLine("not a number in: " + line);
            }
            Dispatcher.Pump();
        }

        // The element tree, one element a line, indented by depth.
        public static string Show()
        {
            var text = new StringBuilder();
            void Write(UIElement element, int depth)
            {
                var size = element.RenderSize;
                text.Append(' ', depth * 2).Append(element.GetType().Name);
                if (!string.IsNullOrEmpty((element as FrameworkElement)?.Name))
                    text.Append(' ').Append(((FrameworkElement)element).Name);
                if (element.IsSet(Grid.RowProperty))
                    text.Append(" row=").Append(element.GetValue(Grid.RowProperty));
                if (element.IsSet(Grid.ColumnProperty))
                    text.Append(" column=").Append(element.GetValue(Grid.ColumnProperty));
                text.Append(' ').Append(Format(size.Width)).Append('x').Append(Format(size.Height));
                if (element.Opacity != 1)
                    text.Append(" opacity=").Append(Format(element.Opacity));
                if (element is TextBlock block)
                    text.Append(" \"").Append(block.Text).Append('"');
                if (element is Image image && image.Source is BitmapImage bitmap)
                    text.Append(" source=").Append(bitmap.UriSource);
                if (element is Panel panel && panel.Background is SolidColorBrush brush)
                    text.Append(" background=").Append(brush.Color);
                if (element is Panel picture && picture.Background is ImageBrush { ImageSource: BitmapImage backdrop })
                    text.Append(" background=").Append(backdrop.UriSource);
                if (element.RenderTransform is TranslateTransform shift && (shift.X != 0 || shift.Y != 0))
                    text.Append(" translate=").Append(Format(shift.X)).Append(',').Append(Format(shift.Y));
                if (element is Grid grid && grid.ColumnDefinitions.Count > 0)
                    text.Append(" columns=").Append(string.Join(",", grid.ColumnWidths.Select(Format)));
                if (element is Grid rows && rows.RowDefinitions.Count > 0)
                    text.Append(" rows=").Append(string.Join(",", rows.RowHeights.Select(Format)));
                text.AppendLine();
                foreach (var child in element.Visual)
                    Write(child, depth + 1);
            }
            if (Root != null)
                Write(Root, 0);
            return text.ToString();
        }

        static string Format(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}

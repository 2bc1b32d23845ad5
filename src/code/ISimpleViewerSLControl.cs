/*
 * Exposes a control's width and height for layout sizing.
 */
using System.Windows;

namespace SimpleViewer_SL.code
{
    public interface ISimpleViewerSLControl
    {
        double ControlWidth { get; }
        double ControlHeight { get; }
    }
}

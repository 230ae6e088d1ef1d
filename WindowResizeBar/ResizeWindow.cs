using System;
using System.Windows;

namespace WindowResizeBar
{
    /// <summary>
    /// Window geometry as it is saved: position and size of the normal (not maximized) window.
    /// </summary>
    public static class ResizeWindow
    {
        public static Rect GetWindowCoordinates(Window window)
        {
            // A maximized or minimized window keeps its normal bounds in RestoreBounds
            if (window.WindowState != WindowState.Normal && !window.RestoreBounds.IsEmpty) return window.RestoreBounds;

            double width = double.IsNaN(window.Width) ? window.ActualWidth : window.Width;
            double height = double.IsNaN(window.Height) ? window.ActualHeight : window.Height;
            return new Rect(window.Left, window.Top, width, height);
        }
    }
}

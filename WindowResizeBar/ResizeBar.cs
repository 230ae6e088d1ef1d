using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WindowResizeBar
{
    /// <summary>
    /// Lies over the whole window (it catches the mouse only on its edges and its top strip). For a
    /// window without the system frame it moves the window (top strip, double click maximizes or
    /// restores) and, in MyNoFrame, resizes it by its edges and corners. It also sets the frame style
    /// and saves and restores the window's position and size.
    /// </summary>
    public class ResizeBar : UserControl
    {
        // PumpingSchedule and DataViewer name the same three styles differently, so each value has
        // both names; the number is the WindowFrameStyle setting of the programs.
        public enum WindowFrameStyle
        {
            DefaultFrame = 0, CustomNoBorder = DefaultFrame,      // the Windows frame; the bar is hidden
            WindowsNoFrame = 1, SolidBorder = WindowsNoFrame,     // no caption, Windows' thin resize border; the bar moves
            MyNoFrame = 2, PopupBorder = MyNoFrame                // no system frame; the bar draws a thin border, moves and resizes
        }

        private const double EDGE = 5;
        private const double MOVESTRIP = 6;
        private const double MINSIZE = 100;

        private readonly Grid gdEdges = new Grid();
        private readonly Border brFrame = new Border { BorderBrush = Brushes.Gray, IsHitTestVisible = false };
        private Point startPoint;
        private Rect startRect;

        public ResizeBar()
        {
            gdEdges.RowDefinitions.Add(new RowDefinition { Height = new GridLength(EDGE) });
            gdEdges.RowDefinitions.Add(new RowDefinition());
            gdEdges.RowDefinitions.Add(new RowDefinition { Height = new GridLength(EDGE) });
            gdEdges.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(EDGE) });
            gdEdges.ColumnDefinitions.Add(new ColumnDefinition());
            gdEdges.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(EDGE) });

            // One transparent border per edge and corner; its tag names the sides it moves
            AddEdge("TL", 0, 0, Cursors.SizeNWSE);
            AddEdge("T", 0, 1, Cursors.SizeNS);
            AddEdge("TR", 0, 2, Cursors.SizeNESW);
            AddEdge("L", 1, 0, Cursors.SizeWE);
            AddEdge("R", 1, 2, Cursors.SizeWE);
            AddEdge("BL", 2, 0, Cursors.SizeNESW);
            AddEdge("B", 2, 1, Cursors.SizeNS);
            AddEdge("BR", 2, 2, Cursors.SizeNWSE);

            Border brMove = new Border { Height = MOVESTRIP, VerticalAlignment = VerticalAlignment.Top, Background = Brushes.Transparent, Cursor = Cursors.SizeAll };
            brMove.MouseLeftButtonDown += MoveStrip_MouseLeftButtonDown;

            Grid gdAll = new Grid();
            gdAll.Children.Add(brFrame);
            gdAll.Children.Add(gdEdges);
            gdAll.Children.Add(new Border { Margin = new Thickness(EDGE, EDGE, EDGE, 0), VerticalAlignment = VerticalAlignment.Top, Child = brMove });
            Content = gdAll;
            Visibility = Visibility.Collapsed;
        }

        private void AddEdge(string sides, int row, int column, Cursor cursor)
        {
            Border edge = new Border { Tag = sides, Background = Brushes.Transparent, Cursor = cursor };
            Grid.SetRow(edge, row);
            Grid.SetColumn(edge, column);
            edge.MouseLeftButtonDown += Edge_MouseLeftButtonDown;
            edge.MouseMove += Edge_MouseMove;
            edge.MouseLeftButtonUp += (s, e) => ((UIElement)s).ReleaseMouseCapture();
            gdEdges.Children.Add(edge);
        }

        public void ChangeWindowsFrameStyle(Window window, WindowFrameStyle style)
        {
            if (style == WindowFrameStyle.DefaultFrame)
            {
                window.WindowStyle = WindowStyle.SingleBorderWindow;
                window.ResizeMode = ResizeMode.CanResize;
                Visibility = Visibility.Collapsed;
                return;
            }

            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = style == WindowFrameStyle.WindowsNoFrame ? ResizeMode.CanResize : ResizeMode.NoResize;
            gdEdges.Visibility = style == WindowFrameStyle.MyNoFrame ? Visibility.Visible : Visibility.Collapsed;
            brFrame.BorderThickness = new Thickness(style == WindowFrameStyle.MyNoFrame ? 1 : 0);
            Visibility = Visibility.Visible;
        }

        public void GetWindowParameters(Window window, out double x, out double y, out double width, out double height)
        {
            Rect r = ResizeWindow.GetWindowCoordinates(window);
            x = r.Left;
            y = r.Top;
            width = r.Width;
            height = r.Height;
        }

        /// <summary>
        /// Restores saved geometry. A size of 0 (nothing saved yet) keeps the window's own size; a
        /// position that lies off every screen (e.g. a monitor since removed) keeps its own place.
        /// </summary>
        public void LoadWindowParameters(Window window, double x, double y, double width, double height)
        {
            if (width > 0 && height > 0)
            {
                window.Width = width;
                window.Height = height;
            }
            else
            {
                width = window.Width;
                height = window.Height;
            }

            Rect screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            if (double.IsNaN(width) || double.IsNaN(height) || !screen.IntersectsWith(new Rect(x, y, width, height))) return;

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = x;
            window.Top = y;
        }

        private void MoveStrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window == null) return;

            if (e.ClickCount == 2)
                window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            else if (window.WindowState == WindowState.Normal)
                window.DragMove();
        }

        private void Edge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window == null || window.WindowState != WindowState.Normal) return;

            startPoint = ScreenPoint(window);
            startRect = new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
            ((UIElement)sender).CaptureMouse();
            e.Handled = true;
        }

        private void Edge_MouseMove(object sender, MouseEventArgs e)
        {
            UIElement edge = (UIElement)sender;
            Window window = Window.GetWindow(this);
            if (!edge.IsMouseCaptured || window == null) return;

            string sides = (string)((FrameworkElement)sender).Tag;
            Vector d = ScreenPoint(window) - startPoint;
            double minWidth = Math.Max(window.MinWidth, MINSIZE);
            double minHeight = Math.Max(window.MinHeight, MINSIZE);

            // The left and top edges move the window's corner and keep its opposite side in place
            if (sides.Contains("L"))
            {
                double width = Math.Max(minWidth, startRect.Width - d.X);
                window.Left = startRect.Right - width;
                window.Width = width;
            }
            if (sides.Contains("R")) window.Width = Math.Max(minWidth, startRect.Width + d.X);
            if (sides.Contains("T"))
            {
                double height = Math.Max(minHeight, startRect.Height - d.Y);
                window.Top = startRect.Bottom - height;
                window.Height = height;
            }
            if (sides.Contains("B")) window.Height = Math.Max(minHeight, startRect.Height + d.Y);
        }

        // Mouse position on the screen in the window's device-independent units
        private static Point ScreenPoint(Window window)
        {
            Point p = window.PointToScreen(Mouse.GetPosition(window));
            PresentationSource source = PresentationSource.FromVisual(window);
            return source != null ? source.CompositionTarget.TransformFromDevice.Transform(p) : p;
        }
    }
}

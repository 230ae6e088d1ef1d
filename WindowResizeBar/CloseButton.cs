using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WindowResizeBar
{
    /// <summary>
    /// Close button of a window without the system frame, for the top right corner. Hidden with
    /// fade-in it stays invisible until the mouse comes over it, then fades in (and out on leaving).
    /// </summary>
    public class CloseButton : UserControl
    {
        private bool fadeIn = false;

        public CloseButton()
        {
            Button btnClose = new Button { Content = "✕", Width = 32, Height = 24, FontSize = 14, Foreground = Brushes.White, Background = Brushes.Firebrick, BorderThickness = new Thickness(0), Focusable = false };
            btnClose.Click += (s, e) => Window.GetWindow(this)?.Close();
            Content = btnClose;

            MouseEnter += (s, e) => { if (fadeIn) Fade(1, 0.2); };
            MouseLeave += (s, e) => { if (fadeIn) Fade(0, 0.5); };
        }

        public void ShowCloseButton()
        {
            BeginAnimation(OpacityProperty, null);
            Opacity = 1;
        }

        public void HideCloseButton(bool fadeInAnimation)
        {
            fadeIn = fadeInAnimation;
            if (fadeInAnimation && !IsMouseOver) Fade(0, 1.5);
            else if (!fadeInAnimation)
            {
                BeginAnimation(OpacityProperty, null);
                Opacity = 0;
            }
        }

        private void Fade(double to, double seconds)
        {
            BeginAnimation(OpacityProperty, new DoubleAnimation(to, TimeSpan.FromSeconds(seconds)));
        }
    }
}

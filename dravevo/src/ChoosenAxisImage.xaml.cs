/*
 * Shows which axis is selected as a row of rectangles in one of three layouts, each held in its
 * own stack panel. RefreshView makes the panel for the given mode visible and collapses the other
 * two. It then reads each rectangle's Tag in that panel as an axis number, hides rectangles above
 * the axis count, and marks the chosen axis in black and the others in gray.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;

namespace dravevo
{
    /// <summary>
    /// Liefert Anzeige der Achsenplatzierung.
    /// </summary>
    public partial class ChoosenAxisImage : UserControl
    {
        //----------------------------------------------------------------------
        /// <summary>
        /// Liste der Achsenplatzierungen.
        /// </summary>
        public enum AxesPlacementMode
        {
            allLeft,     //Alle Achsen auf der linken Seite
            allRight,    //Alle Achsen auf der rechten Seite
            leftAndRight //Sowohl links als auch rechts Achsen
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public ChoosenAxisImage()
        {
            InitializeComponent();
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Erweiterte Konstruktor.
        /// </summary>
        /// <param name="numberOfAxes">Anzahl der Achsen.</param>
        /// <param name="choosenAxis">Gewählte Achse.</param>
        /// <param name="mode">Achsenplatzierung.</param>
        public ChoosenAxisImage(int numberOfAxes, int choosenAxis, AxesPlacementMode mode)
        {
            InitializeComponent();

            // The panels come from the XAML, so this call must follow InitializeComponent.
            RefreshView(numberOfAxes, choosenAxis, mode);
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Aktualisiert die Anzeige.
        /// </summary>
        /// <param name="numberOfAxes">Anzahl der Achsen.</param>
        /// <param name="mode">Achsenplatzierung.</param>
        /// <param name="choosenAxis">Gewählte Achse.</param>
        public void RefreshView(int numberOfAxes, int choosenAxis, AxesPlacementMode mode)
        {
            // Stays null for a mode value outside the three enum members, and then no rectangle is
            // touched.
            StackPanel spTemp = null;
            if (mode == AxesPlacementMode.allLeft)
            {
                spAllLeft.Visibility = Visibility.Visible;
                spAllRight.Visibility = Visibility.Collapsed;
                spLeftAndRight.Visibility = Visibility.Collapsed;
                spTemp = spAllLeft;
            }
            if (mode == AxesPlacementMode.allRight)
            {
                spAllLeft.Visibility = Visibility.Collapsed;
                spAllRight.Visibility = Visibility.Visible;
                spLeftAndRight.Visibility = Visibility.Collapsed;
                spTemp = spAllRight;
            }
            if (mode == AxesPlacementMode.leftAndRight)
            {
                spAllLeft.Visibility = Visibility.Collapsed;
                spAllRight.Visibility = Visibility.Collapsed;
                spLeftAndRight.Visibility = Visibility.Visible;
                spTemp = spLeftAndRight;
            }

            if (spTemp != null)
            {
                foreach (var child in spTemp.Children)
                {
                    // Every child is treated as a rectangle whose Tag holds its axis number; a
                    // missing Tag converts to 0.
                    Rectangle rctTemp = child as Rectangle;
                    int iNumber = Convert.ToInt32(rctTemp.Tag);
                    // With numberOfAxes 3 and Tags 1 to 6, rectangles 1 to 3 stay visible and 4 to
                    // 6 collapse; Tag 0 stays visible for any non-negative count.
                    if (iNumber <= numberOfAxes)
                    {
                        rctTemp.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        rctTemp.Visibility = Visibility.Collapsed;
                    }
                    // Tag 0 marks an element that is not an axis, so it is always drawn black and
                    // its width is left as set in the XAML.
                    if (iNumber != 0)
                    {
                        if (iNumber == choosenAxis)
                        {
                            rctTemp.Stroke = Brushes.Black;
                            rctTemp.Width = 2;
                        }
                        else
                        {
                            // Every numbered axis other than the chosen one gets this light gray
                            // stroke, so only the chosen axis stands out in black.
                            rctTemp.Stroke = new SolidColorBrush(Color.FromRgb(184, 184, 184));
                            rctTemp.Width = 2;
                        }
                    }
                    else
                    {
                        rctTemp.Stroke = Brushes.Black;
                    }
                }
            }
        }
    }
}

using System.Windows.Media;

namespace DataViewer
{
    /// <summary>
    /// DataViewer's defaults. Arrays are indexed by the colour theme of MyStyles.SetResource(int):
    /// 0 dark, 1 gray, 2 blue, 3 white (print view).
    /// </summary>
    class MyGlobals
    {
        public static int DefaultColorTheme = 1;
        public static int defaultTitleFontSize = 20;
        public static string defaultSettingsFile = "dv.cfg";

        // digital view
        public static bool defaultShowLabels = true;
        public static int defaultLabelsFontSize = 14;
        public static Color[] defaultLabelsColor = { Colors.White, Colors.Black, Colors.White, Colors.Black };
        public static Color defaultValueBoxBackgroundColor = Color.FromArgb(255, 0, 122, 204);

        // chart view
        public static Color[] defaultGraphBorderColor = { Colors.Gray, Colors.Black, Colors.LightGray, Colors.Black };
        public static Color[] defaultZoomRectColor = { Colors.Yellow, Colors.Blue, Colors.Yellow, Colors.Blue };
        public static Color[] defaultGridsColor = { Color.FromArgb(255, 70, 70, 70), Color.FromArgb(255, 190, 190, 190), Color.FromArgb(255, 60, 90, 130), Color.FromArgb(255, 220, 220, 220) };
    }
}

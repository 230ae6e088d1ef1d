/*
 * Static defaults for the application: color theme 1, which MyStyles maps to GrayStyle, title and
 * frame settings, and three settings file names.
 */
namespace WellboreView3D
{
    class MyGlobals
    {
        public MyGlobals() { }

        public static int DefaultColorTheme = 1;
        public static bool defaultShowTitle = true;
        public static int defaultWindowFrameStyle = 1;
        public static string defaultSettingsFilenameBHC = "wvc.cfg";
        public static string defaultSettingsFilenameBHP = "wvp.cfg";
        public static string defaultSettingsFilenameJS = "wvs.cfg";
    }
}

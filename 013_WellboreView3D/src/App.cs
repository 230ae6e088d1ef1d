using System;
using System.Windows;

namespace WellboreView3D
{
    /// <summary>
    /// Start of BottomHole.exe: the application object (its resources are the language and style
    /// dictionaries the main window sets) and the main window.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run(new MainWindow());
        }
    }
}

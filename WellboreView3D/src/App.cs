using System;
using System.Windows;

namespace WellboreView3D
{
    /// <summary>
    /// Start of BottomHole.exe: the application object (its resources get the language dictionary
    /// the main window sets) and the main window.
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

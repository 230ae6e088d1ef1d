using System.Windows;

namespace PumpingSchedule
{
    /// <summary>
    /// Creates the Application before MainWindow, which reads the command-line arguments itself
    /// </summary>
    public partial class App : Application
    {
    }
}

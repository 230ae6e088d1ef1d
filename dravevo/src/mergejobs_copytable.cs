using System.Windows;

namespace dravevo
{
    public partial class MergeJobs : Window
    {
    }
}

/*
 * A modal dialog for choosing a Word template, starting from a default path. newFilepath holds the
 * current choice: the default at construction, a file picked in the Windows Forms open dialog, or
 * the default again via the default button. ShowWindow returns it after the window closes, so
 * closing without changes yields the default path.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Shapes;

namespace JobReport
{
    /// <summary>
    /// Interaction logic for ChangeTemplate.xaml
    /// </summary>
    public partial class ChangeTemplate : Window
    {
        private string defaultFilepath = "";
        private string newFilepath = "";
        private string templatesDirectoryPath = "";

        public ChangeTemplate(string defaultFilepath, string templatesDirectoryPath)
        {
            this.defaultFilepath = defaultFilepath;
            this.templatesDirectoryPath = templatesDirectoryPath;

            InitializeComponent();

            // InitializeComponent must run first, because tbTemplateName only exists after it.
            tbTemplateName.Text = System.IO.Path.GetFileNameWithoutExtension(defaultFilepath);
            this.newFilepath = defaultFilepath;
            return;
        }

        /// <summary>
        /// Shows the window and returns the path of the selected template.
        /// </summary>
        public string ShowWindow()
        {
            this.ShowDialog();
            return newFilepath;
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = this.templatesDirectoryPath;
            openFileDialog.Filter = "Word documents (.doc;.docx)|*.doc;*.docx";
            // Cancelling the picker keeps the previous choice and displayed name.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                newFilepath = openFileDialog.FileName;
                tbTemplateName.Text = System.IO.Path.GetFileNameWithoutExtension(newFilepath);
            }
            return;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The choice is already stored, so OK only closes; closing the window any other way
            // returns the same path.
            this.Close();
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            // Resets both the stored path and the displayed name to the default template.
            newFilepath = defaultFilepath;
            tbTemplateName.Text = System.IO.Path.GetFileNameWithoutExtension(newFilepath);
            return;
        }
    }
}

/*
 * Lets the user pick a .bak file and restores it over the named database on a background task,
 * then reports the outcome through restoreIsDone, which ShowWindow returns once the modal window
 * closes. After a confirmation the buttons are disabled and a timed task advances the progress
 * bar. A second task takes the database offline, verifies the backup, then restores it, opening a
 * separate connection for each step. On any exception it tries to set the database back online and
 * shows the error; when the task ends, the buttons are re-enabled and the window closes only after
 * success.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows;
using dct;

namespace dravevo
{
    /// <summary>
    /// Interaction logic for Restore.xaml
    /// </summary>

    public partial class RestoreDatabase : Window
    {
        private LngDictionary dictionary;

        /// <summary>
        /// Written only by the restore task and read by ShowWindow after ShowDialog returns, so it
        /// stays false when the window is closed without a successful restore.
        /// </summary>
        private bool restoreIsDone = false;
        private string databaseName = "";
        private string connectionString = "";

        public RestoreDatabase(LngDictionary dictionary, string connectionString, string databaseName)
        {
            InitializeComponent();
            this.dictionary = dictionary;
            this.Resources = dictionary.SetLanguage();
            this.databaseName = databaseName;
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Blocks until the window closes, then returns true only if a restore completed in this
        /// window.
        /// </summary>
        public bool ShowWindow()
        {
            ShowDialog();
            return restoreIsDone;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {


        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {

            BrowseFile();
        }
        private void BrowseFile()
        {
            // The path is written to tbFilepath only when the user confirms with OK, so cancelling
            // keeps the previous text.
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.DefaultExt = ".bak";
            dialog.Filter = "Backup files (.bak)|*.bak";
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                tbFilepath.Text = dialog.FileName;
            }
        }
        private async void btnRestore_Click(object sender, RoutedEventArgs e)
        {

            // If the dialog is cancelled the path stays empty and the restore is not started.
            if (tbFilepath.Text == "") BrowseFile();
            if (tbFilepath.Text == "") return;

            List<string> cbList = new List<string>();
            cbList.Add(dictionary.Translate("Exit"));
            cbList.Add(dictionary.Translate("OverwriteAllDataInDatabase"));

            int selected = MyMessageBox.ShowWindow(this, dictionary.Translate("RestoringABackupOverwritesAllDataInDatabase!") + Environment.NewLine + dictionary.Translate("ChooseWhatDoYouWantToDo"), dictionary.Translate("Warning!"), cbList);

            // cbList holds Exit at index 0 and the overwrite option at index 1, and only a result
            // above 0 starts the restore.
            if (selected > 0)
            {
                btnRestore.IsEnabled = false;
                btnClose.IsEnabled = false;
                btnBrowse.IsEnabled = false;
                pbProgress.Value = 0;
                // The path is copied on the UI thread because the background tasks cannot read the
                // WPF text box directly.
                string filepath = tbFilepath.Text;
                Task pbTask = new Task(() =>
                {
                    // The bar is driven by time, not by restore progress: one step every 300 ms
                    // for 1000 steps reaches 1000 after about 300 seconds. Each step is marshalled
                    // with BeginInvoke because this loop runs off the UI thread.
                    for (int i = 0; i < 1000; i++)
                    {
                        pbProgress.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (pbProgress.Value < 1000) pbProgress.Value = pbProgress.Value + 1;
                        }));
                        System.Threading.Thread.Sleep(300);
                    }
                });
                pbTask.Start();

                Task task = new Task(() =>
                {
                    try
                    {
                        // Doubling ] keeps the name inside the bracketed identifier, so a]b
                        // becomes [a]]b]. WITH ROLLBACK IMMEDIATE rolls back other sessions' open
                        // transactions so the database can be taken offline.
                        string sSql = string.Format("ALTER DATABASE [{0}] SET OFFLINE WITH ROLLBACK IMMEDIATE", databaseName.Replace("]", "]]"));
                        using (SqlConnection scon = new SqlConnection(connectionString))
                        {
                            scon.Open();
                            using (SqlCommand cmd = new SqlCommand(sSql, scon))
                            {
                                cmd.ExecuteNonQuery();

                            }
                            scon.Close();
                        }



                        // The backup is checked before it is restored; the database is already
                        // offline at this point, so a failure brings it back online in the handler below.
                        sSql = "RESTORE VERIFYONLY FROM DISK = @filepath";
                        using (SqlConnection scon = new SqlConnection(connectionString))
                        {
                            scon.Open();
                            using (SqlCommand cmd = new SqlCommand(sSql, scon))
                            {
                                cmd.Parameters.AddWithValue("@filepath", filepath);
                                // The timeout is in seconds (36000 is 10 hours); the restore below
                                // uses the same value.
                                cmd.CommandTimeout = 36000;
                                cmd.ExecuteNonQuery();

                            }
                            scon.Close();
                        }


                        // This step runs only after the offline and verify steps succeed, because
                        // an exception in any step skips the rest and goes to the catch block.
                        sSql = "RESTORE DATABASE @databaseName FROM DISK = @filepath";
                        using (SqlConnection scon = new SqlConnection(connectionString))
                        {
                            scon.Open();
                            using (SqlCommand cmd = new SqlCommand(sSql, scon))
                            {
                                cmd.Parameters.AddWithValue("@databaseName", databaseName);
                                cmd.CommandTimeout = 36000;
                                cmd.Parameters.AddWithValue("@filepath", filepath);
                                cmd.ExecuteNonQuery();

                            }
                        }
                        // Set before the UI update and the message box, so ShowWindow sees true
                        // once the window closes.
                        restoreIsDone = true;

                        pbProgress.Dispatcher.BeginInvoke(new Action(() =>
                        {

                            pbProgress.Value = 1000;
                        }));
                        MessageBox.Show(dictionary.Translate("RestoreABackupSuccesfull!"), dictionary.Translate("Backup"));
                    }
                    catch (Exception eMain)
                    {
                        // Bringing the database back online is best effort: its own errors are
                        // swallowed so that the original error, eMain, is still reported.
                        try
                        {
                            using (SqlConnection scon = new SqlConnection(connectionString))
                            {
                                scon.Open();
                                using (SqlCommand cmd = new SqlCommand(string.Format("ALTER DATABASE [{0}] SET ONLINE", databaseName.Replace("]", "]]")), scon))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        MessageBox.Show(dictionary.Translate("RestoreABackupFailed!") + Environment.NewLine + eMain.Message + Environment.NewLine + dictionary.Translate("RestartTheComputerAndTryAgain"), dictionary.Translate("Error!"));
                        // Cleared so the window stays open and ShowWindow reports failure.
                        restoreIsDone = false;
                    }
                });
                task.Start();

                // Execution resumes on the UI thread after the await, so the control updates below
                // are made from it. The task catches its own exceptions, so none surface here.
                await task;

                pbProgress.Value = 100;

                btnRestore.IsEnabled = true;
                btnClose.IsEnabled = true;
                btnBrowse.IsEnabled = true;
                // On success the window closes and ShowWindow returns true; on failure it stays
                // open with the buttons enabled for another attempt.
                if (restoreIsDone) Close();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

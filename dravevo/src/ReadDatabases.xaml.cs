/*
 * Lets the user pick a server and one of its jobs, or, in management mode, back up, retrieve or
 * delete jobs of this computer. ShowWindow fills databaseList with the servers and their job
 * lists, shows the dialog and turns the done flag into the returned selection. ManageDatabase
 * instead fills lvJobs through RefreshManagedJobs, and btnOK_Click runs the chosen action and
 * refreshes the list again. backupFiles links RefreshManagedJobs to the Retrieve action.
 * databaseList is the caller's list: it is changed in place and handed back, so job lists read
 * once are reused on later calls.
 */
using dct;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace dravevo
{
    /// <summary>
    /// Server and job picker: the servers (this computer and serverList) on the left, the jobs of
    /// the selected server on the right. In database-management mode (DatabaseManager) it lists the
    /// jobs of this computer, or of the backup files for Retrieve, and backs up, retrieves or
    /// deletes the selected ones.
    /// </summary>
    public partial class ReadDatabases : Window
    {
        public enum DatabaseManagementMode { Backup, Retrieve, Delete }

        private List<DatabaseType> databaseList;
        private readonly List<ServerIpAndPortType> serverList;
        private readonly MainData mainData;
        private readonly LngDictionary dictionary;
        private readonly bool management = false;
        private readonly DatabaseManagementMode mode;
        private readonly string defaultBackupDestination = "";
        private readonly string secondBackupFolder = "";
        private readonly string currentJobIdentifier = "";
        /// <summary>
        /// Pairs each job found in a backup file with that file; RefreshManagedJobs refills it in
        /// Retrieve mode and btnOK_Click hands it to BackupDatabase.
        /// </summary>
        private List<BackupDatabase.JobBackupFiles> backupFiles = new List<BackupDatabase.JobBackupFiles>();
        /// <summary>
        /// Set only when the user confirms: ShowWindow turns it into the returned indices and
        /// ManageDatabase returns it.
        /// </summary>
        private bool done = false;

        public ReadDatabases(List<DatabaseType> databaseList, List<ServerIpAndPortType> serverList, MainData mainData, LngDictionary dictionary)
        {
            InitializeComponent();
            this.Resources = dictionary.SetLanguage();
            this.databaseList = databaseList ?? new List<DatabaseType>();
            this.serverList = serverList ?? new List<ServerIpAndPortType>();
            this.mainData = mainData;
            this.dictionary = dictionary;
        }

        // the window centred on x, y
        public ReadDatabases(List<DatabaseType> databaseList, List<ServerIpAndPortType> serverList, MainData mainData, LngDictionary dictionary, double x, double y)
            : this(databaseList, serverList, mainData, dictionary)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            // Width and Height here are the values set in the XAML; e.g. Width 600 and x 1000 give
            // Left 700.
            Left = x - Width / 2;
            Top = y - Height / 2;
        }

        // database management of this computer; currentJobIdentifier (the running job) is never deleted
        public ReadDatabases(List<DatabaseType> databaseList, List<ServerIpAndPortType> serverList, MainData mainData, LngDictionary dictionary, DatabaseManagementMode mode, string defaultBackupDestination, string secondBackupFolder, string currentJobIdentifier)
            : this(databaseList, serverList, mainData, dictionary)
        {
            management = true;
            this.mode = mode;
            this.defaultBackupDestination = defaultBackupDestination ?? "";
            this.secondBackupFolder = secondBackupFolder ?? "";
            this.currentJobIdentifier = currentJobIdentifier ?? "";
            // Management works on this computer's database alone, so the server column is hidden
            // and several jobs may be selected at once.
            dpServers.Visibility = Visibility.Collapsed;
            lvJobs.SelectionMode = SelectionMode.Extended;
            btnOK.Content = dictionary.Translate(mode == DatabaseManagementMode.Backup ? "Backup" : mode == DatabaseManagementMode.Retrieve ? "RetrieveJobs" : "Delete");
        }

        // dbIndex/jobIndex preselect a job; -1 both when nothing was chosen
        public List<DatabaseType> ShowWindow(Window owner, ref int dbIndex, ref int jobIndex)
        {
            Owner = owner;
            // Must run first, because lbServers has no items to select until ReadJobLists sets its
            // ItemsSource.
            ReadJobLists();
            if (dbIndex >= 0 && dbIndex < databaseList.Count)
            {
                // Setting SelectedIndex raises lbServers_SelectionChanged, which fills lvJobs, so
                // the next line checks jobIndex against that server's jobs.
                lbServers.SelectedIndex = dbIndex;
                if (jobIndex >= 0 && jobIndex < lvJobs.Items.Count) lvJobs.SelectedIndex = jobIndex;
            }
            else if (databaseList.Count > 0) lbServers.SelectedIndex = 0;
            ShowDialog();
            // Both indices are -1 when the window was closed without confirming.
            dbIndex = done ? lbServers.SelectedIndex : -1;
            jobIndex = done ? lvJobs.SelectedIndex : -1;
            return databaseList;
        }

        // reread: the job lists of all servers are read again
        public List<DatabaseType> ShowWindow(Window owner, bool reread, out int dbIndex, out int jobIndex)
        {
            if (reread)
            {
                // ReadJobLists reads only empty job lists, so emptying them forces every server to
                // be read again; a server with no jobs is read again on each call anyway.
                foreach (DatabaseType database in databaseList) database.jobList = new List<JobType>();
            }
            dbIndex = -1;
            jobIndex = -1;
            return ShowWindow(owner, ref dbIndex, ref jobIndex);
        }

        // true when a job was backed up, retrieved or deleted
        public bool ManageDatabase()
        {
            RefreshManagedJobs();
            ShowDialog();
            return done;
        }

        private static string Port(string port, MainData mainData)
        {
            // An empty port falls back to the configured SQL server name.
            return string.IsNullOrEmpty(port) ? mainData.SQLServerName : port;
        }

        // every server of serverList (this computer when there is none) is in the list, each with its jobs
        private void ReadJobLists()
        {
            // This computer is added only when there are no servers at all; a server already in
            // databaseList, matched by ip, is not added twice.
            if (databaseList.Count == 0 && serverList.Count == 0)
                databaseList.Add(new DatabaseType() { ip = Environment.MachineName, port = mainData.SQLServerName });
            foreach (ServerIpAndPortType server in serverList)
            {
                if (!databaseList.Exists(x => x.ip == server.ip))
                    databaseList.Add(new DatabaseType() { ip = server.ip, port = Port(server.port, mainData) });
            }
            foreach (DatabaseType database in databaseList)
            {
                if (database.jobList.Count == 0)
                {
                    string cs = DB.GetConnectionString(database.ip, Port(database.port, mainData), mainData.SQLDatabaseName, mainData.SQLAdminName, mainData.SQLAdminPassword);
                    database.jobList = new DB(cs, mainData).ReadJobList();
                }
            }
            // Clearing ItemsSource first makes the ListBox show items added to the same list
            // instance, which a plain List does not announce.
            lbServers.ItemsSource = null;
            lbServers.ItemsSource = databaseList;
        }

        private void RefreshManagedJobs()
        {
            DB db = new DB(mainData);
            if (mode == DatabaseManagementMode.Retrieve)
            {
                // jobs of the backup files in both backup folders
                List<JobType> jobs = new List<JobType>();
                backupFiles.Clear();
                DBArchive archive = new DBArchive(db);
                // Empty or missing folders are skipped. The default folder is searched first, so
                // when a job is found in several files, the first file found is kept and the
                // others are ignored.
                foreach (string folder in new string[] { defaultBackupDestination, secondBackupFolder }.Where(x => !string.IsNullOrEmpty(x) && Directory.Exists(x)))
                {
                    foreach (string file in Directory.GetFiles(folder, "*.txt", SearchOption.AllDirectories))
                    {
                        if (archive.CheckBackupFile(file, out int version, out bool exists, out JobType job, out string error) && !jobs.Exists(x => x.identifier == job.identifier))
                        {
                            jobs.Add(job);
                            backupFiles.Add(new BackupDatabase.JobBackupFiles() { identifier = job.identifier, filepath = file });
                        }
                    }
                }
                // Jobs are sorted by identifier, in descending order.
                lvJobs.ItemsSource = jobs.OrderByDescending(x => x.identifier).ToList();
            }
            else
                lvJobs.ItemsSource = db.ReadJobList();
        }

        private void lbServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index of lbServers is the index into databaseList, because databaseList is its
            // ItemsSource.
            lvJobs.ItemsSource = lbServers.SelectedIndex == -1 ? null : databaseList[lbServers.SelectedIndex].jobList;
        }

        private void lvJobs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click confirms only in picker mode; in management mode the OK button must
            // be used.
            if (!management && lvJobs.SelectedIndex != -1)
            {
                done = true;
                Close();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!management)
            {
                if (lbServers.SelectedIndex == -1 || lvJobs.SelectedIndex == -1) return;
                done = true;
                Close();
                return;
            }

            // Several jobs can be selected in management mode; nothing happens when none is.
            List<JobType> jobs = lvJobs.SelectedItems.Cast<JobType>().ToList();
            if (jobs.Count == 0) return;
            if (mode == DatabaseManagementMode.Backup)
            {
                BackupDatabase backup = new BackupDatabase(defaultBackupDestination, secondBackupFolder, DB.GetConnectionString(mainData), mainData, jobs, dictionary);
                backup.Owner = this;
                // A backup counts as done only when its window reports success, but a retrieve
                // counts as done whatever its window did.
                if (backup.ShowWindow()) done = true;
            }
            else if (mode == DatabaseManagementMode.Retrieve)
            {
                BackupDatabase retrieve = new BackupDatabase(new DB(mainData), jobs, backupFiles, mainData, dictionary);
                retrieve.Owner = this;
                retrieve.ShowWindow();
                done = true;
            }
            else
            {
                // When the running job is among the selected ones, none of the selected jobs is
                // deleted.
                if (jobs.Exists(x => x.identifier == currentJobIdentifier))
                {
                    MessageBox.Show(this, dictionary.Translate("LimitedAccess"), dictionary.Translate("Warning"));
                    return;
                }
                if (!MyMessageBox.ShowWindow(this, dictionary.Translate("Delete") + ": " + string.Join(", ", jobs.Select(x => x.name)) + "?", dictionary.Translate("Warning"))) return;
                // the tables go, the job stays in joblist as archived
                DB db = new DB(mainData);
                foreach (JobType job in jobs)
                {
                    // UpdateJobListTable runs only after RemoveTables succeeds; done becomes true
                    // when at least one job passes both steps.
                    if (db.RemoveTables(job.identifier) && db.UpdateJobListTable(job.identifier, false)) done = true;
                }
            }
            // The list is read again after every action, so it shows jobs that were removed or
            // retrieved; in Retrieve mode backupFiles is rebuilt too.
            RefreshManagedJobs();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

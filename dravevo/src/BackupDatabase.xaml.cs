/*
 * Shows progress while either archiving jobs to backup files or restoring jobs from backup files
 * to the database, chosen by which constructor is used. Window_Loaded starts the matching method,
 * which runs its job loop on a background Task and posts label and progress updates to the UI
 * thread through the Dispatcher. DBArchive's status event feeds per-table progress into
 * dba_status, which reads the shared jobCnt to work out overall progress. Closing the window
 * cancels the token given to the Task and the archive calls. ShowWindow returns backupIsDone,
 * which only archive mode sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using dct;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Linq;

namespace dravevo
{
    /// <summary>
    /// Interaction logic for BackupDatabase.xaml
    /// </summary>
    public partial class BackupDatabase : Window
    {
        private LngDictionary dictionary;
        /// <summary>
        /// Written on the UI thread at the end of an archive run and returned by ShowWindow.
        /// </summary>
        private bool backupIsDone = false;
        private string SQLDafaultBackupFolder = "";
        private string connectionString = "";
        private List<JobType> jobList = null;
        /// <summary>
        /// Set by the Close button and read by the background loop at the start of each job, so the
        /// current job finishes first.
        /// </summary>
        private bool exitBackup = false;
        private DB db = null;
        private WorkMode workMode = WorkMode.Archiving;
        private List<JobBackupFiles> backupFiles = null;
        private string SQLSecondBackupFolder = "";
        private MainData mainData = null;
        /// <summary>
        /// Loop index owned by the background task; dba_status reads it to compute overall
        /// progress.
        /// </summary>
        private int jobCnt = 0;
        /// <summary>
        /// One source per window; Window_Closing cancels it for every close, including the window
        /// closing itself after finishing.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        private CancellationToken token;
        /// <summary>
        /// When false, jobs whose backup file already exists are skipped.
        /// </summary>
        private bool overwriteIfExists = false;

        /// <summary>
        /// Archive mode: the DB is created later in ArchiveJobs from connectionString.
        /// </summary>
        public BackupDatabase(string SQLDafaultBackupFolder, string SQLSecondBackupFolder, string connectionString, MainData mainData, List<JobType> jobList, LngDictionary dictionary, bool overwriteIfExists = false )
        {
            workMode = WorkMode.Archiving;
            this.SQLDafaultBackupFolder = SQLDafaultBackupFolder;
            this.SQLSecondBackupFolder = SQLSecondBackupFolder;
            this.connectionString = connectionString;
            this.dictionary = dictionary;
            this.jobList = jobList;
            this.mainData = mainData;
            InitializeComponent();
            this.Resources = dictionary.SetLanguage();
            token = tokenSource.Token;
            this.overwriteIfExists = overwriteIfExists;
        }

        /// <summary>
        /// Retrieve mode uses the given DB and matches jobs to backupFiles by identifier.
        /// </summary>
        public BackupDatabase(DB db, List<JobType> jobList, List<JobBackupFiles> backupFiles, MainData mainData, LngDictionary dictionary)
        {
            workMode = WorkMode.Retrieving;
            this.db = db;
            this.dictionary = dictionary;
            this.jobList = jobList;
            this.backupFiles = backupFiles;
            this.mainData = mainData;
            InitializeComponent();
            this.Resources = dictionary.SetLanguage();
            if (workMode == WorkMode.Retrieving)
            {
                this.Title = dictionary.Translate("RetrieveJobs");
            }
            token = tokenSource.Token;
        }

        public bool ShowWindow()
        {
            ShowDialog();
            return backupIsDone;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (workMode == WorkMode.Archiving)
                ArchiveJobs(token);
            else
            {
                this.Title = dictionary.Translate("RetrieveJobs");
                RetrieveJobs(token);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            {
                tokenSource.Cancel();
            }
        }

        /// <summary>
        /// For each job, it writes to the second backup folder when that directory exists and to
        /// the default folder otherwise. The folder is rechecked per job. A failed archive logs the
        /// error, shows it unless it was a cancellation, and stops the loop.
        /// </summary>
        private void ArchiveJobs(CancellationToken token)
        {
            DB db = new DB(connectionString, mainData);
            DBArchive dba = new DBArchive(db);
            bool archiveFailed = false;
            dba.status += new DBArchive.Status(dba_status);
            string errorMessage = "";
            Task task = new Task(() =>
            {
                for (jobCnt = 0; jobCnt < jobList.Count; jobCnt++)
                {
                    if (exitBackup)
                    {
                        break;
                    }

                    string df = this.SQLDafaultBackupFolder;
                    if (Directory.Exists(this.SQLSecondBackupFolder))
                    {
                        df = this.SQLSecondBackupFolder;
                    }
                    JobType job = this.jobList[jobCnt];
                    string backupFilename = "";
                    // This path also serves the existence check that decides whether the job is
                    // skipped.
                    backupFilename = DBArchive.generateBackupFilepath(df, job);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.lblDest.Content = backupFilename;
                        this.lblJobName.Content = job.name;
                        this.lblProgress.Content = "0%";
                        this.pbProgress.Value = 0;
                    }));
                    bool makeBackup = true;
                    // Skipped jobs are still shown at 100%.
                    if (File.Exists(backupFilename) && !overwriteIfExists)
                        makeBackup = false;
                    if (makeBackup)
                    {
                        errorMessage = "";
                        Debug.WriteLine(job.name);
                        // On the first failure the loop stops, but exitBackup stays false, so the
                        // window closes without reporting success.
                        if (!dba.ArchiveJob(job, df, true, out errorMessage, token))
                        {
                            MyLog.Write(mainData, "ArchiveJobs " + errorMessage);
                            if (errorMessage != "task canceled")
                                MessageBox.Show(errorMessage);
                            archiveFailed = true;
                            break;
                        }
                    }

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.lblProgress.Content = "100%";
                        this.pbProgress.Value = 100;
                    }));
                }

                if (!exitBackup)
                {
                    // Invoke runs synchronously, so backupIsDone is set before the window closes
                    // and ShowWindow returns.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.backupIsDone = !archiveFailed;
                        this.Close();
                    }));
                }
            }, token);
            task.Start();
        }


        /// <summary>
        /// Reads the server's job list once before the loop. For each job it looks up the backup
        /// file by identifier and asks before replacing a job that already exists on the server.
        /// Unlike archiving, a failed job marks an error but the loop goes on, and the error only
        /// suppresses the success message.
        /// </summary>
        private void RetrieveJobs(CancellationToken token)
        {
            DBArchive dba = new DBArchive(db);
            dba.status += new DBArchive.Status(dba_status);
            bool error = false;
            string errorMessage = "";
            Task task = new Task(() =>
            {
                List<JobType> jobListServer = this.db.ReadJobList();
                for (jobCnt = 0; jobCnt < jobList.Count; jobCnt++)
                {
                    if (exitBackup)
                    {
                        break;
                    }
                    JobType job = jobList[jobCnt];
                    // A job with no matching backup file keeps an empty path and is not retrieved,
                    // but still reaches 100%.
                    int i = this.backupFiles.FindIndex(x => x.identifier == job.identifier);
                    string filepath = "";
                    if (i != -1)
                        filepath = this.backupFiles[i].filepath;

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.lblJobName.Content = job.name;
                        this.lblSource.Content = filepath;
                        this.lblDest.Content = dictionary.Translate("Server");
                        this.lblProgress.Content = "0%";
                        this.pbProgress.Value = 0;
                    }));
                    bool retrieveJob = true;
                    if (jobListServer.Exists(x => x.identifier == job.identifier))
                    {
                        // Declining leaves the server copy untouched and moves on to the next job.
                        if (!MyMessageBox.ShowWindow(this, "'" + job.name + "' " + dictionary.Translate("alreadyExists.DoYouWantToReplaceIt?"), dictionary.Translate("Warning")))
                        {
                            retrieveJob = false;
                        }
                    }
                    if (retrieveJob)
                    {
                        if (i != -1)
                        {
                            if (!dba.RetrieveJob(filepath, out errorMessage, token))
                            {
                                MyLog.Write(mainData, "RetrieveJobs " + errorMessage);
                                if (errorMessage != "task canceled")
                                    MessageBox.Show(errorMessage);
                                error = true;
                            }
                        }
                    }

                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.lblProgress.Content = "100%";
                        this.pbProgress.Value = 100;
                    }));
                }

                if (!exitBackup)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!error)
                            MessageBox.Show(this, dictionary.Translate("RetrievingJobsSuccesfull"), dictionary.Translate("RetrieveJobs"));
                        this.Close();
                    }));
                }

            }, token);
            task.Start();
        }


        /// <summary>
        /// Called from the archive work; every UI change is posted through the Dispatcher.
        /// </summary>
        private void dba_status(string tableName, double percentDone)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (workMode == WorkMode.Archiving)
                {
                    // A label treats the first underscore as an access-key marker, so a leading
                    // "_" is added to keep the table name's own underscore visible.
                    if (tableName.Contains("_"))
                        this.lblSource.Content = "_" + tableName;
                    else this.lblSource.Content = tableName;
                }
                this.lblProgress.Content = percentDone.ToString() + "%";
                this.pbProgress.Value = percentDone;
                double d = 0;
                // Overall percent while archiving: with one job it follows the table progress,
                // otherwise it counts finished jobs only, e.g. jobCnt 1 of 4 gives 25%. Retrieval
                // also adds the current job's share, e.g. (1 * 100 + 50) / 4 = 37.5%.
                if (workMode == WorkMode.Archiving)
                {
                    if (jobList.Count == 1)
                        d = percentDone;
                    else d = Math.Round((double)jobCnt / jobList.Count * 100, 1);
                }
                else d = Math.Round((jobCnt * 100 + percentDone) / jobList.Count, 1);
                this.pbProgressTotal.Value = d;
                this.lblProgressTotal.Content = d.ToString() + "%";
            }));
        }

        /// <summary>
        /// After the user confirms, exitBackup keeps the loop from starting another job and from
        /// reporting a result.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToExit?"), "Warning"))
            {
                this.exitBackup = true;
                this.Close();
            }
        }
        /// <summary>
        /// Set by the constructor; it decides which loop Window_Loaded starts and how progress is
        /// shown.
        /// </summary>
        private enum WorkMode { Archiving, Retrieving };

        /// <summary>
        /// Pairs a job identifier with its backup file path; RetrieveJobs uses the first entry
        /// whose identifier matches.
        /// </summary>
        public class JobBackupFiles
        {
            public string identifier { get; set; }
            public string filepath { get; set; }
            public JobBackupFiles()
            { }
        }
    }
}

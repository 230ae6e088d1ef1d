/*
 * A WPF window that merges a source job into a target job by appending each of the source's
 * per-unit data tables, and its event table, onto the matching target tables. Changing either job
 * combo box refreshes the time fields and reruns CheckAndMergeJobs in check-only mode. That check
 * validates time order, matching units by connection, channel counts, names and units, event table
 * presence and database space, and enables the merge button unless a selection or unit check
 * failed. After confirmation, the merge button runs the same method for real. It starts one
 * CopyTable task per unit plus one for events, then updates the job row on the UI thread once all
 * of them finish. The job list read at load acts as a shared cache: unit and channel lists are
 * loaded into it on demand, and the target's stopJob is updated in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using dct;
using Xceed.Wpf.Toolkit;

namespace dravevo
{
    /// <summary>
    /// Interaction logic for MergeJobs.xaml
    /// </summary>
    public partial class MergeJobs : Window
    {
        private LngDictionary dictionary;
        private MainData mainData;
        /// <summary>
        /// Database access helper, built from mainData in the constructor and used for every read,
        /// copy and update.
        /// </summary>
        private DB db = null;
        /// <summary>
        /// Holds the job list whose entries cache unit and channel lists once loaded, so later
        /// checks reuse them instead of rereading.
        /// </summary>
        private DatabaseType database = new DatabaseType();

        /// <summary>
        /// Reset at the start of every check and set to the target's unit list only when all units
        /// match.
        /// </summary>
        private List<UnitType> unitsToCopy = new List<UnitType>();
        /// <summary>
        /// Set only when the source job has an event table, and read by the merge step to decide
        /// whether events are copied.
        /// </summary>
        private bool copyEvents = false;

        public MergeJobs(MainData mainData, LngDictionary dictionary)
        {
            this.mainData = mainData;
            this.dictionary = dictionary;
            InitializeComponent();
            // Replaces the window's resources with the chosen language's dictionary after the XAML
            // is loaded, so resource-bound text shows translated.
            this.Resources = dictionary.SetLanguage();
            db = new DB(mainData);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The same list is the source for both combo boxes, so an index selected in either
            // combo box is also an index into database.jobList.
            database.jobList = db.ReadJobList();
            cbTargetJob.ItemsSource = database.jobList;
            cbSourceJob.ItemsSource = database.jobList;
            // With two or more jobs, the second becomes the target and the first the source; each
            // assignment fires a SelectionChanged handler, which runs the check. With fewer jobs
            // nothing is selected.
            if (database.jobList.Count > 1)
            {
                cbTargetJob.SelectedIndex = 1;
                cbSourceJob.SelectedIndex = 0;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void cbTargetJob_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The result fields take their name and start from the target job and their end from
            // the source job, matching the merged job that would be produced.
            tbTargetJobStart.Text = ((JobType)cbTargetJob.SelectedItem).startJob.ToString();
            tbTargetJobEnd.Text = ((JobType)cbTargetJob.SelectedItem).stopJob.ToString();
            tbResultJobName.Text = ((JobType)cbTargetJob.SelectedItem).name;
            tbResultJobStart.Text = ((JobType)cbTargetJob.SelectedItem).startJob.ToString();
            CheckAndMergeJobs(true);
        }

        private void cbSourceJob_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tbSourceJobStart.Text = ((JobType)cbSourceJob.SelectedItem).startJob.ToString();
            tbSourceJobEnd.Text = ((JobType)cbSourceJob.SelectedItem).stopJob.ToString();
            // The source job's end becomes the end of the merged result.
            tbResultJobEnd.Text = ((JobType)cbSourceJob.SelectedItem).stopJob.ToString();
            CheckAndMergeJobs(true);
        }

        /// <summary>
        /// Runs every check and, when onlyCheck is false and the checks pass, also starts the
        /// copies; it returns true unless no job is selected or a unit check failed.
        /// </summary>
        private bool CheckAndMergeJobs(bool onlyCheck = true)
        {
            //Clear all fields and variables
            unitsToCopy.Clear();
            copyEvents = false;
            // Status fields are reset to "-" so stale results from a previous selection never
            // remain visible.
            ucTimeCheck.ShowText("-", false);
            spUnits.Children.Clear();
            ucEventLogger.ShowText("-", false);
            ucCheckDBSpace.ShowText("-", false);
            ucUpdateJobEndTime.ShowText("-", false);
            // Accumulates an estimated source size over all units that pass the channel count
            // check; it is used only when the source job has no recorded data size.
            double estimatedJobSize_MB = 0;

            bool error = false;
            //if jobs are not selected:
            if (cbTargetJob.SelectedIndex == -1)
                error = true;
            if (cbSourceJob.SelectedIndex == -1)
                error = true;

            if (error == false)
            {
                //check if all units list is in the variable:
                if (database.jobList[cbTargetJob.SelectedIndex].unitList.Count == 0)
                    database.jobList[cbTargetJob.SelectedIndex].unitList = db.ReadUnitList(database.jobList[cbTargetJob.SelectedIndex].identifier, dictionary);

                // A count of zero is treated as not yet loaded, so a job that really has no units
                // is reread on every check.
                if (database.jobList[cbSourceJob.SelectedIndex].unitList.Count == 0)
                    database.jobList[cbSourceJob.SelectedIndex].unitList = db.ReadUnitList(database.jobList[cbSourceJob.SelectedIndex].identifier, dictionary);

                //1. Check if the start time of the source job is after the known end time of the target job:
                if (database.jobList[cbSourceJob.SelectedIndex].startJob > database.jobList[cbTargetJob.SelectedIndex].stopJob && database.jobList[cbTargetJob.SelectedIndex].stopJob != default(DateTime))
                {
                    // Reached only when the source starts after the target's stop and the target's
                    // stop is set, meaning it is not default(DateTime). Otherwise the check ends
                    // at the time error.
                    ucTimeCheck.ShowText(dictionary.Translate("OK"), false);
                    //2. Check all unit names and number of channels of %_Data tables:
                    for (int targetNr = 0; targetNr < database.jobList[cbTargetJob.SelectedIndex].unitList.Count; targetNr++)
                    {
                        //insert user control for the unit:
                        ucMergeJobsProgressField uc = new ucMergeJobsProgressField();
                        // Label shows the unit's display name from ExcludeTranslation, followed by
                        // its connection in brackets.
                        uc.LabelContent = dictionary.ExcludeTranslation(database.jobList[cbTargetJob.SelectedIndex].unitList[targetNr].nameUser, database.jobList[cbTargetJob.SelectedIndex].unitList[targetNr].name) + " [" + database.jobList[cbTargetJob.SelectedIndex].unitList[targetNr].connection + "]";
                        // One progress field per target unit, added in unit order, so
                        // spUnits.Children[i] lines up with unitList[i] in the copy loop.
                        spUnits.Children.Add(uc);

                        // Units are paired by connection value, not by list position; the first
                        // source unit with the same connection is used.
                        int sourceNr = database.jobList[cbSourceJob.SelectedIndex].unitList.FindIndex(x => x.connection == database.jobList[cbTargetJob.SelectedIndex].unitList[targetNr].connection);
                        if (sourceNr != (-1))
                        {
                            //check if all channel list is in the variable:
                            if (database.jobList[cbTargetJob.SelectedIndex].unitList[targetNr].channelList.Count == 0)
                                database.jobList[cbTargetJob.SelectedIndex].unitList[targetNr].channelList = db.ReadChannelList(database.jobList[cbTargetJob.SelectedIndex].identifier, database.jobList[cbTargetJob.SelectedIndex].unitList[targetNr].connection, dictionary);

                            // Channel lists are also loaded on demand, for both sides of the
                            // matched pair.
                            if (database.jobList[cbSourceJob.SelectedIndex].unitList[sourceNr].channelList.Count == 0)
                                database.jobList[cbSourceJob.SelectedIndex].unitList[sourceNr].channelList = db.ReadChannelList(database.jobList[cbSourceJob.SelectedIndex].identifier, database.jobList[cbSourceJob.SelectedIndex].unitList[sourceNr].connection, dictionary);

                            //i. check the number of channels:
                            if (database.jobList[cbTargetJob.SelectedIndex].unitList[targetNr].channelList.Count == database.jobList[cbSourceJob.SelectedIndex].unitList[sourceNr].channelList.Count)
                            {
                                //ii. check the channel names and channel units:
                                uc.ShowText(dictionary.Translate("OK"), false);

                                //estimation source table size in MB:
                                int channelsCount = database.jobList[cbSourceJob.SelectedIndex].unitList[sourceNr].channelList.Count;
                                // The top id of the source data table is used as its sample count.
                                int sampleCount = db.ReadTopId2(DB.GetDataTableName(database.jobList[cbSourceJob.SelectedIndex].identifier, database.jobList[cbSourceJob.SelectedIndex].unitList[sourceNr].connection));
                                // Assumes 9 bytes per channel value; for example, 4 channels with
                                // 250000 samples give 4 * 9 * 250000 / 1e6 = 9 MB.
                                estimatedJobSize_MB += channelsCount * 9d * sampleCount / 1e6;

                                // Channels are compared position by position, so the same names in
                                // a different order count as a mismatch; the first mismatch
                                // overwrites the OK and ends the loop.
                                for (int channelNr = 0; channelNr < database.jobList[cbTargetJob.SelectedIndex].unitList[targetNr].channelList.Count; channelNr++)
                                {
                                    if (database.jobList[cbTargetJob.SelectedIndex].unitList[targetNr].channelList[channelNr].name != database.jobList[cbSourceJob.SelectedIndex].unitList[sourceNr].channelList[channelNr].name)
                                    {
                                        uc.ShowText(dictionary.Translate("NotMatch") + " (" + dictionary.Translate("ChannelName2")+")", true);
                                        error = true;
                                        break;
                                    }
                                    if (database.jobList[cbTargetJob.SelectedIndex].unitList[targetNr].channelList[channelNr].unit != database.jobList[cbSourceJob.SelectedIndex].unitList[sourceNr].channelList[channelNr].unit)
                                    {
                                        uc.ShowText(dictionary.Translate("NotMatch") + " (" + dictionary.Translate("ChannelUnit2") + ")", true);
                                        error = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                uc.ShowText(dictionary.Translate("NotMatch") + " ("+ dictionary.Translate("NumberOfChannels") + ")", true);
                                error = true;
                            }
                        }
                        else
                        {
                            // The target unit has no source unit with the same connection.
                            uc.ShowText(dictionary.Translate("NotMatch") + " (" + dictionary.Translate("MissingTable") + ")", true);
                            error = true;
                        }
                    }
                    // All target units matched. Source units whose connection is absent from the
                    // target are neither checked nor copied.
                    if (error == false)
                    {
                        // This assigns the target's list itself, so the Clear at the start of the
                        // next check empties the cached unit list, which the load step then
                        // rereads.
                        unitsToCopy = database.jobList[cbTargetJob.SelectedIndex].unitList;
                        //3. check, if event table exists:
                        if (db.CheckIfEventTableExists(database.jobList[cbSourceJob.SelectedIndex].identifier, out bool _exists))
                        {
                            // If the existence check fails or the table is missing, events are
                            // skipped without raising an error and the field stays "-".
                            if (_exists)
                            {
                                ucEventLogger.ShowText(dictionary.Translate("OK"), false);
                                copyEvents = true;
                            }
                        }

                        //4.0 Check if there is enough space for job:
                        bool enoughDBSpace = false;
                        // If the size query fails, enoughDBSpace stays false and NotEnoughSpace is
                        // shown.
                        if (DB.GetDatabaseSizeinMB(DB.GetConnectionString(mainData), out double xy))
                        {
                            // SQLMaxDatabaseSize is scaled by 1000 to compare with the used size
                            // xy in MB; for example, 10 and 7200 MB leave 2800 MB.
                            double remainingSpaceInDB_MB = (mainData.SQLMaxDatabaseSize * 1000) - xy;
                            double jobSize_MB = 0;
                            // A recorded dataSize_kB of 0 means unknown, and the estimate is used
                            // instead.
                            if(database.jobList[cbSourceJob.SelectedIndex].dataSize_kB != 0)
                            {
                                jobSize_MB = database.jobList[cbSourceJob.SelectedIndex].dataSize_kB / 1000d;
                            }
                            else
                            {
                                jobSize_MB = estimatedJobSize_MB;
                            }
                            // Requires a 10% margin; for example, a 2000 MB job needs more than
                            // 2200 MB remaining.
                            if (remainingSpaceInDB_MB > jobSize_MB*1.1) enoughDBSpace = true;
                        }

                        //4. Check if there is enough space for job:
                        if (enoughDBSpace)
                        {
                            ucCheckDBSpace.ShowText(dictionary.Translate("OK"), false);

                            //only if the merge button was clicked:
                            if (onlyCheck == false)
                            {
                                //5. Copy records of all tables into the target tables:
                                List<Task<bool>> copies = new List<Task<bool>>();
                                // Iterates over the target units, the same order used to create
                                // the progress fields.
                                for (int i = 0; i < database.jobList[cbTargetJob.SelectedIndex].unitList.Count; i++)
                                {
                                    // Find cannot miss here, because every target connection was
                                    // matched earlier in the same call; the source table name
                                    // combines the source identifier with that connection.
                                    string sourceTableName = DB.GetDataTableName(database.jobList[cbSourceJob.SelectedIndex].identifier, database.jobList[cbSourceJob.SelectedIndex].unitList.Find(x => x.connection == database.jobList[cbTargetJob.SelectedIndex].unitList[i].connection).connection);
                                    string targetTableName = DB.GetDataTableName(database.jobList[cbTargetJob.SelectedIndex].identifier, database.jobList[cbTargetJob.SelectedIndex].unitList[i].connection);
                                    //copy table:
                                    copies.Add(CopyTable(sourceTableName, targetTableName, (ucMergeJobsProgressField)spUnits.Children[i]));
                                }

                                if (copyEvents)
                                {
                                    //check if target event table exists:
                                    if (db.CheckIfEventTableExists(database.jobList[cbTargetJob.SelectedIndex].identifier, out bool _targetExists))
                                    {
                                        //Create Events table if not exist:
                                        if (!_targetExists)
                                            db.CreateTableEvents(database.jobList[cbTargetJob.SelectedIndex].identifier);

                                        // Event tables are named by the job identifier plus
                                        // "_Events"; the target table is created first when
                                        // missing.
                                        string sourceTableName = database.jobList[cbSourceJob.SelectedIndex].identifier + "_Events";
                                        string targetTableName = database.jobList[cbTargetJob.SelectedIndex].identifier + "_Events";
                                        //copy table:
                                        copies.Add(CopyTable(sourceTableName, targetTableName, ucEventLogger));
                                    }
                                }

                                //update job end time and data size, on the UI thread once every copy has ended without error
                                int targetIndex = cbTargetJob.SelectedIndex, sourceIndex = cbSourceJob.SelectedIndex;
                                // The indices are captured so the continuation updates the jobs
                                // chosen at merge time even if a combo box changes meanwhile. The
                                // continuation is scheduled on the UI context because it touches
                                // controls. IsFaulted is tested first, because reading Result on a
                                // faulted task throws. The method returns before the copies end.
                                Task.WhenAll(copies).ContinueWith(copied =>
                                {
                                    // The job row gets the source's stop time and the sum of both
                                    // data sizes, but only stopJob is updated in memory.
                                    if (!copied.IsFaulted && copied.Result.All(x => x) && db.UpdateJobListTable(database.jobList[targetIndex].identifier, database.jobList[sourceIndex].stopJob, database.jobList[targetIndex].dataSize_kB + database.jobList[sourceIndex].dataSize_kB))
                                    {
                                        //update global variable:
                                        database.jobList[targetIndex].stopJob = database.jobList[sourceIndex].stopJob;
                                        ucUpdateJobEndTime.ShowText(dictionary.Translate("OK"), false);
                                    }
                                    else
                                        ucUpdateJobEndTime.ShowText(dictionary.Translate("Error"), true);
                                }, TaskScheduler.FromCurrentSynchronizationContext());
                            }
                        }
                        else
                        {
                            ucCheckDBSpace.ShowText(dictionary.Translate("NotEnoughSpace"), true);
                        }
                    }
                }
                else
                {
                    // A failed time check shows an error but does not set error, so it does not
                    // affect the returned value or btnMerge.
                    ucTimeCheck.ShowText(dictionary.Translate("Error"), true);
                }
            }

            btnMerge.IsEnabled = !error;
            return !error;
        }

        private void btnMerge_Click(object sender, RoutedEventArgs e)
        {
            // The merge runs only if the confirmation dialog returns true.
            if (MyMessageBox.ShowWindow(this, dictionary.Translate("AreYouSureYouWantToMergeJobs?"), dictionary.Translate("Warning!")))
            {
                CheckAndMergeJobs(false);
            }
        }

        /// <summary>
        /// Copies rows in batches of 1000 by id, from 0 through topId; for example, topId 2500
        /// gives batches starting at 0, 1000 and 2000.
        /// </summary>
        private Task<bool> CopyTable(string sourceTableName, string targetTableName, ucMergeJobsProgressField userControl)
        {
            int maxRecordPerQuery = 1000;
            // The copy runs off the UI thread, so every change to the progress control goes
            // through Dispatcher.BeginInvoke. The task's result tells whether the copy succeeded.
            Task<bool> task1 = new Task<bool>(() =>
            {
                int topId;
                bool error = false;
                // If the top id cannot be read, the task returns false without touching the
                // progress field.
                if (db.ReadTopId(sourceTableName, out topId))
                {
                    List<string> fieldNames = db.ReadColumnNames(sourceTableName);
                    // A table with one column or none is skipped, yet still counts as a success.
                    if (fieldNames.Count > 1)
                    {
                        // A leading id column is removed, so it is not part of the copied column
                        // list.
                        if (fieldNames[0].ToLower() == "id")
                        {
                            fieldNames.RemoveAt(0);
                        }

                        for (int i = 0; i <= topId; i += maxRecordPerQuery)
                        {
                            // Progress is (i + 1) / topId; for example, i = 1000 with topId 2500
                            // shows about 0.4.
                            Dispatcher.BeginInvoke(new Action(() => { userControl.ShowProgress(((double)(i + 1)) / topId, false); }));
                            string strFieldNames = db.PrepareChannelNamesString(fieldNames, false);

                            // The first failed batch stops the loop, leaving earlier batches
                            // already copied in the target table.
                            if (!db.CopyRecords(sourceTableName, targetTableName, strFieldNames, i, maxRecordPerQuery))
                            {
                                error = true;
                                break;
                            }
                            // A 10 ms pause between batches.
                            System.Threading.Thread.Sleep(10);
                        }
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Progress is set to full only on success; after a failure the bar
                            // keeps its last value.
                            if (!error)
                                userControl.ShowProgress(1, false);
                        }));
                    }
                }
                else error = true;
                return !error;
            });
            task1.Start();
            return task1;
        }
    }
}

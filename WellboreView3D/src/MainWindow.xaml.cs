/*
 * Runs a job simulation from the main window and opens helper programs or a context menu from UI
 * events. InitJobSim prepares the sampling combo box and chooses between overwriting the selected
 * simulated job and creating a new one. btnGenerateJobData_Click creates or reuses a job entry,
 * then GenerateData runs on a background thread. It turns the pumping schedule into per-second
 * slurry totals and flow rates with GetSlurryTotalAndRate, feeds the sampled records through
 * wellboreData, queues one SQL insert per record and writes the queue in batches. AddEvents then
 * records stage-start and job-end events. The selected job is held in the shared selectedDbIndex
 * and selectedJobIndex, which most handlers read as a pair.
 */
using dct;
using dravevo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Threading;
using LightningChartLib.WPF.Charting.Axes;

namespace WellboreView3D
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sets up the simulation panel. It uses the selected job only when one is selected and
        /// flagged as a simulation; otherwise it switches to creating a new simulated job.
        /// </summary>
        void InitJobSim()
        {
            // Sampling choices: the generator keeps one record every N simulated seconds.
            int[] samplingData = { 1, 3, 10, 60 };
            // A stored value of zero counts as unset and becomes 10, the third choice.
            if (ldData.bottomHoleSettings.JobSimulationSampling == 0) ldData.bottomHoleSettings.JobSimulationSampling = samplingData[2];
            // The combo box is filled only while empty, so calling this again does not duplicate
            // items. If the stored value matches none of the choices, nothing is selected.
            if (cbJobSimulationSampling.Items.Count == 0)
            {
                for (int x = 0; x < samplingData.Count(); x++)
                {
                    cbJobSimulationSampling.Items.Add(samplingData[x]);
                    if (samplingData[x] == ldData.bottomHoleSettings.JobSimulationSampling) cbJobSimulationSampling.SelectedIndex = x;
                }
            }

            // The count and index checks come first so the indexing after them only runs on a
            // valid selection.
            if (dbList.Count > 0 && selectedDbIndex != -1 && selectedJobIndex != -1 && dbList[selectedDbIndex].jobList[selectedJobIndex].isJobSimulation)
            {
                tbJobSimulationName.Text = dbList[selectedDbIndex].jobList[selectedJobIndex].name;
                rbOverwriteSimulation.IsChecked = true;
            }
            else
            {                
                // The default name uses the current local time in the culture's default format, so
                // names differ between runs.
                tbJobSimulationName.Text = "SIM " + DateTime.Now.ToString();
                // With no simulated job selected there is nothing to overwrite, so the choice
                // panel stays disabled until a generation run re-enables it.
                spGenerateOrOverwrite.IsEnabled = false;
                rbGenerateNewSimulation.IsChecked = true;
                // Clearing both indices marks that no job is selected, which the open-program
                // handlers check before adding a selected job argument.
                selectedDbIndex = -1; selectedJobIndex = -1;
            }           
        }
        private void rbOverwriteSimulation_Checked(object sender, RoutedEventArgs e)
        {
            // The name is copied only when a job is selected, so the text box keeps its current
            // value otherwise.
            if (selectedDbIndex != -1 && selectedJobIndex != -1)
            {
                tbJobSimulationName.Text = dbList[selectedDbIndex].jobList[selectedJobIndex].name;
            }
        }
        private void rbGenerateNewSimulation_Checked(object sender, RoutedEventArgs e)
        {
            tbJobSimulationName.Text = "SIM " + DateTime.Now.ToString();
        }
        private void btnJobData_Click(object sender, RoutedEventArgs e)
        {
            JobSettings(false);
        }
        private void btnGenerateJobData_Click(object sender, RoutedEventArgs e)
        {
            // Without a valid licence, generation stops here with a demo-mode message and no
            // database is touched.
            if (!licStatus.valid)
            {
                MessageBox.Show(dictionary.Translate("NotAvailableInDemoMode!"), dictionary.Translate("DemoMode"));
                return;
            }

            string timestampIdentifier = string.Empty;
            string simName = tbJobSimulationName.Text;

            // The combo box items were added as ints, so the cast unboxes the chosen sampling
            // interval.
            if (cbJobSimulationSampling.SelectedItem != null) ldData.bottomHoleSettings.JobSimulationSampling =(int) cbJobSimulationSampling.SelectedItem;
            if (rbOverwriteSimulation.IsChecked == true)
            {
                // Overwriting reuses the currently selected job, so both indices must already
                // point at it.
                timestampIdentifier = dbList[selectedDbIndex].jobList[selectedJobIndex].identifier;
                GenerateData();
            }
            else //  ClearAndGenerateData
            {
                //  create new job simulation
                timestampIdentifier = DB.GetIdentifier(DateTime.Now);
                // A new job needs its own row in the job list table and its own unit list table,
                // created in that order before any data is generated.
                string cs = DB.GetConnectionString(mainData);
                DB simDB = new DB(cs, mainData);
               
                if (simDB.InsertIntoJobListTable(timestampIdentifier, simName, RoleInSystem.PrimaryServer, 0, Constants.JOBTYPE_SIMULATION))
                {
                    if (simDB.UpdateJobListTable(timestampIdentifier, DateTime.Now))
                    {
                        // With no database entry yet, one is added for the local machine;
                        // otherwise the first entry's job list is refreshed so it includes the new
                        // job.
                        if (dbList.Count == 0)
                        {
                            //  if there never was simulated job before, create database
                            dbList.Add(new DatabaseType() { ip = Environment.MachineName, port = mainData.SQLServerName, jobList = simDB.ReadJobList() });                           
                        }
                        else dbList[0].jobList = simDB.ReadJobList();
                        // Generation reads the job at these indices, so the first job of the
                        // refreshed list becomes the target.
                        selectedDbIndex = 0;
                        selectedJobIndex = 0;
                        
                        bool exists = false;
                        // CheckIfTableExists reports success and existence separately. If the
                        // check fails, or the table already exists, no data is generated.
                        if (simDB.CheckIfTableExists((timestampIdentifier + "UnitList"), out exists))
                        {
                            if (!exists)
                            {
                                if (simDB.CreateTableUnitList(timestampIdentifier))
                                {
                                    // The new job's unit list is loaded before GenerateData runs
                                    // so the job entry is complete.
                                    dbList[selectedDbIndex].jobList[selectedJobIndex].unitList = simDB.ReadUnitList(timestampIdentifier, dictionary);
                                    GenerateData();
                                }
                            }
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Finds the schedule stage covering timeMinutes and interpolates cumulative slurry
        /// linearly within it. Each stage's JobTimeMinutesDesign and JobSlurryTotalDesign are
        /// cumulative end values. Example: stage 1 ends at 10 min with 20 m3 total, and stage 2
        /// lasts 15 min to end at 25 min, adding 30 m3. At 16 min stage 2 is chosen, its start is
        /// 25 − 15 = 10, and the slurry total is 20 + 6/15 × 30 = 32. Flow rate is the stage's
        /// design average.
        /// </summary>
        bool GetSlurryTotalAndRate(List<PumpingScheduleType.PumpingStageType> schedule, double timeMinutes, out double slurryTotal, out double flowRate)
        {
            PumpingScheduleType.PumpingStageType stage = null;
            double stageStartTimeMinutes = 0.0;
            double prevSlurryTotalM3 = 0.0;

            foreach (PumpingScheduleType.PumpingStageType s in schedule)
            {
                // Stages cover half-open intervals, so a time exactly at a stage's end falls into
                // the next stage.
                if (timeMinutes >= stageStartTimeMinutes && timeMinutes < s.JobTimeMinutesDesign)
                {
                    stage = s;
                    break;
                }
                // These carry the previous stage's cumulative end time and slurry total forward to
                // the next iteration.
                stageStartTimeMinutes = s.JobTimeMinutesDesign;
                prevSlurryTotalM3 = s.JobSlurryTotalDesign;
            }
            if (stage != null)
            {
                // The interpolation start comes from the stage's own step time rather than from
                // the previous stage's end time.
                stageStartTimeMinutes = stage.JobTimeMinutesDesign - stage.StepTimeMinutesDesign;
                double dt = timeMinutes - stageStartTimeMinutes;
                slurryTotal = prevSlurryTotalM3 + dt / stage.StepTimeMinutesDesign * stage.StepSlurryTotalDesign;
                flowRate = stage.SlurryFlowRateAverageDesign;
                return true;
            }
            else
            {
                // A time at or beyond the last stage's end, or an empty schedule, yields zeros and
                // false.
                slurryTotal = 0.0;
                flowRate = 0.0;
                return false;
            }
        }

        /// <summary>
        /// Builds a simulated job from the pumping schedule on a background thread, updating the
        /// progress and saving panels through the Dispatcher as it goes.
        /// </summary>
        void GenerateData()
        {
            // The name is read here on the UI thread, because the worker thread below cannot read
            // the control directly.
            string jobName = tbJobSimulationName.Text;

            Thread thread = new Thread(() =>
            {
                MyLog.Write(mainData, "Start");

                // Raised during setup and cleared just before the generation loop; the loop stops
                // if it becomes true again.
                channelLists.listsChanged = true;

                string preparedSQLQueryPart = "";

                // These settings make the wellbore calculations take proppant concentration and
                // stage from the schedule and use a constant annulus pressure.
                ldData.bottomHoleSettings.CalculateProppantTotal = true;
                ldData.bottomHoleSettings.CalculateSlurryDensity = true;
                ldData.bottomHoleSettings.ProppantConcFromPumpingSchedule = true;
                ldData.bottomHoleSettings.ProppantConcFromSlurryDensity = false;
                ldData.bottomHoleSettings.StageFromPumpingSchedule = true;
                ldData.bottomHoleSettings.UseConstantAnnullusPressure = true;
                ldData.bottomHoleSettings.FlowRateFromSlurryTotal = false;
                // The three input channels are chosen by unit: volume, pressure and volume flow
                // rate.
                channelLists.toReadFromDatabase = new List<ChannelViewType>();
                channelLists.toReadFromDatabase.Add(new ChannelViewType() { channelUnitName = BottomHoleSettings.Units.CALC_VOLUME_UNIT });
                channelLists.toReadFromDatabase.Add(new ChannelViewType() { channelUnitName = BottomHoleSettings.Units.CALC_PRESSURE_UNIT });
                channelLists.toReadFromDatabase.Add(new ChannelViewType() { channelUnitName = BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT });

                PrepareChannelLists();


                float[] generatedOutputRecord = null;
                float[] outputV = null;
                // The column names are captured once, and every prepared insert query reuses them.
                string[] colNames = new string[channelLists.toSaveInDatabase.Count];
                for (int i = 0; i < channelLists.toSaveInDatabase.Count; i++) colNames[i] = channelLists.toSaveInDatabase[i].name;


                // The wellbore model is emptied and, when defined, refilled with the job's initial
                // fluid before any record is added.
                wellboreData.ClearRecords(0);
                if (jobData.Constants.WellboreInitialFluid != null)
                {
                    wellboreData.InitialFluid(jobData.Constants.WellboreInitialFluid);
                }
                WriteJobDataToSQL();
                // When the database cannot be prepared, the thread ends here after logging and
                // showing an error.
                if (!PrepareDatabase(out preparedSQLQueryPart))
                {
                    MyLog.Write(mainData, "Prepare database error");
                    MessageBox.Show("Prepare database error", "Error");
                    return;
                }
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                // Invoke blocks until the schedule is loaded on the UI thread, so SelectedSchedule
                // is ready for the lines below.
                Dispatcher.Invoke(new Action(() => { LoadPumpingSchedule(); }));

                DateTime simStartDateTime = DB.DateTimeFromIdentifier(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier);
                // The total length is the last stage's cumulative end time. Example: 95.5 min
                // becomes 5730 seconds, truncated toward zero.
                int simTotalSeconds = (int)(jobData.PumpingSchedule.SelectedSchedule.Last().JobTimeMinutesDesign * 60);
                // The stored size is 8 plus 8 per saved channel, times the seconds, over 1000.
                // Example: 10 channels for 3600 s gives 88 × 3600 / 1000 = 316.8.
                double oneRecordMB = (double)(8 + channelLists.toSaveInDatabase.Count * 8) * simTotalSeconds / 1000.0;
                
                DB db = new DB(mainData);
                // The job row gets its start time, the flag true and the entered name before any
                // data is written.
                db.UpdateJobListTable(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, simStartDateTime);
                db.UpdateJobListTable(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, true);
                db.UpdateJobListTable(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, jobName);

                List<dataFromSqlType> generatedInputData = new List<dataFromSqlType>();

                double simOffsetMinutes = 0.0;
                // One candidate record per simulated second. The last second sits exactly at the
                // schedule's end, where GetSlurryTotalAndRate returns false, so it is skipped.
                for (int sec = 1; sec <= simTotalSeconds; sec ++)
                {
                    dataFromSqlType rec = new dataFromSqlType();
                    simOffsetMinutes = sec  / 60.0;
                    double slurryT= 0.0;
                    double flowR = 0.0;
                    if (GetSlurryTotalAndRate(jobData.PumpingSchedule.SelectedSchedule, simOffsetMinutes, out slurryT , out flowR))
                    {
                        rec.dateTime = simStartDateTime.AddSeconds(sec);
                        rec.data = new float[3];
                        rec.data[0] = (float)slurryT; //  Slurry total
                        rec.data[1] = 0; //  Proppant total
                        rec.data[2] = (float)flowR; //  Flow rate
                        // Keeps seconds 1, 1+N, 1+2N and so on. Example: with N = 10, the kept
                        // seconds are 1, 11, 21 and onward.
                        if ((sec - 1) % ldData.bottomHoleSettings.JobSimulationSampling == 0) generatedInputData.Add(rec);
                    }                    
                }
                DateTime simEndDateTime = generatedInputData.Last().dateTime;


                // Both flags are cleared here; if other code sets either one during the loop,
                // generation stops early.
                channelLists.listsChanged = false;
                overwriteData = false;
                dataToWriteToSQL.Clear();

                Dispatcher.Invoke(new Action(() =>
                {
                    pbGeneratingData.Minimum = 0.0;
                    pbGeneratingData.Maximum = generatedInputData.Count;
                    pbGeneratingData.Value = 1;
                    gdGenerating.Visibility = Visibility.Visible;
                    gdJobSimulation.IsEnabled = false;
                    lblGeneratingDataProgress.Content = "0%";
                }));

                for (int i = 0; i < generatedInputData.Count; i++)              
                {                    
                    if (channelLists.listsChanged || overwriteData)
                    {
                        break;
                    }
                    // The lock keeps wellboreData's record buffer from changing while the new
                    // record is derived and added.
                    lock (wellboreData)
                    {
                        // The model's current rates and pressures are passed by ref, so
                        // GenerateInputRecord can adjust them before AddRecord uses them.
                        double initialRecordDischargeFlowRate = wellboreData.dischargeFlowRate;
                        double initialRecordSurfacePressure = wellboreData.surfacePressure;
                        double initialRecordAnnulusPressure = wellboreData.annulusPressure;


                        // The first record has no previous input. Later records pass the previous
                        // generated input and, when the buffer has any, the last stored wellbore
                        // record.
                        if (i == 0)
                        {
                            WellboreData.InputRecord wellboreRecord = GenerateInputRecord(generatedInputData[i], null, unitConverter,
                                                                        null, ref initialRecordDischargeFlowRate, ref initialRecordSurfacePressure, ref initialRecordAnnulusPressure);
                            wellboreData.AddRecord(wellboreRecord, initialRecordDischargeFlowRate, initialRecordSurfacePressure, initialRecordAnnulusPressure, false);
                        }
                        else
                        {
                            if (wellboreData.SurfaceVolumeBuffer.InputRecords.Count > 0)
                            {
                                WellboreData.InputRecord previousWellboreRecord = wellboreData.SurfaceVolumeBuffer.InputRecords.Last();
                                WellboreData.InputRecord wellboreRecord = GenerateInputRecord(generatedInputData[i], generatedInputData[i - 1],
                                    unitConverter, previousWellboreRecord, ref initialRecordDischargeFlowRate, ref initialRecordSurfacePressure, ref initialRecordAnnulusPressure);
                                wellboreData.AddRecord(wellboreRecord, initialRecordDischargeFlowRate, initialRecordSurfacePressure, initialRecordAnnulusPressure, false);
                            }
                            else
                            {
                                WellboreData.InputRecord wellboreRecord = GenerateInputRecord(generatedInputData[i], generatedInputData[i - 1], unitConverter,
                                                                            null, ref initialRecordDischargeFlowRate, ref initialRecordSurfacePressure, ref initialRecordAnnulusPressure);
                                wellboreData.AddRecord(wellboreRecord, initialRecordDischargeFlowRate, initialRecordSurfacePressure, initialRecordAnnulusPressure, false);
                            }
                        }
                    }
                    // The model is recalculated after each record is added, and the output is then
                    // read from it.
                    wellboreData.UpdateWellboreData();


                    generatedOutputRecord = GenerateOutputRecord();
                    // Each output record becomes one insert query, timestamped with its input
                    // record and queued for the batch writer below.
                    string preparedSQLQuery  = PrepareSQLQuery(db, preparedSQLQueryPart, generatedInputData[i].dateTime, generatedOutputRecord, colNames);
                    dataToWriteToSQL.Add(preparedSQLQuery);


                    if (outputV == null) outputV = new float[generatedOutputRecord.Length];
                    for (int j = 0; j < outputV.Length; j++) outputV[j] = generatedOutputRecord[j];                    

                    // Progress is redrawn about 20 times. Example: 1000 records update at every
                    // 50th index; with 20 or fewer records it is not redrawn during the loop.
                    if (generatedInputData.Count > 20)
                    {
                        if (i % (generatedInputData.Count / 20) == 0)
                        {
                            // Invoke is synchronous, so the lambda sees the current value of i.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                pbGeneratingData.Minimum = 0.0;
                                pbGeneratingData.Maximum = generatedInputData.Count;
                                pbGeneratingData.Value = i;
                                lblGeneratingDataProgress.Content = ((int)((double)i/generatedInputData.Count *100)).ToString() + "%";
                            }));
                        }
                    }
                }
                Dispatcher.Invoke(new Action(() =>
                {
                    pbGeneratingData.Minimum = 0.0;
                    pbGeneratingData.Maximum = generatedInputData.Count;
                    pbGeneratingData.Value = generatedInputData.Count;
                    gdGenerating.Visibility = Visibility.Hidden;
                    lblGeneratingDataProgress.Content = "100%";
                }));

                // Update queries for every schedule stage are appended after the data inserts, so
                // they run last.
                for (int i = 0; i < jobData.PumpingSchedule.SelectedSchedule.Count; i++)
                {
                    string identifier = dbList[selectedDbIndex].jobList[selectedJobIndex].identifier;
                    dataToWriteToSQL.Add(jobData.PumpingSchedule.PrepareSQLUpdateQuery(identifier, jobData.PumpingSchedule.SelectedSchedule[i]));
                }
                stopwatch.Stop();
                // Keeps the generation phase at least one second long. Example: 300 ms elapsed
                // means a 700 ms sleep.
                if (stopwatch.ElapsedMilliseconds < 1000)
                {
                    Thread.Sleep(1000-(int)(stopwatch.ElapsedMilliseconds));                    
                }

                // Queries are sent in batches of up to 500 from the front of the queue. Only the
                // executed count is removed, so a batch that executes none is retried.
                while (dataToWriteToSQL.Count > 0)
                {                    
                    Dispatcher.Invoke(new Action(() => {
                        // Above 500 records the saving bar follows the remaining queue; otherwise
                        // it shows a fixed one-third.
                        if (generatedInputData.Count > 500)
                        {
                            pbSaving.Maximum = generatedInputData.Count + 1;
                            pbSaving.Value = generatedInputData.Count - dataToWriteToSQL.Count + 1;
                            gdSaving.Visibility = Visibility.Visible;
                        }
                        else {
                            pbSaving.Maximum = 3;
                            pbSaving.Value = 1;
                        }
                        gdSaving.Visibility = Visibility.Visible;
                    }));
                    Thread.Sleep(1);
                    int numExecuted = db.ExecuteQueries(dataToWriteToSQL, 0, 500);
                    if (numExecuted > 0) dataToWriteToSQL.RemoveRange(0, numExecuted);
                }

                // Events are written after all data is saved, and they use the last generated
                // record's time as the job end.
                AddEvents(simEndDateTime);                
                Dispatcher.Invoke(new Action(() =>
                    {
                        gdSaving.Visibility = Visibility.Hidden;
                        gdJobSimulation.IsEnabled = true;
                        spGenerateOrOverwrite.IsEnabled = true;
                        // The generated job is now selected, so the panel switches to overwrite
                        // mode for the next run.
                        rbOverwriteSimulation.IsChecked = true;
                    }));
                // The job row is finished with the end time and the size estimate computed before
                // the loop.
                db.UpdateJobListTable(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, simEndDateTime, oneRecordMB);

                MyLog.Write(mainData, "End");
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Brings the stored stage-start and job-end events in line with the pumping schedule for
        /// the selected job. With the default stopDateTime, the job-end event is never added.
        /// </summary>
        void AddEvents(DateTime stopDateTime = default(DateTime))
        {
            if (ldData.bottomHoleSettings.DoNotGenerateEvents) return;

            // Events are read and written against the selected job's identifier on the selected
            // database's host.
            EventLogger events = new EventLogger(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, mainData, dbList[selectedDbIndex].ip);

            List<EventLogger.EventType> listOfEvents = null;
            // If reading the saved events fails, an empty list is used, so every event found is
            // treated as new. The braces that follow form a plain block that always runs.
            if (!events.TryGetSavedEvents(ref listOfEvents, default(DateTime), true, default(DateTime), default(DateTime))) listOfEvents = new List<EventLogger.EventType>();
            {
                for (int i = 0; i < jobData.PumpingSchedule.SelectedSchedule.Count; i++)
                {
                    // Only stages up to the schedule's current stage index get events.
                    if (i > jobData.PumpingSchedule.CurrentStageIndex) break;

                    string eventName = dictionary.Translate("PumpingStage") + " " + jobData.PumpingSchedule.SelectedSchedule[i].StepNumber + ".";
                    string name = eventName;
                    if (!string.IsNullOrWhiteSpace(jobData.PumpingSchedule.SelectedSchedule[i].Name)) name += " " + jobData.PumpingSchedule.SelectedSchedule[i].Name;

                    // Stage events are matched by message code 1000 plus the step number. Example:
                    // step 3 uses 1003.
                    int existingIndex = listOfEvents.FindIndex(p => p.TypeOfEvent == EventLogger.EventType.Types.Event && p.SenderName == "DMS" && p.MessageCode == (1000 + jobData.PumpingSchedule.SelectedSchedule[i].StepNumber));

                    // A stage with a start time gets its event created or updated; a stage without
                    // one has any matching event deleted.
                    if (jobData.PumpingSchedule.SelectedSchedule[i].StartDateTime != default(DateTime))
                    {
                        DateTime startTime = jobData.PumpingSchedule.SelectedSchedule[i].StartDateTime;
                        if (existingIndex == -1)
                        {
                            EventLogger.EventType dEvent = new EventLogger.EventType() { Datetime = startTime, Text = name, SenderName = "DMS", SenderUID = Globals.GetSenderUID(mainData) };
                            dEvent.MessageCode = 1000 + jobData.PumpingSchedule.SelectedSchedule[i].StepNumber;
                            events.SaveEvent(dEvent);
                        }
                        else
                        {
                            // An existing event is kept and refreshed only for the first stage, or
                            // when its start is not before the first stage's start. Otherwise it
                            // is deleted.
                            if (i == 0 || startTime >= jobData.PumpingSchedule.SelectedSchedule[0].StartDateTime)
                            {
                                listOfEvents[existingIndex].Datetime = startTime;
                                listOfEvents[existingIndex].Text = name;
                                listOfEvents[existingIndex].SenderName = "DMS";
                                listOfEvents[existingIndex].SenderUID = Globals.GetSenderUID(mainData);
                                listOfEvents[existingIndex].Deleted = false;
                                events.UpdateEvent(listOfEvents[existingIndex]);
                            }
                            else
                            {
                                events.DeleteEvent(listOfEvents[existingIndex]);
                            }
                        }
                    }
                    else
                    {
                        //  if startTime == default(DateTime)
                        if (existingIndex != -1)
                        {
                            events.DeleteEvent(listOfEvents[existingIndex]);
                        }
                    }
                }
            }

            // The job-end event, message code 2, is only handled outside the Wv2 mode.
            if (mode != Modes.Wv2)
            {
                // The job end must come after the last stage's start. A default stopDateTime never
                // passes this test.
                if (stopDateTime >jobData.PumpingSchedule.SelectedSchedule.Last().StartDateTime) //  needs time to start  the job
                {
                    DateTime startTime = stopDateTime;
                    string name = dictionary.Translate("JobEnd")+ ".";
                    int existingIndex = listOfEvents.FindIndex(p => p.TypeOfEvent == EventLogger.EventType.Types.Event && p.SenderName == "DMS" && p.MessageCode == (2));
                    if (existingIndex == -1)
                    {
                        EventLogger.EventType dEvent = new EventLogger.EventType() { Datetime = startTime, Text = name, SenderName = "DMS", SenderUID = Globals.GetSenderUID(mainData) };
                        dEvent.MessageCode = 2;
                        events.SaveEvent(dEvent);
                    }
                    else
                    {
                        listOfEvents[existingIndex].Datetime = startTime;
                        listOfEvents[existingIndex].Text = name;
                        events.UpdateEvent(listOfEvents[existingIndex]);
                    }
                }
            }
        }

        void btnOpenChart_Click(object sender, RoutedEventArgs e)
        {
            // Arguments are the config path and the chart view option, plus the selected job as
            // quoted "host;identifier" when one is selected.
            string appArg = Constants.DMSCONFIG + Path.Combine(mainData.mainDirectoryPath, Globals.configFolder, Globals.dmsConfigFileName);
            appArg += " " + Constants.DATAVIEWEROPTION + Constants.CHARTVIEW;
            if (selectedDbIndex != -1 && selectedJobIndex != -1)
            {
                string selectedJob = dbList[selectedDbIndex].ip + ";" + dbList[selectedDbIndex].jobList[selectedJobIndex].identifier;
                if (!String.IsNullOrEmpty(selectedJob))
                    appArg += " " + Constants.SELECTEDJOB + "\"" + selectedJob + "\"";
            }
            // The viewer executable is looked up next to the running assembly rather than in the
            // working directory.
            string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string filePath = Path.Combine(dllPath, Globals.dataViewerProgramName);

            Process proc = new Process();
            proc.StartInfo.FileName = filePath;
            proc.StartInfo.Arguments = appArg;
            proc.EnableRaisingEvents = true;
            proc.Start();           
        }

        /// <summary>
        /// Same launch pattern as the chart viewer, for the pumping schedule program. It also
        /// passes the primary server when one is set.
        /// </summary>
        void btnOpenPumpingSchedule_Click(object sender, RoutedEventArgs e)
        {
            string appArg = Constants.DMSCONFIG + Path.Combine(mainData.mainDirectoryPath, Globals.configFolder, Globals.dmsConfigFileName);
            if (!string.IsNullOrWhiteSpace(primaryServer))
                appArg += " " + Constants.PRIMARYSERVER + primaryServer;
            if (selectedDbIndex != -1 && selectedJobIndex != -1)
            {
                string selectedJob = dbList[selectedDbIndex].ip + ";" + dbList[selectedDbIndex].jobList[selectedJobIndex].identifier;
                if (!String.IsNullOrEmpty(selectedJob))
                    appArg += " " + Constants.SELECTEDJOB + "\"" + selectedJob + "\"";
            }
            string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string filePath = Path.Combine(dllPath, Globals.PumpingScheduleProgramName);

            Process proc = new Process();
            proc.StartInfo.FileName = filePath;
            proc.StartInfo.Arguments = appArg;
            proc.EnableRaisingEvents = true;
            proc.Start();            
        }

        /// <summary>
        /// Same launch pattern, for the event logger program, with only the config path and the
        /// selected job.
        /// </summary>
        void btnOpenEventLogger_Click(object sender, RoutedEventArgs e)
        {
            string appArg = Constants.DMSCONFIG + Path.Combine(mainData.mainDirectoryPath, Globals.configFolder, Globals.dmsConfigFileName);
            if (selectedDbIndex != -1 && selectedJobIndex != -1)
            {
                string selectedJob = dbList[selectedDbIndex].ip + ";" + dbList[selectedDbIndex].jobList[selectedJobIndex].identifier;
                if (!String.IsNullOrEmpty(selectedJob))
                    appArg += " " + Constants.SELECTEDJOB + "\"" + selectedJob + "\"";
            }

            string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string filePath = Path.Combine(dllPath, Globals.EventLoggerName);

            Process proc = new Process();
            proc.StartInfo.FileName = filePath;
            proc.StartInfo.Arguments = appArg;
            proc.EnableRaisingEvents = true;
            proc.Start();            
        }     

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The context menu opens only when the right button is released at exactly the point where
        /// a button was pressed. Example: pressing at (120,80) and releasing at (121,80) does not
        /// open it, so a right drag leaves the menu closed.
        /// </summary>
        private void lcuWell_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Point mousePosition = Mouse.GetPosition(lcuWell);

            if (e.ChangedButton == MouseButton.Right && (rightClickMousePosition.X == mousePosition.X && rightClickMousePosition.Y == mousePosition.Y))
            {
                cmMenu.PlacementTarget = lcuWell;
                cmMenu.Placement = PlacementMode.MousePoint;
                cmMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Records the press point for the comparison in lcuWell_MouseUp. It is stored for every
        /// button, but only right-button releases use it.
        /// </summary>
        private void lcuWell_MouseDown(object sender, MouseButtonEventArgs e)
        {
            rightClickMousePosition = Mouse.GetPosition(lcuWell);
        }

    }
}

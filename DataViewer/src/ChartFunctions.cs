using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using dravevo;
using LightningChartLib.WPF.Charting;
using static DataViewer.MainWindow;

namespace DataViewer.ChartFunctions
{
    /// <summary>
    /// Running data ranges of the chart: per series (channelsMinMax, index of the series), per Y
    /// axis (YAxes, index of the axis) and of the X axis, used by RescaleAxes and the zoom reset.
    /// </summary>
    public class CurrentAxeStateType
    {
        public class MinMaxType
        {
            public bool Initiated;
            public double Min, Max;
        }

        public List<MinMaxType> channelsMinMax = new List<MinMaxType>();
        public List<MinMaxType> YAxes = new List<MinMaxType>();
        public double XMin, XMax;

        public CurrentAxeStateType(int numberOfSeries, int numberOfYAxes)
        {
            for (int i = 0; i < numberOfSeries; i++) channelsMinMax.Add(new MinMaxType());
            for (int i = 0; i < numberOfYAxes; i++) YAxes.Add(new MinMaxType());
        }
    }

    /// <summary>
    /// Reads the records of the chart's channels from their data tables (one table per job and
    /// unit) on its own thread, first the whole job, then every second what is new, and pushes
    /// them into the chart series on the window's thread. In replay the records are shown as the
    /// replay clock, starting at the first record and running replaySpeed times real time, reaches
    /// them.
    /// </summary>
    public class ChartDataReader
    {
        private const int MAX_RECORDS_PER_READ = 2000;

        /// <summary>
        /// What the reader works for: the window (go) and the channels of its series, in series order
        /// </summary>
        public class GetDataType
        {
            public MainWindow go;
            public List<ChannelViewType> channels;
        }

        public class PointType
        {
            public DateTime dateTime;
            public double value;
            public int recordId;
        }

        private GetDataType gd;
        private LightningChart chart;
        private bool modified;
        private List<List<PointType>> data = new List<List<PointType>>();
        // per series: the next record id to read from its table
        private List<int> startIds = new List<int>();
        // the last record read, and the highest record in the tables
        private int lastId = -1;
        private int highestId = -1;
        private volatile bool stop = false;

        public bool replay = false;
        public bool replayRunning = false;
        public int replaySpeed = 30;
        private DateTime replayTime = DateTime.MinValue;

        public ChartDataReader(MainWindow go, List<ChannelViewType> channels, LightningChart chart, bool modified)
        {
            gd = new GetDataType() { go = go, channels = channels };
            this.chart = chart;
            this.modified = modified;
            foreach (var c in channels)
            {
                data.Add(new List<PointType>());
                startIds.Add(1);
            }
        }

        public void Stop()
        {
            stop = true;
        }

        /// <summary>
        /// The thread body
        /// </summary>
        public void Run()
        {
            if (gd.channels.Count == 0) return;
            DB db = new DB(DB.GetConnectionString(gd.channels[0].serverIp, gd.go.mainData), gd.go.mainData);
            while (!stop)
            {
                try
                {
                    bool any;
                    lock (data)
                    {
                        any = ReadNewRecords(db);
                    }
                    // a round without new records: the chart shows all there is
                    if (!any) gd.go.viewIsReady = true;
                    if (any && !stop) gd.go.Dispatcher.Invoke(() =>
                    {
                        lock (data)
                        {
                            if (stop) return;
                            RescaleChart();
                            gd.go.NewValues(LastValues(), data.Where(x => x.Count > 0).Select(x => x.Last().dateTime).DefaultIfEmpty().Max());
                            foreach (var d in data) d.Clear();
                        }
                    });
                }
                catch (ThreadAbortException) { return; }
                catch (Exception ex)
                {
                    if (gd.go.myLog != null) gd.go.myLog.Save("ChartDataReader: " + ex.Message);
                }
                if (!stop) Thread.Sleep(1000);
            }
        }

        // the newest value of each series read in this round (NaN where none)
        private List<float> LastValues()
        {
            return data.Select(x => x.Count > 0 ? (float)x.Last().value : float.NaN).ToList();
        }

        /// <summary>
        /// Reads up to MAX_RECORDS_PER_READ new records of each table; true when any was read
        /// </summary>
        private bool ReadNewRecords(DB db)
        {
            bool any = false;
            if (replay && replayRunning)
            {
                if (replayTime == DateTime.MinValue) replayTime = FirstRecordTime(db);
                else replayTime = replayTime.AddSeconds(replaySpeed);
            }
            int start = 0;
            while (start < gd.channels.Count)
            {
                // consecutive channels of one job and unit share a data table and a record id
                int end = start;
                while (end < gd.channels.Count && gd.channels[end].identifier == gd.channels[start].identifier && gd.channels[end].unitConnection == gd.channels[start].unitConnection) end++;
                List<ChannelViewType> group = gd.channels.GetRange(start, end - start);
                string table = DB.GetDataTableName(group[0].identifier, group[0].unitConnection);
                if (db.ReadTopId(table, out int topId))
                {
                    if (topId > highestId) highestId = topId;
                    int id = startIds[start];
                    int count = 0;
                    while (id <= topId && count < MAX_RECORDS_PER_READ && !(replay && !replayRunning))
                    {
                        float[] values = ReadLine(db, id, group, out DateTime dateTime);
                        if (values != null)
                        {
                            // in replay a record waits until the replay clock reaches it
                            if (replay && dateTime > replayTime) break;
                            for (int i = 0; i < group.Count; i++)
                                if (!float.IsNaN(values[i])) data[start + i].Add(new PointType() { dateTime = dateTime, value = values[i], recordId = id });
                            any = true;
                        }
                        id++;
                        count++;
                    }
                    for (int i = start; i < end; i++) startIds[i] = id;
                }
                start = end;
            }
            return any;
        }

        private float[] ReadLine(DB db, int id, List<ChannelViewType> group, out DateTime dateTime)
        {
            List<float> values = null;
            dateTime = default(DateTime);
            if (!db.ReadDataLineAllChannelsAt(id, group, modified, ref values, ref dateTime)) return null;
            return values.ToArray();
        }

        // time of the first record of the first channel's table (now when there is none)
        private DateTime FirstRecordTime(DB db)
        {
            string table = DB.GetDataTableName(gd.channels[0].identifier, gd.channels[0].unitConnection);
            if (db.ReadTopId(table, out int topId))
            {
                for (int id = 1; id <= topId; id++)
                {
                    if (ReadLine(db, id, gd.channels.GetRange(0, 1), out DateTime dateTime) != null) return dateTime;
                }
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Pushes the buffered points in data into the chart series and widens the stored axis
        /// ranges to cover them. Bracketed by BeginUpdate/EndUpdate so the chart redraws once, not
        /// per series.
        /// </summary>
        private void RescaleChart()
        {
            if (MainWindow.chart == null) return;
            if (MainWindow.chart.ViewXY == null) return;
            if (MainWindow.chart.ViewXY.PointLineSeries==null) return;
            chart.BeginUpdate();
            
            bool thereIsANewPoint = false;

            int seriescount = chart.ViewXY.PointLineSeries.Count;
            int xymodeArrayCrop = 0;
            // In XY mode series 0 supplies the X values for every other series, so it is skipped
            // as a plotted series.
            if (this.gd.go.xymode) xymodeArrayCrop = 1;
            // Assumes data holds at least seriescount lists and channelsMinMax has an entry for
            // each series index.
            for (int ix = xymodeArrayCrop; ix < seriescount; ix++)
            {
                if (data[ix].Count > 0)
                {
                    SeriesPoint[] sp = new SeriesPoint[data[ix].Count];
                    for (int i = 0; i < data[ix].Count; i++)
                    {
                        // The first point of a series that has no range yet sets the duration-mode
                        // offset from its timestamp.
                        if (!this.gd.go.currentAxesState.channelsMinMax[ix].Initiated)
                        {
                            this.gd.go.ldData.chartViewSettings.axisX.durationModeOffset = this.chart.ViewXY.XAxes[0].DateTimeToAxisValue(data[ix][i].dateTime);
                        }
                        sp[i].Tag = data[ix][i].recordId;
                        // In XY mode the point at index i in data[0] is the X for point i here, so
                        // data[0] must be at least as long as data[ix].
                        if (this.gd.go.xymode) sp[i].X = data[0][i].value;
                        else sp[i].X = this.gd.go.DateTimeToAxisValue(data[ix][i].dateTime, this.gd.go.GetXAxisOffset());
                        sp[i].Y = data[ix][i].value;
                        if (!this.gd.go.currentAxesState.channelsMinMax[ix].Initiated)
                        {
                            this.gd.go.currentAxesState.XMin = sp[i].X;
                            // X gets a span of 1 from the first point so the X range is never
                            // zero-width.
                            this.gd.go.currentAxesState.XMax = sp[i].X + 1;
                            this.gd.go.currentAxesState.channelsMinMax[ix].Min = sp[i].Y;
                            this.gd.go.currentAxesState.channelsMinMax[ix].Max = sp[i].Y;

                            // Seeding the shared Y axis from this channel resets whatever range
                            // other channels on that axis had already stored.
                            this.gd.go.currentAxesState.YAxes[this.gd.channels[ix].yAxisId - 1].Min = sp[i].Y;
                            this.gd.go.currentAxesState.YAxes[this.gd.channels[ix].yAxisId - 1].Max = sp[i].Y;
                            thereIsANewPoint = true;
                        }
                        else
                        {
                            if (sp[i].X > this.gd.go.currentAxesState.XMax) this.gd.go.currentAxesState.XMax = sp[i].X;
                            if (sp[i].Y < this.gd.go.currentAxesState.channelsMinMax[ix].Min) this.gd.go.currentAxesState.channelsMinMax[ix].Min = sp[i].Y;
                            if (sp[i].Y > this.gd.go.currentAxesState.channelsMinMax[ix].Max) this.gd.go.currentAxesState.channelsMinMax[ix].Max = sp[i].Y;
                        }
                        // Set only after the first point, so later points in the same batch take
                        // the widening branch.
                        if (!this.gd.go.currentAxesState.channelsMinMax[ix].Initiated) this.gd.go.currentAxesState.channelsMinMax[ix].Initiated = true;
                    }
                    chart.ViewXY.PointLineSeries[ix].AddPoints(sp, false);

                }
            }
            // A freshly initialised series fits the view first, then forces a full rescale of all
            // axes.
            if (thereIsANewPoint)
            {
                // InFunction marks the ZoomToFit as a rescale started here, and is replaced by All
                // right after it.
                this.gd.go.rescalingMode = RescalingMode.InFunction;
                chart.ViewXY.ZoomToFit();
                this.gd.go.rescalingMode = RescalingMode.All;
                this.gd.go.RescaleAxes(true);
            }
          
            lastId = gd.go.GetTheHighestValue(startIds);

            // A full rescale is forced unless highestId equals lastId or lastId - 1; e.g. with
            // lastId 50, 49 and 50 keep the lighter rescale, while 48 or 51 force a full one.
            if (highestId < lastId - 1 || highestId > lastId)
            {
                this.gd.go.rescalingMode = RescalingMode.All;
                this.gd.go.RescaleAxes(true);
            }
            else
            {
                this.gd.go.RescaleAxes(false);
            }

            chart.IsEnabled = true;
            chart.EndUpdate();
        }
    }
}

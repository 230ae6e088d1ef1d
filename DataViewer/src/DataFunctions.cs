using System;
using System.Collections.Generic;
using System.Threading;
using dravevo;

namespace DataViewer.DataFunctions
{
    /// <summary>
    /// Reads the newest record of the digital view's channels every second on its own thread (the
    /// top row of each job's and unit's data table) and hands the values, in channel order, to the
    /// window on its thread. The channel list is the window's own: a change of the channels is
    /// read from the next round on.
    /// </summary>
    public class DigitalViewDataReader
    {
        private MainWindow go;
        private List<ChannelViewType> channelList;
        private volatile bool stop = false;

        public DigitalViewDataReader(MainWindow go, List<ChannelViewType> channels)
        {
            this.go = go;
            channelList = channels;
        }

        public void Stop()
        {
            stop = true;
        }

        public void Run()
        {
            while (!stop)
            {
                try
                {
                    List<ChannelViewType> channels = new List<ChannelViewType>(channelList);
                    bool modified = go.showModifiedData;
                    DB db = channels.Count == 0 ? null : new DB(DB.GetConnectionString(channels[0].serverIp, go.mainData), go.mainData);
                    List<float> values = new List<float>();
                    DateTime newest = default(DateTime);
                    int start = 0;
                    while (start < channels.Count)
                    {
                        int end = start;
                        while (end < channels.Count && channels[end].identifier == channels[start].identifier && channels[end].unitConnection == channels[start].unitConnection) end++;
                        List<ChannelViewType> group = channels.GetRange(start, end - start);
                        List<float> line = null;
                        DateTime dateTime = default(DateTime);
                        // a table without records (or unreadable) gives no values (NaN)
                        if (!(db.ReadTopId(DB.GetDataTableName(group[0].identifier, group[0].unitConnection), out int topId) && topId > 0
                            && db.ReadDataLineAllChannelsAt(topId, group, modified, ref line, ref dateTime)))
                        {
                            line = new List<float>();
                            foreach (var c in group) line.Add(float.NaN);
                        }
                        else if (dateTime > newest) newest = dateTime;
                        values.AddRange(line);
                        start = end;
                    }
                    if (!stop) go.Dispatcher.Invoke(() => go.NewValues(values, newest));
                }
                catch (ThreadAbortException) { return; }
                catch (Exception ex)
                {
                    if (go.myLog != null) go.myLog.Save("DigitalViewDataReader: " + ex.Message);
                }
                if (!stop) Thread.Sleep(1000);
            }
        }
    }
}

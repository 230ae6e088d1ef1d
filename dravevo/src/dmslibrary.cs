/*
 * Collects channel definitions from saved .cfg window files and manages timestamped log folders.
 * WindowTemplates deserializes each .cfg file and merges its channel lists without duplicates.
 * MyLog works on a log folder under a main directory: CreateFolder adds a subfolder named from the
 * current time, GetLastDirectory picks the newest subfolder by creation time, Write appends lines
 * to a per-process file there, and RemoveOldLogs deletes the oldest subfolders. Nothing is logged
 * until the log folder and a subfolder exist, since neither CreateFolder nor Write creates the log
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static dravevo.CoiledTubingSettings;
using dct;
using System.Diagnostics;
using System.Windows;
namespace dravevo
{
    public class dmslibrary
    {
        public dmslibrary()
        {


        }
    }
    public class WindowTemplates
    {
        /// <summary>
        /// Returns an empty list when the folder is missing; subfolders are not searched.
        /// </summary>
        static public List<ChannelViewType> GetAllChannels(string folder)
        {
          
            if(Directory.Exists(folder))
            {
                
                List<string> files = Directory.GetFiles(folder).ToList();
                return GetAllChannels(files);
            }
            return new List<ChannelViewType>();
        }

        /// <summary>
        /// Reads only files whose extension is exactly .cfg (the comparison is case-sensitive),
        /// skips files that deserialize to null or have no channel list, and keeps the first
        /// channel seen for each unitName and channelName pair, in the order the files are given.
        /// </summary>
        static public List<ChannelViewType> GetAllChannels(List<string> files)
        {
            List<ChannelViewType> outputList = new List<ChannelViewType>();

            if (files == null) return outputList;
            
            if (files.Count == 0) return outputList;
            foreach (var f in files)
            {
                string filename = Path.GetFileName(f);
                if (Path.GetExtension(f) == ".cfg")
                {
                    var savedData = Serialization.DeserializeObject<LDData>(f);
                    if (savedData == null) continue;
                    if (savedData.channelList == null) continue;
                    foreach (var channel in savedData.channelList)
                    {
                        if (!outputList.Exists(x => x.unitName == channel.unitName && x.channelName == channel.channelName))
                        {
                            outputList.Add(channel); 
                        }
                    }

                }
            }
            return outputList;
        }
    }

    public class MyLog
    {
        const int MAXLOGLINES = 10000;
        string ip;
        string mainDirectoryPath;
        string logFolder;
        public bool UdpEnabled = false;
        string filename = "";
        public MyLog( MainData mainData, string filename)
        {
            this.ip = mainData.myIp;
            this.mainDirectoryPath = mainData.mainDirectoryPath ;
            this.logFolder = mainData.logFolder;
            this.filename = filename;
        }
        public MyLog(string ip, string mainDirectoryPath, string logFolder,  string filename)
        {
            this.ip = ip;
            this.mainDirectoryPath = mainDirectoryPath;
            this.logFolder = logFolder;
            this.filename = filename;
        }

        void MyLogInit()
        {


       
        }

        /// <summary>
        /// Repeatedly deletes the subfolder with the earliest creation time and re-reads the
        /// listing until at most nrOfLogsToKeep remain. Example: with 12 subfolders and
        /// nrOfLogsToKeep 10, two passes delete the two oldest.
        /// </summary>
        public void RemoveOldLogs(int nrOfLogsToKeep)
        {
            string logFolderPath = Path.Combine(mainDirectoryPath, logFolder);

            if (!Directory.Exists(logFolderPath))
                return;
        
        string[] directories = Directory.GetDirectories(logFolderPath);
            int n = directories.Length;
            while (n > nrOfLogsToKeep)
            { 
                // Starting from the current time means only folders created before now can be
                // picked; if none is, oldestDirn stays empty, Directory.Delete throws, and the
                // catch below ends the method.
                DateTime oldest = DateTime.Now;
                string oldestDirn = "";
                foreach (string directoryPath in directories)
                {
                    DirectoryInfo info = new DirectoryInfo(directoryPath);
                    if (info.CreationTime < oldest)
                    {
                        oldest = info.CreationTime;
                        oldestDirn = directoryPath;
                    }
                }
                try
                {
                    Directory.Delete(oldestDirn, true);
                }
                catch
                {
                    // A delete failure ends the cleanup and leaves the remaining folders in place,
                    // so the loop does not keep picking the same folder.
                    return ;
                }
                directories = Directory.GetDirectories(logFolderPath);
                n = directories.Length;
            }
        }
        public void CreateFolder()
        {
            CreateFolder(this.mainDirectoryPath, this.logFolder);

        }

        static public void CreateFolder(MainData mainData)
        {
            CreateFolder(mainData.mainDirectoryPath, mainData.logFolder);

        }
        /// <summary>
        /// Does nothing when the log folder is missing. The subfolder is named yyyyMMdd_HHmmss from
        /// local time, so calls within the same second reuse one folder.
        /// </summary>
        static public void CreateFolder(string mainDirectoryPath, string logFolder)
        {
            string logFolderPath = Path.Combine(mainDirectoryPath, logFolder);
            if (!Directory.Exists(logFolderPath))
                return;
            string timeDirectoryPath = Path.Combine(logFolderPath, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            if (!Directory.Exists(timeDirectoryPath))
                Directory.CreateDirectory(timeDirectoryPath);

        }

       /// <summary>
       /// Returns false with an empty logDirectory when the log folder is missing or has no
       /// subfolders; otherwise returns true with the subfolder that has the latest creation time,
       /// and the first one listed wins ties.
       /// </summary>
       static public bool GetLastDirectory(string mainDirectoryPath, string logFolder , out string logDirectory)
        {
            logDirectory = "";
            string logFolderPath = Path.Combine(mainDirectoryPath, logFolder);
            if (!Directory.Exists(logFolderPath))
                return false;
            string[] directories = Directory.GetDirectories(logFolderPath);
            if (directories.Length == 0)
                return false;
            DateTime lastCreatedDate ;
            lastCreatedDate = new DateTime();
            foreach (string dirPath in directories)
            {
                DirectoryInfo dir = new DirectoryInfo(dirPath);
                if (dir.CreationTime > lastCreatedDate)
                {
                    lastCreatedDate = dir.CreationTime;
                    logDirectory = dirPath;
                }
            }
            return true;
        }
        public void Save(string message)
        {
            Write(this.mainDirectoryPath , this.logFolder , message);
          
        }
        

        

        static public void Write(MainData mainData, string message)
        {
            if (mainData == null)
                return;
            Write(mainData.mainDirectoryPath, mainData.logFolder, message);

        }
        /// <summary>
        /// Messages go to a file named after the process name and id, so each running process
        /// writes its own file within the newest subfolder. A message is dropped silently when
        /// there is no subfolder or the append fails.
        /// </summary>
        static public void Write(string mainDirectoryPath, string logFolder, string message)
        {
            string logDirectory = "";
            if (!GetLastDirectory(mainDirectoryPath, logFolder, out logDirectory))
                return;
            Process objCurrent = Process.GetCurrentProcess();
            string fn   = objCurrent.ProcessName + "_" + objCurrent.Id.ToString() +
                         ".txt";
            string filename = Path.Combine(logDirectory, fn);
            string mlog = DateTime.Now.ToString("yyyy:MM:dd HH:mm:ss.fff") + "> " + message;
            try
            {
                File.AppendAllText(filename, mlog + Environment.NewLine );
                  
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the same per-process path that Write uses, or returns "e" when no log subfolder
        /// is found; unlike Write, it dereferences mainData without a null check.
        /// </summary>
        static public string Filename(MainData mainData)
        {
            string logDirectory = "";
            if (!GetLastDirectory(mainData.mainDirectoryPath, mainData.logFolder, out logDirectory))
                return "e" ;
            Process objCurrent = Process.GetCurrentProcess();
            string fn = objCurrent.ProcessName + "_" + objCurrent.Id.ToString() +
                         ".txt";
            return Path.Combine(logDirectory, fn);
        }

    }
}

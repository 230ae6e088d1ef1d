/*
 * Keeps two parallel sets of report options, one for the standard report and one for the extended
 * report, stored as two-element arrays. ExtendedReport switches reportType between 0 and 1. Each
 * indexed property reads or writes only the slot for the current type, so the mode must be set
 * before those values are read or changed. CreateReportDirectories sets the mode, derives a
 * file-system-safe folder name from the job name with ConvertJobName, and stores the folder name
 * and path in that mode's slot.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace dravevo
{
    [Serializable]
    public class JobReportSettings
    {
        /// <summary>
        /// Index into every two-element array below: 0 for the standard report, 1 for the extended
        /// report; ExtendedReport only ever stores these two values.
        /// </summary>
        int reportType = 0;
        bool[] currentWindows = new bool[] { true, true };
        string[] loadData = new string[] { "", "" };
        bool[] addDocFile = new bool[] { false, false };
        bool[] addPdfFile = new bool[] { true, true };
        bool[] addCSVFile = new bool[] { true, true };
        string[] templateFilePath = new string[] { "", "" };
        string[] currentReportDirectoryPath = new string[] { "", "" };
        string[] currentReportFolderName = new string[] { "", "" };
        public string defaultReportPath = "";
        public bool rotate = false;
        public double scale = 1.2;
        public bool ExtendedReport {
             get
            {
                return reportType > 0;
            }
            set
            {
                if (value)
                    reportType = 1;
                else
                    reportType = 0;
            }
        }
        public bool CurrentWindows
        {
            get
            {
                return currentWindows[reportType];
            }
            set
            {
                currentWindows[reportType] = value;
            }
        }
        public string LoadData
        {
            get
            {
                return loadData[reportType];
            }
            set
            {
                loadData[reportType] = value;
            }
        }
        public bool AddDocFile
        {
            get
            {
                return addDocFile[reportType];
            }
            set
            {
                addDocFile[reportType] = value;
            }
        }

        public bool AddPDFFile
        {
            get
            {
                return addPdfFile[reportType];
            }
            set
            {
                addPdfFile[reportType] = value;
            }
        }

        public bool AddCSVFile
        {
            get
            {
                return addCSVFile[reportType];
            }
            set
            {
                addCSVFile[reportType] = value;
            }
        }

        /// <summary>
        /// Derived from the current mode's template path, so it changes when ExtendedReport is
        /// switched; for example, a path ending in report.docx gives report.
        /// </summary>
        public string TemplateFilename
        {
            get
            {
                return Path.GetFileNameWithoutExtension(TemplateFilePath);
            }
        }
        public string TemplateFilePath
        {
            get
            {
                return templateFilePath[reportType];
            }
            set
            {
                templateFilePath[reportType] = value;
            }

        }
        public string CurrentReportDirectoryPath
        {
            get
            {
                return currentReportDirectoryPath[reportType];
            }
            set
            {
                currentReportDirectoryPath[reportType] = value;
            }
        }
        public string CurrentReportFolderName
        {
            get
            {
                return currentReportFolderName[reportType];
            }
            set
            {
                currentReportFolderName[reportType] = value;
            }
        }


        /// <summary>
        /// The reports directory must already exist or a NotImplementedException is thrown; only
        /// the per-job subfolder is created, and an existing one is reused.
        /// </summary>
        public void CreateReportDirectories(string reportsDirectoryPath, string jobIdentifier, string jobName, bool extendedReport)
        {
            // Set first so that the folder name and path below land in the slot for the requested
            // report type.
            ExtendedReport = extendedReport;
            if (!Directory.Exists(reportsDirectoryPath))
                throw new NotImplementedException("Directory " + reportsDirectoryPath +
                                                  " does not exists!");
               
            CurrentReportFolderName = ConvertJobName(jobName);

            CurrentReportDirectoryPath = Path.Combine(reportsDirectoryPath, CurrentReportFolderName);
            if (!Directory.Exists(CurrentReportDirectoryPath))
                Directory.CreateDirectory(CurrentReportDirectoryPath);
        }

        /// <summary>
        /// Replaces each listed separator or wildcard character, and each character from
        /// Path.GetInvalidPathChars, with an underscore, then strips trailing spaces. Example:
        /// "Job: A/B  " becomes "Job_ A/B  ", then "Job_ A_B  ", then "Job_ A_B". A name that ends
        /// up empty, such as "   " or "", becomes noname.
        /// </summary>
        public static string ConvertJobName(string nameToConvert)
        {
            string invalid = "?/\\:*?<>|;";
            char []ic = Path.GetInvalidPathChars();
            foreach (char c in ic)
                invalid += c.ToString();
            string outputName = nameToConvert;
            for (int i = 0; i < invalid.Length; i++)
            {
                outputName = outputName.Replace(invalid[i].ToString(), "_");
            }
            // Only trailing spaces are removed; leading spaces and other trailing whitespace stay.
            while(outputName.Length>0 && outputName.EndsWith(" "))
            {
                outputName = outputName.Remove(outputName.Length - 1, 1);
            }
            if (outputName.Length == 0)
                outputName = "noname";
            return outputName;
        }
    }
}

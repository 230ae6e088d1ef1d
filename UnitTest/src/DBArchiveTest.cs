using System;
using System.IO;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    /// <summary>
    /// The backup file check up to the job info line. Reading the job info itself (ParseJobInfo)
    /// names System.Windows.MessageBox, which Mono lacks, so a whole backup file can't be checked
    /// here.
    /// </summary>
    [TestClass]
    public class DBArchiveTest
    {
        [TestMethod]
        public void BackupFileCheckRefusesFilesWithoutTheBackupHeader()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            JobType job = new JobType { identifier = "20240131154507", name = "Frac 1", roleInSystem = "PrimaryServer", dataSize_kB = 1234 };
            DBArchive archive = new DBArchive(null);
            int version;
            bool identifierExists;
            JobType read;
            string errorMessage;
            try
            {
                // the backup of a job lies under year and month of its identifier
                string path = DBArchive.generateBackupFilepath(folder, job);
                Assert.AreEqual(Path.Combine(folder, "2024", "01", "20240131154507.txt"), path);
                Assert.IsFalse(DBArchive.CheckIfBackupFileAlreadyExists(folder, job));
                Assert.IsFalse(archive.CheckBackupFile(path, out version, out identifierExists, out read, out errorMessage));
                Assert.AreEqual("Sample data file does not exist!", errorMessage);

                // first line: the version; second line: the job info; then the SQL of the tables
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string jobInfo = "Job info: 20240131154507;Frac 1;PrimaryServer;2024-01-31T15:45:07.000;2024-01-31T18:00:00.000;2;1234;1";
                string[][] files =
                {
                    new[] { jobInfo },
                    new[] { "Backup file version: two", jobInfo },
                    new[] { "Backup file version: 2", "CREATE TABLE [catabase].[dbo].[20240131154507_ETH1_Data]([ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL)" },
                };
                string[] errors = { "It is not a backup file!", "It is not a backup file. Cannot parse file version!", "It is not a backup file. Cannot find job info!" };
                for (int i = 0; i < files.Length; i++)
                {
                    File.WriteAllLines(path, files[i]);
                    Assert.IsFalse(DBArchive.CheckIfBackupFileAlreadyExists(folder, job), errors[i]);
                    Assert.IsFalse(archive.CheckBackupFile(path, out version, out identifierExists, out read, out errorMessage));
                    Assert.AreEqual(errors[i], errorMessage);
                }
                Assert.AreEqual(2, version);
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}

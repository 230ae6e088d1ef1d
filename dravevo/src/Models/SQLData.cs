/*
 * Holds default settings for the SQL Server connection and for creating the database and its log
 * file, as public static fields that any code can read or overwrite.
 */
namespace dravevo.Models
{
    public class SQLData
    {
        public static string defaultServerName = "DMSSERVER";
        public static string connectionParameters = "";

        public static string defaultAdminName = "sa";
        public static string defaultAdminPassword = "<ADMIN_PASSWORD>";

        public static string defaultDatabaseName = "catabase";
        public static string defaultDBFilepath = @"C:\Program Files\Microsoft SQL Server\MSSQL16.DMSSERVER\MSSQL\DATA\catabase.mdf";
        /// <summary>
        /// Sizes and growth amounts are strings with their unit suffix ("GB", "MB", "KB" or "%").
        /// </summary>
        public static string defaultDBSize = "1GB";
        public static string defaultDBMaxSize = "1000GB";
        public static string defaultDBFilegrowth = "100MB";

        public static string defaultDBLogFilepath = @"C:\Program Files\Microsoft SQL Server\MSSQL16.DMSSERVER\MSSQL\DATA\catabase_log.ldf";
        public static string defaultDBLogSize = "1024KB";
        public static string defaultDBLogMaxSize = "100MB";
        public static string defaultDBLogFilegrowth = "10%";
    }
}

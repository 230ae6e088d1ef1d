/*
 * Builds one ReadDatabases from all the given settings with Owner set to the calling window, then
 * passes each ManageDatabase call straight through to that single instance.
 */
using System.Collections.Generic;
using System.Windows;
using dravevo;

namespace dravevo
{
    public class DatabaseManager
    {
        ReadDatabases rb;
        public DatabaseManager(Window owner, List<DatabaseType> databaseList, List<ServerIpAndPortType> serverList, MainData mainData, dct.LngDictionary dictionary, ReadDatabases.DatabaseManagementMode mode, string defaultBackupDestination, string secondBackupFolder, string currentJobIdentifier = "")
        {
            rb = new ReadDatabases(databaseList, serverList, mainData, dictionary, mode, defaultBackupDestination, secondBackupFolder, currentJobIdentifier);
            rb.Owner = owner;
        }

        public bool ManageDatabase()
        {
            return rb.ManageDatabase();
        }

    }
}

-- STAND-IN for the DMS SQL Server database "catabase" (dravevo/catabase.sql), in SQLite's
-- dialect, for dmsCloudService runs and tests (Database:Provider=Sqlite).
-- Create: sqlite3 catabase.db < stubs/catabase-sqlite.sql

-- The jobs of the DMS. stopJob is NULL while the job runs; dataTablesExist is "True"/"False";
-- type is Constants.JOBTYPE_* (0 job, 1 imported, 2 simulation, 3 unit, 4 location).
CREATE TABLE IF NOT EXISTS [joblist] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [identifier] nvarchar(50) NOT NULL,
    [name] text NULL,
    [startJob] datetime NULL,
    [stopJob] datetime NULL,
    [roleInSystem] nvarchar(50) NULL,
    [connectedUnits] int NOT NULL DEFAULT 0,
    [dataSize_kB] int NOT NULL DEFAULT 0,
    [dataTablesExist] nvarchar(5) NOT NULL DEFAULT 'True',
    [type] int NOT NULL DEFAULT 0
);

-- Per job (identifier) and unit (connection) the service reads and creates these tables:
--
-- CREATE TABLE [<identifier>UnitList] (
--     [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [connection] nvarchar(50) NOT NULL, [name] text NULL,
--     [nameUser] text NULL, [uid] nvarchar(100) NULL);
--
-- CREATE TABLE [<identifier>_<connection>_Channels] (
--     [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [name] nvarchar(100) NOT NULL, [unit] nvarchar(100) NULL,
--     [translations] text NULL, [parameters] text NULL);
--
-- CREATE TABLE [<identifier>_<connection>_Data] (
--     [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [DateTime] datetime NOT NULL, [<channel name>] real NULL, ...);

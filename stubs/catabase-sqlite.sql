-- STAND-IN for the DMS SQL Server database "catabase" (009_dravevo/catabase.sql), in SQLite's
-- dialect, for dmsCloudService runs and tests (Database:Provider=Sqlite).
-- Create: sqlite3 catabase.db < stubs/catabase-sqlite.sql

-- The jobs of the DMS (desktop dravevo.JobType). stopJob is NULL or 0001-01-01 while the job runs;
-- dataTablesExist is "True"/"False".
CREATE TABLE IF NOT EXISTS [joblist] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [identifier] nvarchar(50) NOT NULL,
    [name] nvarchar(200),
    [startJob] datetime,
    [stopJob] datetime,
    [roleInSystem] nvarchar(50),
    [connectedUnits] int,
    [dataSize_kB] int,
    [dataTablesExist] nvarchar(10),
    [type] int
);

-- Per job (identifier) and unit (connection) the service reads and creates these tables:
--
-- CREATE TABLE [<identifier>UnitList] (
--     [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [connection] nvarchar(100), [name] nvarchar(200),
--     [nameUser] nvarchar(400), [uid] nvarchar(100));
--
-- CREATE TABLE [<identifier>_<connection>_Channels] (
--     [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [name] nvarchar(100), [unit] nvarchar(100),
--     [translations] nvarchar(400), [parameters] nvarchar(400));
--
-- CREATE TABLE [<identifier>_<connection>_Data] (
--     [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [DateTime] datetime, [<channel name>] real, ...);

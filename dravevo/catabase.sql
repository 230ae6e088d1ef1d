-- catabase: the tables dravevo.DB (dravevo/src/DB.cs) reads or creates, in T-SQL (SQL Server).
-- Instance DMSSERVER, database catabase (MainData.SQLServerName / SQLDatabaseName).
--
-- Names:
--   <identifier>  job identifier = start time as yyyyMMddHHmmss (DB.GetIdentifier), e.g. 20240131154500
--   <connection>  unit connection = unit id of the units file (UnitListType.id), e.g. ETH1; DC = DataCreator unit
-- One joblist and one UnitConverter table per database; every other table is per job (its name starts
-- with the identifier, so DB.GetTablesNames/RemoveTables and DBArchive find all of a job's tables):
--   <identifier>UnitList                      units of the job                (DB.CreateTableUnitList, ReadUnitList)
--   <identifier>_<connection>_Channels        channels of one unit            (DB.GetChannelTableName, ReadChannelList)
--   <identifier>_<connection>_Data            samples of one unit             (DB.GetDataTableName, ReadDataLine ...)
--   <identifier>_<connection>_ModifiedData    edited samples: _Data's columns plus DataID = ID of the replaced _Data row
--   <identifier>_Events                       job events                      (DB.CreateTableEvents, EventLogger)
--   <identifier>_JobProperties                key/value properties of the job (JobProperties)
--   <identifier>_WellParameters               well parameters as JSON         (DB.ReadWellParameters)
--   <identifier>_PumpingScheduleChannels/Data created by PumpingScheduleType (dravevo/src/PumpingScheduleType.cs)
-- Every per-job table begins with [ID] int IDENTITY primary key (DBArchive backs tables up in that form).
-- The per-job tables below are written for the example job 20240131154500 with one unit ETH1 of two
-- channels P1 and Q1.

CREATE TABLE [dbo].[joblist](
    [id] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL,
    [identifier] [nvarchar](50) NOT NULL,
    [name] [nvarchar](MAX) NULL,
    [startJob] [datetime] NULL,
    [stopJob] [datetime] NULL,              -- NULL while the job runs
    [roleInSystem] [nvarchar](50) NULL,      -- RoleInSystem.PrimaryServer / SecondaryServer
    [connectedUnits] [int] NOT NULL DEFAULT 0,
    [dataSize_kB] [int] NOT NULL DEFAULT 0,
    [dataTablesExist] [nvarchar](5) NOT NULL DEFAULT 'True', -- text 'True'/'False' (False = archived, tables removed)
    [type] [int] NOT NULL DEFAULT 0          -- Constants.JOBTYPE_*: 0 job, 1 imported, 2 simulation, 3 unit, 4 location
);

CREATE TABLE [dbo].[UnitConverter](          -- written whole by UnitConverter.UpdateTableInSQL, in the order of units\UnitConverter.txt
    [ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL,
    [name] [nvarchar](100) NOT NULL,         -- unit key, e.g. bar
    [nameUser] [nvarchar](MAX) NULL,         -- translations "en-GB:bar,"
    [physicalSize] [nvarchar](100) NOT NULL, -- e.g. pressure
    [physicalSizeUser] [nvarchar](MAX) NULL, -- translations
    [factor] [float] NOT NULL,               -- value * factor + offset = value in the main unit of the physical size
    [offset] [float] NOT NULL
);

CREATE TABLE [dbo].[20240131154500UnitList](
    [ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL,
    [connection] [nvarchar](50) NOT NULL,
    [name] [nvarchar](MAX) NULL,
    [nameUser] [nvarchar](MAX) NULL,         -- translations
    [uid] [nvarchar](100) NULL
);

CREATE TABLE [dbo].[20240131154500_ETH1_Channels](
    [ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL,
    [name] [nvarchar](100) NOT NULL,         -- = column name in the data table
    [unit] [nvarchar](100) NULL,             -- UnitConverter.name of the stored values
    [translations] [nvarchar](MAX) NULL,     -- "en-GB:Pressure,cs-CZ:Tlak,"
    [parameters] [nvarchar](MAX) NULL        -- channel parameters of the channel-list file
);

CREATE TABLE [dbo].[20240131154500_ETH1_Data](
    [ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL,
    [DateTime] [datetime] NOT NULL,
    [P1] [real] NULL,                        -- one real column per channel, in channel order
    [Q1] [real] NULL
);

CREATE TABLE [dbo].[20240131154500_ETH1_ModifiedData]( -- made from _Data by DB.WriteModifiedValue
    [ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL,
    [DateTime] [datetime] NOT NULL,
    [P1] [real] NULL,
    [Q1] [real] NULL,
    [DataID] [int] NOT NULL                  -- ID of the _Data row it replaces; the newest edit (highest ID) counts
);

CREATE TABLE [dbo].[20240131154500_Events](
    [ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL,
    [Datetime] [datetime] NOT NULL,
    [Text] [nvarchar](MAX) NOT NULL,
    [SenderName] [nvarchar](100) NULL,       -- DMS, ...
    [SenderUID] [nvarchar](100) NULL,        -- "DMS" + licence id
    [MessageCode] [int] NOT NULL DEFAULT 0,  -- 0 user event; 2 job end; 1000+n pumping stage n
    [TypeOfEvent] [int] NOT NULL DEFAULT 0,  -- EventLogger.EventType.Types
    [IsReadOnly] [bit] NOT NULL DEFAULT 0,
    [Deleted] [bit] NOT NULL DEFAULT 0,
    [LastChange] [datetime] NOT NULL         -- time of the last insert/update/delete
);

CREATE TABLE [dbo].[20240131154500_JobProperties](
    [ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL,
    [PropertyKey] [nvarchar](100) NOT NULL,
    [PropertyName] [nvarchar](MAX) NULL,
    [PropertyValue] [nvarchar](MAX) NULL
);

CREATE TABLE [dbo].[20240131154500_WellParameters](
    [ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL,
    [Data] [nvarchar](MAX) NOT NULL          -- dravevo.WellParameters as JSON; the row with the highest ID counts
);

CREATE TABLE [dbo].[20240131154500_PumpingScheduleChannels](
    [ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL,
    [Name] [nvarchar](MAX) NOT NULL,
    [Unit] [nvarchar](MAX) NOT NULL,
    [DisplayUnit] [nvarchar](MAX) NULL,
    [Properties] [nvarchar](MAX) NOT NULL,
    [DataType] [nvarchar](MAX) NOT NULL
);

CREATE TABLE [dbo].[20240131154500_PumpingScheduleData](
    [ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL,
    [StepNumber] [real] NULL                 -- one column per schedule channel (StepNumber among them): datetime, nvarchar(MAX) or real
);

-- WaDb, the work-activity statistics database (SQLite). Its file is named by the setting
-- local.data2Db.waDbConnectionString ("Data Source=<path>"). WaDbDataProvider runs this script each
-- time it opens the database, so every statement leaves an existing database as it is.
-- Tables and columns: the 043 mappings (src/Mappings), the SQL of 040 (tbl_WebCategory,
-- tbl_WebCategoryDomain) and of 015; the view view_WebDomainWorkingType; the working types.

CREATE TABLE IF NOT EXISTS [tbl_Domain] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_Workstation] (
  [Id] INTEGER PRIMARY KEY, [DomainId] INTEGER, [Wsid] TEXT, [Dsid] TEXT, [Name] TEXT,
  [Workgroup] TEXT, [WorkstationCode] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_TimeFrame] ([Id] INTEGER PRIMARY KEY, [DateTimeFrom] DATETIME, [DateTimeTo] DATETIME);
CREATE TABLE IF NOT EXISTS [tbl_WorkstationTimeFrame] ([Id] INTEGER PRIMARY KEY, [WorkstationId] INTEGER, [TimeFrameId] INTEGER);
CREATE TABLE IF NOT EXISTS [tbl_UserDomain] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_User] ([Id] INTEGER PRIMARY KEY, [UserDomainId] INTEGER, [Name] TEXT, [Sid] TEXT);
-- One set of statistics per user and workstation time frame: Data2Db takes a second insert of a
-- pair as a file imported twice.
CREATE TABLE IF NOT EXISTS [tbl_UserTimeFrame] (
  [Id] INTEGER PRIMARY KEY, [UserId] INTEGER, [WorkstationTimeFrameId] INTEGER,
  UNIQUE ([UserId], [WorkstationTimeFrameId]));
CREATE TABLE IF NOT EXISTS [tbl_Pause] ([Id] INTEGER PRIMARY KEY, [Duration] INTEGER, [UserTimeFrameId] INTEGER);

CREATE TABLE IF NOT EXISTS [tbl_DriveName] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_Directory] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_Application] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_AppProductName] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_AppDescription] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_AppCopyright] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_ForegroundApplication] (
  [Id] INTEGER PRIMARY KEY, [UserTimeFrameId] INTEGER, [DriveNameId] INTEGER, [DirectoryId] INTEGER,
  [ApplicationId] INTEGER, [AppProductNameId] INTEGER, [AppDescriptionId] INTEGER,
  [AppCopyrightId] INTEGER, [Duration] INTEGER);

CREATE TABLE IF NOT EXISTS [tbl_Browser] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_WebDomain] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_Protocol] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_Location] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_IpAddress] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_WebBrowsing] (
  [Id] INTEGER PRIMARY KEY, [UserTimeFrameId] INTEGER, [BrowserId] INTEGER, [WebDomainId] INTEGER,
  [ProtocolId] INTEGER, [LocationId] INTEGER, [IpAddressId] INTEGER, [Duration] INTEGER);

CREATE TABLE IF NOT EXISTS [tbl_LoggingAction] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_Remote] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_UserLogging] (
  [Id] INTEGER PRIMARY KEY, [UserTimeFrameId] INTEGER, [LoggingActionId] INTEGER, [RemoteId] INTEGER,
  [Time] DATETIME);
CREATE TABLE IF NOT EXISTS [tbl_PowerAction] ([Id] INTEGER PRIMARY KEY, [Name] TEXT);
CREATE TABLE IF NOT EXISTS [tbl_WorkstationAction] (
  [Id] INTEGER PRIMARY KEY, [WorkStationTimeFrameId] INTEGER, [PowerUpActionId] INTEGER, [Time] DATETIME);

-- Working types: 040 and the viewer look them up by these names.
CREATE TABLE IF NOT EXISTS [tbl_WorkingType] ([Id] INTEGER PRIMARY KEY, [Name] TEXT NOT NULL UNIQUE);
INSERT OR IGNORE INTO [tbl_WorkingType] ([Id], [Name]) VALUES (1, 'Working'), (2, 'NonWorking'), (3, 'Neutral');

CREATE TABLE IF NOT EXISTS [tbl_AppDescriptionWorkingType] (
  [Id] INTEGER PRIMARY KEY, [UserId] INTEGER NULL, [WorkingTypeId] INTEGER NOT NULL, [AppDescriptionId] INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS [tbl_PauseWorkingType] (
  [Id] INTEGER PRIMARY KEY, [WorkingTypeId] INTEGER NOT NULL, [PauseId] INTEGER NOT NULL);
-- A working type the user set for a web domain.
CREATE TABLE IF NOT EXISTS [tbl_WebDomainWorkingType] (
  [Id] INTEGER PRIMARY KEY, [UserId] INTEGER NULL, [WorkingTypeId] INTEGER NOT NULL, [WebDomainId] INTEGER NOT NULL);

-- Web categories (040): a category has a working type; its domains are patterns like *.example.com.
-- IsChangedByUser is BOOLEAN so that it reads back as bool.
CREATE TABLE IF NOT EXISTS [tbl_WebCategory] (
  [Id] INTEGER PRIMARY KEY, [Name] TEXT, [IsChangedByUser] BOOLEAN NOT NULL DEFAULT 0, [WorkingTypeId] INTEGER);
CREATE TABLE IF NOT EXISTS [tbl_WebCategoryDomain] (
  [Id] INTEGER PRIMARY KEY, [CategoryId] INTEGER, [Domain] TEXT UNIQUE);
-- Links a web domain to its category: WebCategoryDomainId holds the tbl_WebCategory Id (040 and
-- Data2Db both write it so).
CREATE TABLE IF NOT EXISTS [tbl_WebDomainWebCategoryDomain] (
  [Id] INTEGER PRIMARY KEY, [WebDomainId] INTEGER NOT NULL, [WebCategoryDomainId] INTEGER NOT NULL);

-- The older category pair of the 043 mappings; nothing writes them.
CREATE TABLE IF NOT EXISTS [tbl_Category] ([Id] INTEGER PRIMARY KEY, [Name] TEXT, [WorkingTypeId] INTEGER NOT NULL);
CREATE TABLE IF NOT EXISTS [tbl_CategoryWebDomain] ([Id] INTEGER PRIMARY KEY, [CategoryId] INTEGER NULL, [Domain] TEXT);

-- The working type of every web domain: the rows the user set (IsSetByUser '1'), and for each
-- other domain the type of its last linked category, else Neutral (IsSetByUser '0', Id = minus
-- the domain's Id).
CREATE VIEW IF NOT EXISTS [view_WebDomainWorkingType] AS
SELECT [Id], [UserId], [WorkingTypeId], [WebDomainId], '1' AS [IsSetByUser]
FROM [tbl_WebDomainWorkingType]
UNION ALL
SELECT -wd.[Id], NULL,
  COALESCE(
    (SELECT wc.[WorkingTypeId]
     FROM [tbl_WebDomainWebCategoryDomain] link
     JOIN [tbl_WebCategory] wc ON wc.[Id] = link.[WebCategoryDomainId]
     WHERE link.[WebDomainId] = wd.[Id]
     ORDER BY link.[Id] DESC LIMIT 1),
    (SELECT [Id] FROM [tbl_WorkingType] WHERE [Name] = 'Neutral')),
  wd.[Id], '0'
FROM [tbl_WebDomain] wd
WHERE NOT EXISTS (SELECT 1 FROM [tbl_WebDomainWorkingType] t WHERE t.[WebDomainId] = wd.[Id]);

-- AppDb, the application-event database (SQLite). Its file is named by the setting
-- local.data2Db.appDbConnectionString ("Data Source=<path>"). DataProvider runs this script each
-- time it builds its session factory, so every statement leaves an existing database as it is.
-- Tables and columns: the 001 mappings (src/Mappings).

CREATE TABLE IF NOT EXISTS [Workstations] (
  [Id] INTEGER PRIMARY KEY, [WorkstationCode] UNIQUEIDENTIFIER, [Name] TEXT, [DomainName] TEXT,
  [Workgroup] TEXT, [WSid] TEXT, [DSid] TEXT, [ActivityDateTime] DATETIME, [ClientVersion] TEXT,
  [LastLoggedFullUserName] TEXT, [LastLoggedUserSid] TEXT);

-- Id is the application event's id (assigned, not generated).
CREATE TABLE IF NOT EXISTS [Events] ([Id] INTEGER PRIMARY KEY, [Type] TEXT, [Description] TEXT, [Category] TEXT);

CREATE TABLE IF NOT EXISTS [AppDataEvents] (
  [Id] INTEGER PRIMARY KEY, [WorkstationId] INTEGER, [EventId] INTEGER, [DateTime] DATETIME,
  [XmlFileName] TEXT, [AppEventNr] INTEGER);

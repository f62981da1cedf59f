-- CommunicationSecurityDb, the ClientManagementService's store of the secret each workstation
-- shares with it (SQLite). Its file is named by the setting
-- local.clientManagementService.communicationSecurityDb ("Data Source=<path>").
-- WorkstationCommunicationSecurityProvider runs this script when it is made, so it leaves an
-- existing database as it is. Code: the workstation code (Guid text); Verification: the secret
-- (Base64).

CREATE TABLE IF NOT EXISTS [Workstation] ([Code] TEXT PRIMARY KEY NOT NULL, [Verification] TEXT NOT NULL);

-- Stand-in for Microsoft SQL Server (test use only): seed data loaded at start.
-- T-SQL the stand-in understands: CREATE DATABASE, USE, CREATE TABLE, INSERT.
-- master..syslogins holds the SQL logins (plain-text passwords, test use only).
USE master;
CREATE TABLE syslogins (name NVARCHAR(128), password NVARCHAR(128));
INSERT INTO syslogins VALUES ('garranix', 'Garranix#2008');

CREATE TABLE sysdatabases (name NVARCHAR(128), dbid INT, crdate DATETIME, filename NVARCHAR(260));
INSERT INTO sysdatabases VALUES ('master', 1, '2003-04-08 09:13:36', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\master.mdf');
INSERT INTO sysdatabases VALUES ('tempdb', 2, '2011-05-02 08:00:00', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\tempdb.mdf');
INSERT INTO sysdatabases VALUES ('model', 3, '2003-04-08 09:13:36', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\model.mdf');
INSERT INTO sysdatabases VALUES ('msdb', 4, '2010-04-02 17:35:08', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\MSDBData.mdf');
INSERT INTO sysdatabases VALUES ('OSTdb', 5, '2011-05-02 09:00:00', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\OSTdb.mdf');
INSERT INTO sysdatabases VALUES ('OSCdb', 6, '2011-05-02 09:05:00', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\OSCdb.mdf');

CREATE TABLE sysaltfiles (dbid INT, fileid INT, name NVARCHAR(128), filename NVARCHAR(260));
INSERT INTO sysaltfiles VALUES (1, 1, 'master', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\master.mdf');
INSERT INTO sysaltfiles VALUES (1, 2, 'mastlog', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\mastlog.ldf');
INSERT INTO sysaltfiles VALUES (5, 1, 'OSTdb_Data', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\OSTdb.mdf');
INSERT INTO sysaltfiles VALUES (5, 2, 'OSTdb_Log', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\OSTdb_log.ldf');
INSERT INTO sysaltfiles VALUES (6, 1, 'OSCdb_Data', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\OSCdb.mdf');
INSERT INTO sysaltfiles VALUES (6, 2, 'OSCdb_Log', 'C:\Program Files\Microsoft SQL Server\MSSQL10_50.LORROLIO\MSSQL\DATA\OSCdb_log.ldf');

-- The system databases hold no tables here; msdb has no other use, so tests count connections to it.
CREATE DATABASE tempdb;
CREATE DATABASE model;
CREATE DATABASE msdb;

-- The POS database: the OSTdb OESI script is there, so it is OESI compatible; the last two
-- entries share a time, and the higher script name is the last one.
CREATE DATABASE OSTdb;
USE OSTdb;
CREATE TABLE OESI_UpdateFilesLog (ScriptName NVARCHAR(255), LogDateTime DATETIME, StoreId INT);
INSERT INTO OESI_UpdateFilesLog VALUES ('20060999_66_JHB_T_OESI_A_RunOSQLScript.sql', '2011-05-02 10:00:00', 1);
INSERT INTO OESI_UpdateFilesLog VALUES ('20110601_01_JHB_T_AddTillColumns.sql', '2011-06-01 12:30:00', 1);
INSERT INTO OESI_UpdateFilesLog VALUES ('20110715_01_JHB_T_PriceIndex.sql', '2011-07-15 08:00:00', 1);
INSERT INTO OESI_UpdateFilesLog VALUES ('20110715_02_JHB_T_PriceView.sql', '2011-07-15 08:00:00', 1);
CREATE TABLE OESI_Param (ParamName NCHAR(50), ParamValue NCHAR(100));
INSERT INTO OESI_Param VALUES ('StoreId    ', '1    ');
INSERT INTO OESI_Param VALUES ('OESIVersion', '2.3  ');
INSERT INTO OESI_Param VALUES ('Country', 'ZA');

-- The back-office database: only entries of StoreId 1 count for its last script, and it lacks
-- its own OESI script (it has the POS one), so it is not OESI compatible.
CREATE DATABASE OSCdb;
USE OSCdb;
CREATE TABLE OESI_UpdateFilesLog (ScriptName NVARCHAR(255), LogDateTime DATETIME, StoreId INT);
INSERT INTO OESI_UpdateFilesLog VALUES ('20060999_66_JHB_T_OESI_A_RunOSQLScript.sql', '2011-05-02 10:05:00', 1);
INSERT INTO OESI_UpdateFilesLog VALUES ('20110620_01_JHB_C_StoreReports.sql', '2011-06-20 09:00:00', 1);
INSERT INTO OESI_UpdateFilesLog VALUES ('20110801_01_JHB_C_OtherStore.sql', '2011-08-01 09:00:00', 2);
CREATE TABLE OESI_Param (ParamName NCHAR(50), ParamValue NCHAR(100));
INSERT INTO OESI_Param VALUES ('StoreId', '1');
INSERT INTO OESI_Param VALUES ('HeadOffice', 'JHB01');
CREATE TABLE wwwsysstatus (sysid INT, sysval NVARCHAR(255));
INSERT INTO wwwsysstatus VALUES (1, 'JHB01');
INSERT INTO wwwsysstatus VALUES (10, '4.2.1.7   ');

-- Audit tables written by Allevik.FrameWorkCore.Audit.Tool.SaveAuditData (MySQL / MariaDB),
-- in the database of the audited data (same connection, same transaction).
-- Columns as read back by Audit.Model.GetAuditLogDto.

CREATE TABLE IF NOT EXISTS `AuditData` (
  `AuditId` varchar(32) NOT NULL,
  `Ttid` varchar(50) DEFAULT NULL,
  `SysId` varchar(50) DEFAULT NULL,
  `TableName` varchar(128) DEFAULT NULL,
  `PrimaryKey` varchar(500) DEFAULT NULL,
  `TransactionId` varchar(100) DEFAULT NULL,
  `StateName` varchar(50) DEFAULT NULL,
  `IsSql` int NOT NULL DEFAULT 0,
  `Sql` varchar(2048) DEFAULT NULL,
  `UserId` varchar(50) DEFAULT NULL,
  `CreatedDate` datetime NOT NULL,
  PRIMARY KEY (`AuditId`),
  KEY `IX_AuditData_Table` (`Ttid`, `TableName`, `PrimaryKey`)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS `AuditDataLine` (
  `Id` bigint NOT NULL AUTO_INCREMENT,
  `AuditId` varchar(32) NOT NULL,
  `PropertyName` varchar(128) DEFAULT NULL,
  `NewValueFormatted` text,
  `OldValueFormatted` text,
  PRIMARY KEY (`Id`),
  KEY `IX_AuditDataLine_AuditId` (`AuditId`)
) DEFAULT CHARSET=utf8mb4;

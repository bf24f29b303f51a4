-- The database that SyncronizationDevice.aspx reads through DataFunction: tables, sample rows,
-- the site's login and the three stored procedures, whose parameters stand in the order of the code's.
DROP DATABASE IF EXISTS TimeAttendance;
CREATE DATABASE TimeAttendance;
USE TimeAttendance;

CREATE TABLE TA_Terminal (
    TerminalID INT PRIMARY KEY,
    Terminal_ReaderID VARCHAR(20) NOT NULL,
    TerminalName VARCHAR(50) NOT NULL
);
INSERT INTO TA_Terminal VALUES
    (1, '541001', 'Main Gate'), (2, '541002', 'Back Gate'), (3, '541003', 'Lobby'),
    (4, '541004', 'Canteen'), (5, '541005', 'Store'), (6, '541006', 'Workshop'),
    (7, '541007', 'Office'), (8, '541008', 'Parking');

CREATE TABLE TA_BiostarAPI (
    APIID INT AUTO_INCREMENT PRIMARY KEY,
    APIURL VARCHAR(200) NOT NULL,
    BiostarUsername VARCHAR(50) NOT NULL,
    BiostarPassword VARCHAR(50) NOT NULL,
    Createdby VARCHAR(50),
    isMainAPI INT NOT NULL
);
INSERT INTO TA_BiostarAPI (APIURL, BiostarUsername, BiostarPassword, Createdby, isMainAPI)
    VALUES ('http://127.0.0.1:8091/api/', 'admin', 'biostar', 'setup', 1);

CREATE OR REPLACE USER 'autosync'@'127.0.0.1' IDENTIFIED BY 'autosync';
GRANT EXECUTE ON TimeAttendance.* TO 'autosync'@'127.0.0.1';

DELIMITER //
CREATE PROCEDURE Proc_TA_SelectTerminalDetails(IN Type CHAR(1), IN TerminalID INT, IN UserGroupName VARCHAR(50))
    SELECT t.TerminalID, t.Terminal_ReaderID, t.TerminalName FROM TA_Terminal t
    WHERE Type = 'A' ORDER BY t.TerminalID //

CREATE PROCEDURE Proc_TA_SelectedTerminal(IN TerminalID TEXT)
    SELECT t.Terminal_ReaderID, t.TerminalID, t.TerminalName FROM TA_Terminal t
    WHERE FIND_IN_SET(t.TerminalID, TerminalID) ORDER BY t.TerminalID //

CREATE PROCEDURE Proc_TA_BiostarAPI(IN tag CHAR(1), IN APIID VARCHAR(10), IN APIURL VARCHAR(200),
    IN BiostarUsername VARCHAR(50), IN BiostarPassword VARCHAR(50), IN Createdby VARCHAR(50), IN isMainAPI VARCHAR(10))
    SELECT a.APIURL, a.BiostarUsername, a.BiostarPassword FROM TA_BiostarAPI a
    WHERE tag = 'S' AND a.isMainAPI = isMainAPI //
DELIMITER ;

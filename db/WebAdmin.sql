-- The WebAdmin database of the NEFT transactions page: loaded by run.sh at each start, so every statement can run again.
CREATE DATABASE IF NOT EXISTS WebAdmin;
CREATE USER IF NOT EXISTS 'webadmin'@'127.0.0.1' IDENTIFIED BY 'webadmin';
GRANT SELECT, EXECUTE ON WebAdmin.* TO 'webadmin'@'127.0.0.1';
USE WebAdmin;

-- The company's bank accounts that users pay into by NEFT
CREATE TABLE IF NOT EXISTS tblNEFTBankMaster (
    nId INT PRIMARY KEY,
    sBankName VARCHAR(100) NOT NULL,
    sAccountNo VARCHAR(30) NOT NULL,
    sIFSC VARCHAR(11) NOT NULL,
    sAccountType VARCHAR(20) NOT NULL,
    sBankDisplayName VARCHAR(100) NOT NULL
);
INSERT IGNORE INTO tblNEFTBankMaster VALUES
    (1, 'State Bank of India', '30012345678901', 'SBIN0000300', 'Current', 'SBI - Current'),
    (2, 'HDFC Bank', '50200012345678', 'HDFC0000060', 'Current', 'HDFC - Current'),
    (3, 'ICICI Bank', '000405012345', 'ICIC0000004', 'Escrow', 'ICICI - Escrow');

-- NEFT requests submitted by users
CREATE TABLE IF NOT EXISTS tblNEFTTransactions (
    nId INT AUTO_INCREMENT PRIMARY KEY,
    sUserId VARCHAR(50) NOT NULL,
    nBankId INT NOT NULL,
    sTxnReferenceNo VARCHAR(50) NOT NULL,
    nAmount DECIMAL(18,2) NOT NULL,
    nStatus INT NOT NULL,
    sRemarks VARCHAR(500),
    nIsActive INT NOT NULL,
    sProduct VARCHAR(20),
    dtCreated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The bank accounts: all for 0, else the one with that id
CREATE OR REPLACE PROCEDURE stp_WAGetNEFTBankMaster(IN p_nId INT)
    SELECT nId, sBankName, sAccountNo, sIFSC, sAccountType, sBankDisplayName
    FROM tblNEFTBankMaster WHERE p_nId = 0 OR nId = p_nId ORDER BY nId;

CREATE OR REPLACE PROCEDURE stp_WASaveNEFTTransaction(IN p_sUserId VARCHAR(50), IN p_nBankId INT, IN p_sTxnReferenceNo VARCHAR(50),
    IN p_nAmount DECIMAL(18,2), IN p_nStatus INT, IN p_sRemarks VARCHAR(500), IN p_nIsActive INT, IN p_sProduct VARCHAR(20))
    INSERT INTO tblNEFTTransactions (sUserId, nBankId, sTxnReferenceNo, nAmount, nStatus, sRemarks, nIsActive, sProduct)
    VALUES (p_sUserId, p_nBankId, p_sTxnReferenceNo, p_nAmount, p_nStatus, p_sRemarks, p_nIsActive, p_sProduct);

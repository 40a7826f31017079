-- Loaded into both the payment gateway DB and the OM DB: product balances, withdrawal and allocation requests.
CREATE TABLE tblPGProductBalance (sClientId VARCHAR(20), sGroupId VARCHAR(20), nProductCode INT, nBalance DOUBLE,
    PRIMARY KEY (sClientId, sGroupId, nProductCode));
CREATE TABLE tblPGFundWithdrawal (sUniqueId VARCHAR(30), nFromProduct INT, nToProduct INT, sClientId VARCHAR(20), nAmount DOUBLE,
    sUserId VARCHAR(20), sGroupId VARCHAR(20), sBankName VARCHAR(100), sAccountNo VARCHAR(30), bSendToManager TINYINT(1),
    bLoginThroughOdin TINYINT(1), bBackOffice TINYINT(1), sManagerVersion VARCHAR(20), sBankCode VARCHAR(20), sLogOnIdKey VARCHAR(60),
    sStatus CHAR(1) DEFAULT 'N', nErrorCode INT DEFAULT 0, sErrorDesc VARCHAR(200) DEFAULT '', dtRequest DATETIME DEFAULT NOW());
CREATE TABLE tblPGFundAllocation (sUniqueId VARCHAR(30), nFromProduct INT, nToProduct INT, sClientId VARCHAR(20), nAmount DOUBLE,
    sRequestType VARCHAR(5), sUserId VARCHAR(20), sGroupId VARCHAR(20), nPeriodicity BIGINT, nStatus INT, dtRequest DATETIME DEFAULT NOW());

DELIMITER //
CREATE PROCEDURE stp_PGUpdateTradingBalance(nProductCode INT, sClientId VARCHAR(20), nBalance DOUBLE, sGroupId VARCHAR(20))
BEGIN
    INSERT INTO tblPGProductBalance (sClientId, sGroupId, nProductCode, nBalance) VALUES (sClientId, sGroupId, nProductCode, nBalance)
    ON DUPLICATE KEY UPDATE nBalance = VALUES(nBalance);
END //
CREATE PROCEDURE stp_PGGetTradingBalance(nProductCode INT, sClientId VARCHAR(20), sGroupId VARCHAR(20))
BEGIN
    SELECT b.nBalance FROM tblPGProductBalance b WHERE b.nProductCode = nProductCode AND b.sClientId = sClientId AND b.sGroupId = sGroupId;
END //
CREATE PROCEDURE stp_PGInsertFundWithdrawalRequest(nFromProduct INT, nToProduct INT, sClientId VARCHAR(20), nAmount DOUBLE, sUniqueId VARCHAR(30),
    sUserId VARCHAR(20), sGroupId VARCHAR(20), sBankName VARCHAR(100), sAccountNo VARCHAR(30), bSendToManager TINYINT(1),
    bLoginThroughOdin TINYINT(1), bBackOffice TINYINT(1), sManagerVersion VARCHAR(20), sBankCode VARCHAR(20), sLogOnIdKey VARCHAR(60))
BEGIN
    INSERT INTO tblPGFundWithdrawal (sUniqueId, nFromProduct, nToProduct, sClientId, nAmount, sUserId, sGroupId, sBankName, sAccountNo,
        bSendToManager, bLoginThroughOdin, bBackOffice, sManagerVersion, sBankCode, sLogOnIdKey)
    VALUES (sUniqueId, nFromProduct, nToProduct, sClientId, nAmount, sUserId, sGroupId, sBankName, sAccountNo,
        bSendToManager, bLoginThroughOdin, bBackOffice, sManagerVersion, sBankCode, sLogOnIdKey);
END //
CREATE PROCEDURE stp_PGInsertFundAllocationRequest(nProductId INT, sClientId VARCHAR(20), nAmount DOUBLE, sUniqueId VARCHAR(30),
    sRequestType VARCHAR(5), sUserId VARCHAR(20), sGroupId VARCHAR(20), nPeriodicity BIGINT, nStatus INT)
BEGIN
    INSERT INTO tblPGFundAllocation (sUniqueId, nFromProduct, nToProduct, sClientId, nAmount, sRequestType, sUserId, sGroupId, nPeriodicity, nStatus)
    VALUES (sUniqueId, nProductId, nProductId, sClientId, nAmount, sRequestType, sUserId, sGroupId, nPeriodicity, nStatus);
END //
CREATE PROCEDURE stp_PGMoveFunds(nFromProduct INT, nToProduct INT, sClientId VARCHAR(20), nAmount DOUBLE, sUniqueId VARCHAR(30),
    sRequestType VARCHAR(5), sUserId VARCHAR(20), sGroupId VARCHAR(20))
BEGIN
    INSERT INTO tblPGFundAllocation (sUniqueId, nFromProduct, nToProduct, sClientId, nAmount, sRequestType, sUserId, sGroupId, nStatus)
    VALUES (sUniqueId, nFromProduct, nToProduct, sClientId, nAmount, sRequestType, sUserId, sGroupId, 1);
    UPDATE tblPGProductBalance b SET b.nBalance = b.nBalance + nAmount
    WHERE b.sClientId = sClientId AND b.sGroupId = sGroupId AND b.nProductCode = nFromProduct;
END //
CREATE PROCEDURE stp_PGUpdateFundWithdrawalStatus(sUserId VARCHAR(20), sUniqueId VARCHAR(30), sStatus CHAR(1), nErrorCode INT)
BEGIN
    UPDATE tblPGFundWithdrawal w SET w.sStatus = sStatus, w.nErrorCode = nErrorCode WHERE w.sUserId = sUserId AND w.sUniqueId = sUniqueId;
END //
DELIMITER ;

-- Payment gateway DB: products, periodicities, bank-product mapping, unique ids.
CREATE TABLE tblPGProductMaster (nFromProductId INT PRIMARY KEY, sProductName VARCHAR(50), sCutOffTime VARCHAR(8));
CREATE TABLE tblPGPeriodicity (nPGPeriodicityId BIGINT PRIMARY KEY, sPeriodicityName VARCHAR(50));
CREATE TABLE tblPGProductPeriodicity (nProductId INT, nPGPeriodicityId BIGINT);
CREATE TABLE tblPGUniqueID (nUniqueId BIGINT AUTO_INCREMENT PRIMARY KEY, nProductCode INT);
CREATE TABLE tblPGBankProductMapping (sProductId VARCHAR(20), sBankId VARCHAR(20), sMasterBankId VARCHAR(20), sBankName VARCHAR(100));
CREATE TABLE tblPGPrioritySettings (nProductCode INT, nPriority INT);

DELIMITER //
CREATE PROCEDURE stp_PGGetProductMaster()
BEGIN
    SELECT p.nFromProductId, p.sProductName FROM tblPGProductMaster p ORDER BY p.nFromProductId;
END //
CREATE PROCEDURE stp_PGGetPeriodicity()
BEGIN
    SELECT p.nPGPeriodicityId, p.sPeriodicityName FROM tblPGPeriodicity p ORDER BY p.nPGPeriodicityId;
END //
CREATE PROCEDURE stp_GetMappedPeriodicity(nProductId INT, sManagerVersion VARCHAR(20))
BEGIN
    SELECT m.nPGPeriodicityId FROM tblPGProductPeriodicity m WHERE m.nProductId = nProductId;
END //
CREATE PROCEDURE stp_GetUniqueID(nProductCode INT)
BEGIN
    INSERT INTO tblPGUniqueID (nProductCode) VALUES (nProductCode);
    SELECT LAST_INSERT_ID();
END //
CREATE PROCEDURE stp_PGGetBankListMappedToProduct()
BEGIN
    SELECT m.sBankId, m.sProductId, m.sMasterBankId, m.sBankName FROM tblPGBankProductMapping m;
    SELECT m.sProductId, m.sMasterBankId, m.sBankName FROM tblPGBankProductMapping m;
    SELECT DISTINCT m.sMasterBankId, m.sBankName FROM tblPGBankProductMapping m;
END //
CREATE PROCEDURE stp_PGGetPrioritySettings(sClientId VARCHAR(20), sPage CHAR(1), sGroupId VARCHAR(20))
BEGIN
    SELECT s.nProductCode FROM tblPGPrioritySettings s ORDER BY s.nPriority;
END //
CREATE PROCEDURE stp_PGGetProductBalance(sClientId VARCHAR(20), sGroupId VARCHAR(20), nDecimals INT)
BEGIN
    SELECT p.nFromProductId AS ProductId, ROUND(IFNULL(b.nBalance, 0) / 100, nDecimals) AS Balance, p.sCutOffTime AS CutOffTime
    FROM tblPGProductMaster p LEFT JOIN tblPGProductBalance b
        ON b.nProductCode = p.nFromProductId AND b.sClientId = sClientId AND b.sGroupId = sGroupId;
END //
CREATE PROCEDURE stp_GetFundAllocationData(sUserId VARCHAR(20), sUniqueId VARCHAR(30))
BEGIN
    SELECT w.sUniqueId, w.nAmount FROM tblPGFundWithdrawal w WHERE w.sUserId = sUserId AND w.sUniqueId = sUniqueId AND w.sStatus = 'A';
    SELECT w.sErrorDesc FROM tblPGFundWithdrawal w WHERE w.sUserId = sUserId AND w.sUniqueId = sUniqueId AND w.sStatus = 'R';
END //
DELIMITER ;

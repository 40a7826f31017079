-- Web admin DB: users, managers and the users' banks.
CREATE TABLE tblUser (sUserId VARCHAR(20) PRIMARY KEY, sGroupId VARCHAR(20), sManagerIP VARCHAR(40), sManagerVersion VARCHAR(20),
    bOdinUser TINYINT(1), bLoginThroughOdin TINYINT(1), sDealerCode VARCHAR(20), sGroupCode VARCHAR(20));
CREATE TABLE tblManager (sManagerIP VARCHAR(40) PRIMARY KEY, sDealerId VARCHAR(20), nStatus INT);
CREATE TABLE tblUserBank (sUserId VARCHAR(20), sGroupId VARCHAR(20), sBankId VARCHAR(20), sBankName VARCHAR(100),
    sAccountNo VARCHAR(30), sCustomerId VARCHAR(30), bWithdrawAllowed TINYINT(1), bDefault TINYINT(1));
CREATE TABLE tblUserBankTemplate (sUserId VARCHAR(20), sGroupId VARCHAR(20), sBankList VARCHAR(500));

DELIMITER //
CREATE PROCEDURE stp_WAGetUser(sUserId VARCHAR(20))
BEGIN
    SELECT u.* FROM tblUser u WHERE u.sUserId = sUserId;
END //
CREATE PROCEDURE stp_GetManagerStatus(sManagerIP VARCHAR(40))
BEGIN
    SELECT m.nStatus FROM tblManager m WHERE m.sManagerIP = sManagerIP;
END //
CREATE PROCEDURE stp_GetManagerDealerID(sManagerIP VARCHAR(40))
BEGIN
    SELECT m.sDealerId FROM tblManager m WHERE m.sManagerIP = sManagerIP;
END //
CREATE PROCEDURE stp_GetUserBankDetailsForPG(sUserId VARCHAR(20), sBankId VARCHAR(20), sGroupId VARCHAR(20))
BEGIN
    SELECT b.sBankId, b.sBankName, b.sAccountNo, b.sCustomerId, b.bWithdrawAllowed, b.bDefault FROM tblUserBank b
    WHERE b.sUserId = sUserId AND b.sGroupId = sGroupId AND (sBankId = '' OR b.sBankId = sBankId);
END //
CREATE PROCEDURE stp_WAGetUserBankDetails(sUserId VARCHAR(20), sGroupId VARCHAR(20), sBankId VARCHAR(20), sAccountNo VARCHAR(30), sProductId VARCHAR(20))
BEGIN
    SELECT b.sBankId, b.sAccountNo, b.bWithdrawAllowed FROM tblUserBank b WHERE b.sUserId = sUserId AND b.sGroupId = sGroupId
    AND (sBankId = '' OR b.sBankId = sBankId) AND (sAccountNo = '' OR b.sAccountNo = sAccountNo);
END //
CREATE PROCEDURE stp_WAGetUserBankTemplate(sUserId VARCHAR(20), sGroupId VARCHAR(20))
BEGIN
    SELECT t.sBankList FROM tblUserBankTemplate t WHERE t.sUserId = sUserId AND t.sGroupId = sGroupId;
END //
CREATE PROCEDURE stp_GetDefaultBankDetails(sUserId VARCHAR(20), sGroupId VARCHAR(20), sProductId VARCHAR(20))
BEGIN
    SELECT b.sBankId, b.sAccountNo, b.sCustomerId FROM tblUserBank b WHERE b.sUserId = sUserId AND b.sGroupId = sGroupId AND b.bDefault = 1;
END //
DELIMITER ;

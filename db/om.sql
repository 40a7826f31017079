-- OM DB: the order management server's side. Its funds rows, the allocations sent to it and the risk query requests.
CREATE TABLE tblClientFunds (sClientId VARCHAR(20), sGroupId VARCHAR(20), nPeriodicity BIGINT, sSign VARCHAR(4), sParticulars VARCHAR(50),
    nTrading DOUBLE, nIPO DOUBLE, nMutualFund DOUBLE);
CREATE TABLE tblOMSFundAllocation (sDealerId VARCHAR(20), sGroupId VARCHAR(20), sClientRmsNo VARCHAR(30), sGWRmsNo VARCHAR(60), nAmount DOUBLE,
    nUtilizedAmount DOUBLE, nPeriodicity BIGINT, sManagerId VARCHAR(40), sDealerCode VARCHAR(20), sManagerVersion VARCHAR(20), dtRequest DATETIME DEFAULT NOW());
CREATE TABLE tblRMSQSRequest (nRequestId INT AUTO_INCREMENT PRIMARY KEY, sClientId VARCHAR(20), sGroupId VARCHAR(20), sDealerCode VARCHAR(20),
    sGroupCode VARCHAR(20), nReportId INT, sMsmqPath VARCHAR(200), sManagerVersion VARCHAR(20), nOrderBook INT, nMarketSegmentId INT, dtRequest DATETIME DEFAULT NOW());
CREATE TABLE tblMarketSegment (nMarketSegmentId INT, nPeriodicity BIGINT, sSegmentName VARCHAR(50));

DELIMITER //
CREATE PROCEDURE stp_GenerateRMSQSRequest(sClientId VARCHAR(20), sGroupId VARCHAR(20), sDealerCode VARCHAR(20), sGroupCode VARCHAR(20),
    nReportId INT, sMsmqPath VARCHAR(200), sManagerVersion VARCHAR(20))
BEGIN
    INSERT INTO tblRMSQSRequest (sClientId, sGroupId, sDealerCode, sGroupCode, nReportId, sMsmqPath, sManagerVersion)
    VALUES (sClientId, sGroupId, sDealerCode, sGroupCode, nReportId, sMsmqPath, sManagerVersion);
    SELECT IF(EXISTS (SELECT 1 FROM tblClientFunds f WHERE f.sClientId = sClientId AND f.sGroupId = sGroupId), 'Y', 'N');
END //
CREATE PROCEDURE stp_GenerateRMSQSReqForMarginReport(sClientId VARCHAR(20), sGroupId VARCHAR(20), sDealerCode VARCHAR(20), sGroupCode VARCHAR(20),
    sMsmqPath VARCHAR(200), sManagerVersion VARCHAR(20), nOrderBook INT, nReportId INT, nMarketSegmentId INT)
BEGIN
    INSERT INTO tblRMSQSRequest (sClientId, sGroupId, sDealerCode, sGroupCode, nReportId, sMsmqPath, sManagerVersion, nOrderBook, nMarketSegmentId)
    VALUES (sClientId, sGroupId, sDealerCode, sGroupCode, nReportId, sMsmqPath, sManagerVersion, nOrderBook, nMarketSegmentId);
    SELECT IF(EXISTS (SELECT 1 FROM tblClientFunds f WHERE f.sClientId = sClientId AND f.sGroupId = sGroupId), 'Y', 'N');
END //
CREATE PROCEDURE stp_GetSegmentForMarginReport(sClientId VARCHAR(20), sGroupId VARCHAR(20))
BEGIN
    SELECT s.nMarketSegmentId, s.nPeriodicity FROM tblMarketSegment s;
END //
CREATE PROCEDURE stp_SendDataToOMS(sDealerId VARCHAR(20), sGroupId VARCHAR(20), sClientRmsNo VARCHAR(30), sGWRmsNo VARCHAR(60), nAmount DOUBLE,
    nUtilizedAmount DOUBLE, nPeriodicity BIGINT, sManagerId VARCHAR(40), sDealerCode VARCHAR(20), sManagerVersion VARCHAR(20))
BEGIN
    INSERT INTO tblOMSFundAllocation (sDealerId, sGroupId, sClientRmsNo, sGWRmsNo, nAmount, nUtilizedAmount, nPeriodicity, sManagerId, sDealerCode, sManagerVersion)
    VALUES (sDealerId, sGroupId, sClientRmsNo, sGWRmsNo, nAmount, nUtilizedAmount, nPeriodicity, sManagerId, sDealerCode, sManagerVersion);
END //
CREATE PROCEDURE stp_PGCheckResponse(sUniqueId VARCHAR(30))
BEGIN
    SELECT IF(EXISTS (SELECT 1 FROM tblOMSFundAllocation a WHERE a.sClientRmsNo = sUniqueId), 'Y', 'N');
END //
CREATE PROCEDURE stp_GenerateClientFundsView(sClientId VARCHAR(20), sGroupId VARCHAR(20), nSQLService INT, nPeriodicity BIGINT)
BEGIN
    WITH tLines AS (
        SELECT f.sSign, f.sParticulars, f.nTrading, f.nIPO, f.nMutualFund FROM tblClientFunds f
        WHERE f.sClientId = sClientId AND f.sGroupId = sGroupId AND (IFNULL(nPeriodicity, 0) = 0 OR f.nPeriodicity = nPeriodicity)
        UNION ALL
        SELECT 'LESS', 'Withdrawal', -a.nAmount / 100, 0, 0 FROM tblOMSFundAllocation a
        WHERE a.sDealerId = sClientId AND a.sGroupId = sGroupId AND (IFNULL(nPeriodicity, 0) = 0 OR a.nPeriodicity = nPeriodicity)
    ), tSums AS (
        SELECT l.sSign, l.sParticulars, SUM(l.nTrading) AS nTrading, SUM(l.nIPO) AS nIPO, SUM(l.nMutualFund) AS nMutualFund
        FROM tLines l GROUP BY l.sSign, l.sParticulars
    ), tTotals AS (
        SELECT IFNULL(SUM(IF(s.sSign = 'LESS', s.nTrading, 0)), 0) AS nUsedTrading, IFNULL(SUM(IF(s.sSign = 'LESS', s.nIPO, 0)), 0) AS nUsedIPO,
            IFNULL(SUM(IF(s.sSign = 'LESS', s.nMutualFund, 0)), 0) AS nUsedMutualFund, IFNULL(SUM(IF(s.sSign = 'ADD', s.nTrading, -s.nTrading)), 0) AS nFreeTrading,
            IFNULL(SUM(IF(s.sSign = 'ADD', s.nIPO, -s.nIPO)), 0) AS nFreeIPO, IFNULL(SUM(IF(s.sSign = 'ADD', s.nMutualFund, -s.nMutualFund)), 0) AS nFreeMutualFund
        FROM tSums s
    )
    SELECT v.sSign, v.sParticulars, v.nTrading, v.nIPO, v.nMutualFund, v.nTrading + v.nIPO + v.nMutualFund AS nTotal FROM (
        SELECT IF(s.sSign = 'ADD', 1, 2) AS nOrder, s.sSign, s.sParticulars, s.nTrading, s.nIPO, s.nMutualFund FROM tSums s
        UNION ALL SELECT 3, 'LESS', 'Total Utilization', t.nUsedTrading, t.nUsedIPO, t.nUsedMutualFund FROM tTotals t
        UNION ALL SELECT 4, '', 'Available Balance', NULL, NULL, NULL
        UNION ALL SELECT 5, '', 'For Trading', t.nFreeTrading, t.nFreeIPO, t.nFreeMutualFund FROM tTotals t
        UNION ALL SELECT 6, '', 'For Transfer to MF/IPO/Withdrawal', t.nFreeTrading, 0, 0 FROM tTotals t
    ) v ORDER BY v.nOrder, v.sParticulars;
END //
DELIMITER ;

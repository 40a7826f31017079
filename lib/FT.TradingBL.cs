using System;
using System.Data;
using System.Globalization;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.TradingBL
{
    /// <summary>
    /// Requests to the risk query service of the order management server; its side is the OM DB.
    /// </summary>
    public static class Reports
    {
        public static DataTable GetSegmentForMarginReport(string strOMConString, string strClientId, string strGroupId)
        {
            return DatabaseFactory.CreateDatabase(strOMConString, true).ExecuteDataSet("stp_GetSegmentForMarginReport", strClientId, strGroupId).Tables[0];
        }

        /// <summary>
        /// "Y" when the client has data for the report, "N" when none, "E" on an error.
        /// </summary>
        public static string GenerateRMSQSReqForMarginReport(string strOMConString, string strClientId, string strGroupId, string strDealerCode, string strGroupCode,
            string strMsmqPath, string strManagerVersion, int nOrderBook, int nReportId, int nMarketSegmentId, int nSQLService)
        {
            return Request(strOMConString, "stp_GenerateRMSQSReqForMarginReport", strClientId, strGroupId, strDealerCode, strGroupCode, strMsmqPath, strManagerVersion,
                nOrderBook, nReportId, nMarketSegmentId);
        }

        /// <summary>
        /// "Y" when the client has data for the report, "N" when none, "E" on an error.
        /// </summary>
        public static string GenerateRMSQSRequest(string strOMConString, string strClientId, string strGroupId, string strDealerCode, string strGroupCode,
            int nReportId, string strMsmqPath, string strManagerVersion, string strSegment)
        {
            return Request(strOMConString, "stp_GenerateRMSQSRequest", strClientId, strGroupId, strDealerCode, strGroupCode, nReportId, strMsmqPath, strManagerVersion);
        }

        private static string Request(string strOMConString, string strProcedure, params object[] objValues)
        {
            try
            {
                return Convert.ToString(DatabaseFactory.CreateDatabase(strOMConString, true).ExecuteDataSet(strProcedure, objValues).Tables[0].Rows[0][0]);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("Reports", strProcedure, ex.ToString(), "PG");
                return "E";
            }
        }
    }

    public static class CommonMethods
    {
        public static string FormatNumber(double dblNumber, int nDecimals)
        {
            return Math.Round(dblNumber, nDecimals).ToString("F" + nDecimals, CultureInfo.CurrentCulture);
        }
    }
}

/*
 * Records fund allocation and withdrawal requests in the gateway and OM databases through stored
 * procedures and hands them on to the order management server. FundWithdrawal is the main path: it
 * inserts the request, fills the instance fields, then calls SendDataToOMS. SendDataToOMS reads
 * those fields and the session user's OM connection string, so the fields must be set before that
 * call. Methods with a try block log failures and report them through a return value or
 * ErrMessage. The methods without one let exceptions through.
 */
using System;
using System.Data;
using FT;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace PGRMS
{
    /// <summary>
    /// Fund allocation and withdrawal requests to the order management server (its side is the OM DB) and the gateway DB.
    /// </summary>
    public class clsPGFundAllocation
    {
        public string DealerId;
        public string GroupId;
        public string ClientRmsNo;
        public string GWRmsNo;
        public double Amount;
        public double UtilizedAmount;
        public long Periodicity;
        public string ManagerId;
        public string DealerCode;
        public string ErrMessage;

        /// <summary>
        /// Each call builds a Database from the connection string and passes the values by
        /// position, so their order must match the procedure's parameter list.
        /// </summary>
        private static DataSet Execute(string strConnectionString, string strProcedure, params object[] objValues)
        {
            return DatabaseFactory.CreateDatabase(strConnectionString, true).ExecuteDataSet(strProcedure, objValues);
        }

        private static string Scalar(string strConnectionString, string strProcedure, params object[] objValues)
        {
            DataTable dtResult = Execute(strConnectionString, strProcedure, objValues).Tables[0];
            // Takes the first column of the first row of the first table. No rows give "", and a
            // DBNull cell also becomes "" through Convert.ToString.
            return dtResult.Rows.Count > 0 ? Convert.ToString(dtResult.Rows[0][0]) : "";
        }

        /// <summary>
        /// "0" when the manager's service runs.
        /// </summary>
        public string GetManagerStatus(string strWebAdminConString, string strManagerIP)
        {
            try
            {
                // A missing row gives "" rather than "-1". Only an exception gives "-1".
                return Scalar(strWebAdminConString, "stp_GetManagerStatus", strManagerIP);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("clsPGFundAllocation", "GetManagerStatus", ex.ToString(), "PG");
                return "-1";
            }
        }

        /// <summary>
        /// Sends the request held in the fields to the order management server of the signed-in client.
        /// </summary>
        public bool SendDataToOMS(string strManagerVersion)
        {
            try
            {
                // Needs a signed-in user in the current session. Without one, the
                // NullReferenceException lands in the catch and the call returns false with
                // ErrMessage set.
                DatabaseFactory.CreateDatabase(SessionManager.GetLoggedinUser.UserInfo.OMConString, true).ExecuteDataSet("stp_SendDataToOMS",
                    DealerId, GroupId, ClientRmsNo, GWRmsNo, Amount, UtilizedAmount, Periodicity, ManagerId, DealerCode, strManagerVersion);
                return true;
            }
            catch (Exception ex)
            {
                ErrMessage = ex.Message;
                LogWriter.WriteLog("clsPGFundAllocation", "SendDataToOMS", ex.ToString(), "PG");
                return false;
            }
        }

        public bool UpdateFundWithdrawalStatus(string strConnectionString, string strUserId, string strUniqueId, string strStatus, int nErrorCode)
        {
            try
            {
                // The procedure's result is discarded, so true only means no exception was raised.
                Execute(strConnectionString, "stp_PGUpdateFundWithdrawalStatus", strUserId, strUniqueId, strStatus, nErrorCode);
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("clsPGFundAllocation", "UpdateFundWithdrawalStatus", ex.ToString(), "PG");
                return false;
            }
        }

        public bool UpdateFundWithdrawalStatusInManager(string strOMConString, string strUserId, string strUniqueId, string strStatus, int nErrorCode)
        {
            return UpdateFundWithdrawalStatus(strOMConString, strUserId, strUniqueId, strStatus, nErrorCode);
        }

        /// <summary>
        /// Products in the order in which they give funds.
        /// </summary>
        public DataTable PGPrioritySettings(string strPGConString, string strClientId, string strOdinPage, string strGroupId)
        {
            return Execute(strPGConString, "stp_PGGetPrioritySettings", strClientId, strOdinPage, strGroupId).Tables[0];
        }

        /// <summary>
        /// Balance of a product, in paise.
        /// </summary>
        public double ProductBalance(string strConnectionString, string strClientId, int nProductCode, string strGroupId)
        {
            string strBalance = Scalar(strConnectionString, "stp_PGGetTradingBalance", nProductCode, strClientId, strGroupId);
            return strBalance.Length > 0 ? Convert.ToDouble(strBalance) : 0;
        }

        public string UniqueRefrenceNo(string strPGConString)
        {
            return Scalar(strPGConString, "stp_GetUniqueID", 12);
        }

        /// <summary>
        /// Records an allocation of dblAmount (rupees; negative withdraws) from one product to another and sends it to the
        /// order management server for the periodicity of the second; "Y" when sent, "N" when not.
        /// </summary>
        public string FundWithdrawal(string strUniqueId, string strManagerIP, string strOMConString, string strPGConString, string strWebAdminConString,
            string strClientId, string strGroupId, string strFromProduct, string strToProduct, double dblAmount, bool bOdinUser, string strManagerVersion)
        {
            try
            {
                // The amount goes in as paise, so 250.75 rupees becomes 25075, and a negative
                // amount stays negative. The same array feeds both inserts, so the OM row matches
                // the gateway row. A non-numeric product id throws here and the method returns
                // "N".
                object[] objRequest = { Convert.ToInt32(strFromProduct), strClientId, dblAmount * 100, strUniqueId, "FA", strClientId, strGroupId, Convert.ToInt64(strToProduct), 0 };
                Execute(strPGConString, "stp_PGInsertFundAllocationRequest", objRequest);
                if (bOdinUser)
                {
                    // The inserts and the send are separate calls with no shared transaction in
                    // this code. A failure after the first insert leaves that row written while
                    // the method returns "N".
                    Execute(strOMConString, "stp_PGInsertFundAllocationRequest", objRequest);
                }
                DealerId = strClientId;
                GroupId = strGroupId;
                ClientRmsNo = strUniqueId;
                // Builds the manager dealer id, an underscore and the unique id, so "D01" and
                // "000123" give "D01_000123". With no row for the manager IP the value becomes
                // "_000123".
                GWRmsNo = Scalar(strWebAdminConString, "stp_GetManagerDealerID", strManagerIP) + "_" + strUniqueId;
                Amount = dblAmount * 100;
                UtilizedAmount = 0;
                Periodicity = Convert.ToInt64(strToProduct);
                ManagerId = strManagerIP;
                DealerCode = "";
                // SendDataToOMS logs and absorbs its own failures, so an "N" can come from it or
                // from this method's catch.
                return SendDataToOMS(strManagerVersion) ? "Y" : "N";
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("clsPGFundAllocation", "FundWithdrawal", ex.ToString(), "PG");
                return "N";
            }
        }

        /// <summary>
        /// "Y" when the order management server holds the request.
        /// </summary>
        public string CheckResponse(string strUniqueId, string strOMConString, string strPGConString)
        {
            // Anything other than "Y", including "" when no row exists, means the request isn't
            // held. Exceptions aren't caught here.
            return Scalar(strOMConString, "stp_PGCheckResponse", strUniqueId);
        }
    }
}

/*
 * Sends a fund withdrawal alert as a form post to the alert URL from the settings. It logs the
 * client id with the reply and returns true whenever any reply came back.
 */
using System.Collections.Generic;
using System.Configuration;
using FT;
using FT.GenericBL;

namespace eBuzzBL
{
    public static class Message
    {
        /// <summary>
        /// Sends the fund withdrawal alert to the alert service (EBUZZ_ALERT_URL).
        /// </summary>
        public static bool SendFundWithdraw(string strClientId, string strGroupId, string strProductName, string strAmount, string strDateTime, string strStatus, string strReferenceNo)
        {
            // A missing EBUZZ_ALERT_URL setting gives a null URL, which WebClient rejects inside
            // PostValues, so the call logs and returns false.
            string strResponse = GenericMethods.PostValues(ConfigurationManager.AppSettings["EBUZZ_ALERT_URL"], new Dictionary<string, string>()
            {
                { "Event", "FundWithdraw" },
                { "ClientId", strClientId },
                { "GroupId", strGroupId },
                { "ProductName", strProductName },
                { "Amount", strAmount },
                { "DateTime", strDateTime },
                { "Status", strStatus },
                { "ReferenceNo", strReferenceNo }
            });
            LogWriter.WriteLog("eBuzzBL.Message", "SendFundWithdraw", strClientId + " : " + strResponse, "PG");
            return strResponse != null;
        }
    }
}

using System.Collections.Generic;
using System.Configuration;
using FT.GenericBL;

namespace FT.PGBL
{
    public static class MsgManager
    {
        /// <summary>
        /// The message of a code, from the settings.
        /// </summary>
        public static string GetMsgCodeValue(string strMsgCode)
        {
            return ConfigurationManager.AppSettings[strMsgCode];
        }
    }

    public static class PGCommonMethods
    {
        /// <summary>
        /// Sends a fund request (2 = withdrawal) of a client to the back office gateway.
        /// </summary>
        public static bool ProcessBackOfficeGatewayRequest(int nRequestType, string strClientId, double dblAmount)
        {
            string strResponse = GenericMethods.PostValues(GenericConfigManager.BACKOFFICE_GATEWAY_URL, new Dictionary<string, string>()
            {
                { "RequestType", nRequestType.ToString() },
                { "ClientId", strClientId },
                { "Amount", dblAmount.ToString() }
            });
            LogWriter.WriteLog("PGCommonMethods", "ProcessBackOfficeGatewayRequest", strClientId + " : " + strResponse, "PG");
            return strResponse != null;
        }
    }
}

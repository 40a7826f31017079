/*
 * Reads the connection strings and app settings the business code needs, carries the signed-in
 * client's data, and sends form posts over HTTP. A User builds its UserInfo when it is created,
 * and the UserInfo fills its fields from the configuration at that moment. PostValues is the
 * shared HTTP step used by the fund intimation here and by callers in other namespaces. It logs
 * any failure and turns it into null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;

namespace FT.GenericBL
{
    public static class GenericConfigManager
    {
        /// <summary>
        /// Each getter reads the configuration on every access. When a connection-string entry is
        /// missing, ConnectionStrings gives null, so .ConnectionString then throws
        /// NullReferenceException.
        /// </summary>
        public static string PG_CONN_STRING { get { return ConfigurationManager.ConnectionStrings["PG_CONN_STRING"].ConnectionString; } }
        public static string WEBADMIN_CONN_STRING { get { return ConfigurationManager.ConnectionStrings["WEBADMIN_CONN_STRING"].ConnectionString; } }
        public static string OM_CONN_STRING { get { return ConfigurationManager.ConnectionStrings["OM_CONN_STRING"].ConnectionString; } }
        public static string BACKOFFICE_VENDOR_ID { get { return ConfigurationManager.AppSettings["BACKOFFICE_VENDOR_ID"]; } }
        public static string BACKOFFICE_GATEWAY_URL { get { return ConfigurationManager.AppSettings["BACKOFFICE_GATEWAY_URL"]; } }

        /// <summary>
        /// Manager versions of the integrated 10.x manager, from a comma separated setting.
        /// </summary>
        public static Dictionary<string, string> MANAGER_VERSION_INTEGRATED_10X_LIST
        {
            get
            {
                // Entries are trimmed before Distinct, so " 10.1,10.1,,10.2" gives the keys 10.1
                // and 10.2, each mapped to itself. Without Distinct the repeated key would make
                // ToDictionary throw ArgumentException. Lookups use the default comparer, so they
                // are case-sensitive.
                return Convert.ToString(ConfigurationManager.AppSettings["MANAGER_VERSION_INTEGRATED_10X_LIST"])
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Distinct().ToDictionary(s => s, s => s);
            }
        }
    }

    public class UserInfo
    {
        /// <summary>
        /// Field initializers run for each new UserInfo, so a User takes the configured values when
        /// it is constructed. Later configuration changes don't reach an existing User.
        /// </summary>
        public string OMConString = GenericConfigManager.OM_CONN_STRING;
        public string PGWDBConString = GenericConfigManager.PG_CONN_STRING;
        public string WEBADMINConString = GenericConfigManager.WEBADMIN_CONN_STRING;
        public string RMSMsmqpath = ConfigurationManager.AppSettings["RMS_MSMQ_PATH"];
    }

    /// <summary>
    /// The signed-in client.
    /// </summary>
    public class User
    {
        public string UserId;
        public string GroupId;
        public string ManagerIP;
        public string ManagerVersion;
        public string DealerCode;
        public string GroupCode;
        public bool OdinUser;
        public bool LoginThroughOdin;
        public UserInfo UserInfo = new UserInfo();
    }

    public static class GenericMethods
    {
        /// <summary>
        /// "A,B" becomes "'A','B'", for an IN list.
        /// </summary>
        public static string FormatStringinInQueryFormat(string strValues)
        {
            // Each item is trimmed and its single quotes are doubled, so "A, O'B" gives
            // "'A','O''B'". An empty string gives "''".
            return string.Join(",", Convert.ToString(strValues).Split(',').Select(s => "'" + s.Trim().Replace("'", "''") + "'"));
        }

        /// <summary>
        /// Posts the fund transfer intimation to PG_ODIN_FUNDINTIMATION_URL.
        /// </summary>
        public static bool PostFundTransferResponse(Dictionary<string, string> dictResponse, string strRequestType)
        {
            string strResponse = PostValues(PGConfigManager.PG_ODIN_FUNDINTIMATION_URL, dictResponse);
            LogWriter.WriteLog("GenericMethods", "PostFundTransferResponse", strRequestType + " : " + strResponse, "PG");
            // Any non-null response counts as delivered, even an empty or error body. Only a
            // failure caught in PostValues gives false.
            return strResponse != null;
        }

        internal static string PostValues(string strUrl, Dictionary<string, string> dictValues)
        {
            try
            {
                NameValueCollection nvcValues = new NameValueCollection();
                foreach (KeyValuePair<string, string> kvp in dictValues)
                {
                    nvcValues.Add(kvp.Key, kvp.Value);
                }
                // UploadValues sends the pairs as a form-encoded POST and returns the raw body,
                // which is decoded as UTF-8 whatever charset the server names. A null dictionary,
                // a null or bad URL and an HTTP error status all end in the catch below.
                using (WebClient objClient = new WebClient())
                {
                    return Encoding.UTF8.GetString(objClient.UploadValues(strUrl, nvcValues));
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("GenericMethods", "PostValues", strUrl + " : " + ex.ToString(), "PG");
                return null;
            }
        }
    }
}

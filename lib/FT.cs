/*
 * Holds the settings read by the payment gateway pages, a file logger and the accessor for the
 * client that sign-in stored in the session. The other business classes call the logger from their
 * error paths. Settings are read again on every access, so a configuration change applies on the
 * next read.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using FT.GenericBL;

namespace FT
{
    public enum enumFundAndProductCodes
    {
        Trading = 1,
        MutualFund = 2,
        IPO = 3
    }

    public static class ConfigManager
    {
        public static string DISALLOW_WITHDRAWAL_FROM_ODIN { get { return ConfigurationManager.AppSettings["DISALLOW_WITHDRAWAL_FROM_ODIN"]; } }
        public static string INTEGRATED_MANAGER_B2 { get { return ConfigurationManager.AppSettings["INTEGRATED_MANAGER_B2"]; } }
        public static string RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_PERCENTAGE { get { return ConfigurationManager.AppSettings["RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_PERCENTAGE"]; } }
        public static string RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_ABSOLUTE { get { return ConfigurationManager.AppSettings["RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_ABSOLUTE"]; } }
        /// <summary>
        /// Convert.ToInt32 gives 0 when the setting is missing and throws FormatException when it
        /// isn't a whole number.
        /// </summary>
        public static int PG_FUNDTRANSFER_LOOPS { get { return Convert.ToInt32(ConfigurationManager.AppSettings["PG_FUNDTRANSFER_LOOPS"]); } }
        public static int PG_FUNDTRANSFER_RESPONSE_SLEEP_INTERVAL { get { return Convert.ToInt32(ConfigurationManager.AppSettings["PG_FUNDTRANSFER_RESPONSE_SLEEP_INTERVAL"]); } }
        public static string SIGNIN_URL { get { return ConfigurationManager.AppSettings["SIGNIN_URL"]; } }
    }

    public static class PGConfigManager
    {
        public static string PRODUCTWISE_FUND_WITHDRAWAL_CUTOFF { get { return ConfigurationManager.AppSettings["PRODUCTWISE_FUND_WITHDRAWAL_CUTOFF"]; } }
        public static string PG_DynamicBankSelectionKeyForFundWithdrawal { get { return ConfigurationManager.AppSettings["PG_DynamicBankSelectionKeyForFundWithdrawal"]; } }
        public static string PG_ODIN_FUNDINTIMATION_ALLOWED { get { return ConfigurationManager.AppSettings["PG_ODIN_FUNDINTIMATION_ALLOWED"]; } }
        public static string PG_ODIN_FUNDINTIMATION_URL { get { return ConfigurationManager.AppSettings["PG_ODIN_FUNDINTIMATION_URL"]; } }
        public static string PG_ALLOWEDBANKS { get { return ConfigurationManager.AppSettings["PG_ALLOWEDBANKS"]; } }
        public static string FUNDSVIEW_ADD_COLOR { get { return ConfigurationManager.AppSettings["FUNDSVIEW_ADD_COLOR"]; } }
        public static string FUNDSVIEW_LESS_COLOR { get { return ConfigurationManager.AppSettings["FUNDSVIEW_LESS_COLOR"]; } }
        public static string AMOUNT_FORMAT { get { return ConfigurationManager.AppSettings["AMOUNT_FORMAT"]; } }
    }

    public static class LogWriter
    {
        /// <summary>
        /// One lock object is shared by every call in the application domain, so concurrent
        /// requests don't interleave lines or collide on the same file. It does nothing to
        /// coordinate with other processes.
        /// </summary>
        private static readonly object objLock = new object();

        /// <summary>
        /// Appends one line to App_Data/Log_{module}.txt of the site.
        /// </summary>
        public static void WriteLog(string strPage, string strMethod, string strMessage, string strModule)
        {
            string strFolder = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
            lock (objLock)
            {
                // CreateDirectory does nothing when the folder already exists, so calling it on
                // every write costs only a check and covers a site without App_Data.
                Directory.CreateDirectory(strFolder);
                // With module "PG" the line goes to App_Data/Log_PG.txt, stamped with local time
                // in 24-hour form. Exceptions from the write aren't caught here, so they reach the
                // caller, including callers that log from inside their own catch blocks.
                File.AppendAllText(Path.Combine(strFolder, "Log_" + strModule + ".txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + strPage + " | " + strMethod + " | " + strMessage + Environment.NewLine);
            }
        }
    }

    public static class SessionManager
    {
        /// <summary>
        /// The signed-in client, as the sign-in put it in the session; null when none is signed in.
        /// </summary>
        public static User GetLoggedinUser
        {
            // Needs a current HTTP request with session state. The as cast gives null both when
            // the key is absent and when it holds some other type, and BasePage treats either case
            // as not signed in.
            get { return HttpContext.Current.Session["LoggedinUser"] as User; }
        }
    }
}

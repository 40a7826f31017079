/*
 * Reads the gateway database's periodicity and product tables. Each call fetches the whole table
 * through a stored procedure and reduces it in memory.
 */
using System;
using System.Data;
using System.Linq;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.iNetNet
{
    public static class CommonMethods
    {
        /// <summary>
        /// The periodicity of all exchanges together: every exchange periodicity's bit.
        /// </summary>
        public static long GetAllExchangeCombinedPeriodicity(string strClientId, string strManagerVersion)
        {
            // ORs every row's id into one mask, so ids 1, 2 and 4 give 7. An empty table gives 0.
            return DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true).ExecuteDataSet("stp_PGGetPeriodicity").Tables[0]
                .AsEnumerable().Aggregate(0L, (nCombined, dr) => nCombined | Convert.ToInt64(dr["nPGPeriodicityId"]));
        }

        public static string GetProductName(string strProductId, string strDefault)
        {
            // Ids are compared as strings, so "01" doesn't match 1. The first matching row wins,
            // and when nothing matches the method returns strDefault.
            DataRow drProduct = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true).ExecuteDataSet("stp_PGGetProductMaster").Tables[0]
                .AsEnumerable().FirstOrDefault(dr => Convert.ToString(dr["nFromProductId"]) == strProductId);
            return drProduct == null ? strDefault : Convert.ToString(drProduct["sProductName"]);
        }
    }
}

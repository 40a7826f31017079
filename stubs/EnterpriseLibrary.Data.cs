// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data, which no registry here serves: only the members the code calls.
// ExecuteDataSet runs a stored procedure over System.Data.SqlClient with the values as its parameters, in their order.
using System;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string strConnectionString, bool bIsConnectionString)
        {
            return new Database(strConnectionString);
        }
    }

    public class Database
    {
        private readonly string strConnectionString;

        public Database(string strConnectionString)
        {
            this.strConnectionString = strConnectionString;
        }

        public DataSet ExecuteDataSet(string strProcedure, params object[] objValues)
        {
            using (SqlConnection objConnection = new SqlConnection(strConnectionString))
            using (SqlCommand objCommand = new SqlCommand(strProcedure, objConnection))
            {
                objCommand.CommandType = CommandType.StoredProcedure;
                foreach (object objValue in objValues)
                {
                    objCommand.Parameters.Add(new SqlParameter() { Value = objValue ?? DBNull.Value });
                }
                DataSet dsResult = new DataSet();
                new SqlDataAdapter(objCommand).Fill(dsResult);
                return dsResult;
            }
        }
    }
}

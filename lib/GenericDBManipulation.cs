/*
 * Wraps one SqlConnection per DataFetcher and runs raw SQL text on it, turning errors into a code
 * and message instead of exceptions. Every public Execute method goes through Run. Run opens the
 * connection on first use and keeps it open across calls until CloseConnection, which the caller
 * must call.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace GenericDBManipulation
{
    /// <summary>
    /// Runs SQL text on one connection; errors come back through the ref arguments (0 and "" when none).
    /// </summary>
    public class DataFetcher
    {
        private SqlConnection objConnection;

        public DataFetcher(string strConnectionString)
        {
            objConnection = new SqlConnection(strConnectionString);
        }

        public DataSet ExecuteDataSet(string strQuery, ref int nErrorCode, ref string strErrorMsg)
        {
            DataSet dsData = new DataSet();
            Run(strQuery, ref nErrorCode, ref strErrorMsg, objCommand => new SqlDataAdapter(objCommand).Fill(dsData));
            return dsData;
        }

        public DataTable ExecuteTable(string strQuery, ref int nErrorCode, ref string strErrorMsg, int nTableIndex)
        {
            DataSet dsData = ExecuteDataSet(strQuery, ref nErrorCode, ref strErrorMsg);
            // An index past the last table gives null. A query that failed before returning any
            // table gives null as well.
            return dsData.Tables.Count > nTableIndex ? dsData.Tables[nTableIndex] : null;
        }

        public object ExecuteScalar(string strQuery, ref int nErrorCode, ref string strErrorMsg)
        {
            object objResult = null;
            Run(strQuery, ref nErrorCode, ref strErrorMsg, objCommand => objResult = objCommand.ExecuteScalar());
            return objResult;
        }

        public int ExecuteQuery(string strQuery, ref int nErrorCode, ref string strErrorMsg)
        {
            int nRecordsAffected = 0;
            Run(strQuery, ref nErrorCode, ref strErrorMsg, objCommand => nRecordsAffected = objCommand.ExecuteNonQuery());
            // ExecuteNonQuery returns -1 for statements other than INSERT, UPDATE and DELETE. The
            // 0 stays when the query fails.
            return nRecordsAffected;
        }

        public void CloseConnection()
        {
            objConnection.Close();
        }

        private void Run(string strQuery, ref int nErrorCode, ref string strErrorMsg, Action<SqlCommand> actCommand)
        {
            // The outputs are reset first, so a code from an earlier failed call never survives a
            // successful one.
            nErrorCode = 0;
            strErrorMsg = "";
            try
            {
                if (objConnection.State != ConnectionState.Open)
                {
                    objConnection.Open();
                }
                using (SqlCommand objCommand = new SqlCommand(strQuery, objConnection))
                {
                    // A timeout of 0 removes the limit, so a slow query waits indefinitely.
                    objCommand.CommandTimeout = 0;
                    actCommand(objCommand);
                }
            }
            catch (SqlException ex)
            {
                // A SqlException gives SQL Server's own error number. -1 marks every other
                // failure, such as a connection that won't open.
                nErrorCode = ex.Number;
                strErrorMsg = ex.Message;
            }
            catch (Exception ex)
            {
                nErrorCode = -1;
                strErrorMsg = ex.Message;
            }
        }
    }
}

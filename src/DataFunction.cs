/*
 * Runs a named stored procedure over OLE DB and returns its result sets as a DataSet. The
 * connection string is decrypted once per instance. Each SelectDatas call opens its own
 * connection, keeps it in the shared connClass field and closes it before returning.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace AutoSyncronization
{
    class DataFunction
    {
        OleDbConnection connClass;
        string strDecryptedString = string.Empty;
        public DataFunction()
        {
            strDecryptedString = Cryptographys.GetDecryptedConnectionString();
        }
        public DataSet SelectDatas(OleDbParameter[] paramCol, string strCmd)
        {
            connClass = new OleDbConnection(strDecryptedString);
            OleDbCommand SelectCmd;
            OleDbDataAdapter adpData = new OleDbDataAdapter();
            DataSet dsReturn = new DataSet();

            SelectCmd = connClass.CreateCommand();
            SelectCmd.Connection = connClass;
            SelectCmd.CommandType = CommandType.StoredProcedure;
            SelectCmd.CommandText = strCmd;
            SelectCmd.Parameters.AddRange(paramCol);
            // Zero removes the timeout, so a long-running procedure is never cut off.
            SelectCmd.CommandTimeout = 0;
            OpenCon(connClass);
            try
            {
                adpData.SelectCommand = SelectCmd;
                adpData.Fill(dsReturn);
                adpData.SelectCommand.Connection.Close();
                adpData.SelectCommand.Dispose();
                adpData.Dispose();
                return dsReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseCon(connClass);
                // Clearing detaches the caller's parameter objects from this command, because an
                // OleDbParameter cannot belong to two collections at once.
                SelectCmd.Parameters.Clear();
                SelectCmd.Dispose();
            }
        }
        private void CloseCon(OleDbConnection connClass)
        {
            // Only an open connection is closed and disposed. After a successful Fill it is
            // already closed, so this step matters mainly when Fill throws.
            if (connClass.State == ConnectionState.Open)
            {
                connClass.Close();
                connClass.Dispose();
            }
        }
        public void OpenCon(OleDbConnection ConnOpen)
        {
            // A connection in any state other than Closed is left as it is.
            if (ConnOpen.State == ConnectionState.Closed)
            {
                ConnOpen.Open();
            }
        }

    }
}

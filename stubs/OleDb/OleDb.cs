// Stand-in for System.Data.OleDb, which Mono does not implement: only the types and members that
// AutoSyncronization calls, handing the work on to MariaDB through MySqlConnector. A stored procedure
// runs as CALL <CommandText>(@p0, @p1, ...) with the parameter values in order, as OLE DB binds them.
using System.Collections.Generic;
using System.Linq;
using MySqlConnector;

namespace System.Data.OleDb
{
    public enum OleDbType { Empty = 0, Integer = 3, Char = 129, VarChar = 200 }

    public class OleDbParameter
    {
        public OleDbParameter(string name, object value) { ParameterName = name; Value = value; }
        public OleDbParameter(string name, OleDbType dataType) { ParameterName = name; OleDbType = dataType; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
        public OleDbType OleDbType { get; set; }
        public int Size { get; set; }
    }

    public class OleDbParameterCollection : List<OleDbParameter> { }

    public class OleDbConnection : IDisposable
    {
        internal readonly MySqlConnection Connection;
        public OleDbConnection(string connectionString) { Connection = new MySqlConnection(connectionString); }
        public ConnectionState State { get { return Connection.State; } }
        public OleDbCommand CreateCommand() { return new OleDbCommand { Connection = this }; }
        public void Open() { Connection.Open(); }
        public void Close() { Connection.Close(); }
        public void Dispose() { Connection.Dispose(); }
    }

    public class OleDbCommand : IDisposable
    {
        public OleDbConnection Connection { get; set; }
        public CommandType CommandType { get; set; }
        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();
        public void Dispose() { }

        /// <summary>
        /// The stub runs every command as a CALL and never reads CommandType, OleDbType or Size,
        /// whereas the real OleDbCommand runs a Text command as the SQL given and binds each
        /// parameter with its OleDbType and Size.
        /// </summary>
        internal MySqlCommand ToCall()
        {
            var names = Parameters.Select((p, i) => "@p" + i).ToList();
            var call = new MySqlCommand("CALL " + CommandText + "(" + string.Join(", ", names) + ")", Connection.Connection);
            call.CommandTimeout = CommandTimeout;
            for (int i = 0; i < names.Count; i++)
            {
                call.Parameters.AddWithValue(names[i], Parameters[i].Value ?? DBNull.Value);
            }
            return call;
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        public OleDbCommand SelectCommand { get; set; }
        public int Fill(DataSet dataSet)
        {
            using (var call = SelectCommand.ToCall())
            {
                return new MySqlDataAdapter(call).Fill(dataSet);
            }
        }
        public void Dispose() { }
    }
}

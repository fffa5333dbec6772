// A stand-in for an OLE DB provider, not OLE DB: Mono's System.Data.OleDb throws "not implemented", so where
// the build is not on Windows these types are compiled into RalveBex in place of System.Data's. It holds
// only the members that class OleDb calls and hands the work on to SQLite, through Mono.Data.Sqlite, in the
// database file that the connection string's Data Source names. Parameters bind by position, as OLE DB's do:
// each @name placeholder takes the next parameter, whatever its name. A failed statement throws
// OleDbException whose ErrorCode is an HRESULT, as a provider's is, and whose one error's NativeError is
// SQLite's error code.
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal readonly SqliteConnection Db;

        public OleDbConnection(string connectionString)
        {
            var settings = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Db = new SqliteConnection("Data Source=" + settings["Data Source"]);
        }

        public void Open() { Db.Open(); }
        public void Close() { Db.Close(); }
    }

    public class OleDbParameter
    {
        internal readonly SqliteParameter Sqlite;
        public OleDbParameter(string name, object value) { Sqlite = new SqliteParameter { Value = value }; } // bound by position, not name
    }

    public class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> Items = new List<OleDbParameter>();
        public OleDbParameter Add(OleDbParameter value) { Items.Add(value); return value; }
    }

    public class OleDbCommand
    {
        readonly string Text;
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbCommand(string text, OleDbConnection connection) { Text = text; Connection = connection; }

        public int ExecuteNonQuery()
        {
            var command = new SqliteCommand(Regex.Replace(Text, @"@\w+", "?"), Connection.Db);
            foreach (var p in Parameters.Items) command.Parameters.Add(p.Sqlite);
            return OleDbException.Run(command.ExecuteNonQuery);
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        internal readonly SqliteDataAdapter Sqlite;
        public OleDbCommand DeleteCommand { get; set; }
        public OleDbCommand InsertCommand { get; set; }
        public OleDbCommand UpdateCommand { get; set; }

        public OleDbDataAdapter() { }
        public OleDbDataAdapter(string select, OleDbConnection connection) { Sqlite = new SqliteDataAdapter(select, connection.Db); }

        public int Fill(DataSet dataSet) { return OleDbException.Run(() => Sqlite.Fill(dataSet)); }
        public int Fill(DataTable dataTable) { return OleDbException.Run(() => Sqlite.Fill(dataTable)); }
        public int Update(DataTable dataTable) { return OleDbException.Run(() => Sqlite.Update(dataTable)); }
        public void Dispose() { Sqlite?.Dispose(); }
    }

    // Generates the adapter's insert, update and delete commands from its SELECT, as the rows need them.
    public class OleDbCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter) { new SqliteCommandBuilder(adapter.Sqlite); }
    }

    public sealed class OleDbError
    {
        public int NativeError { get; internal set; }
    }

    public sealed class OleDbException : ExternalException
    {
        // DB_E_INTEGRITYVIOLATION for a constraint violation, E_FAIL otherwise.
        OleDbException(SqliteException e)
            : base(e.Message, unchecked(e.ErrorCode == SQLiteErrorCode.Constraint ? (int)0x80040E2F : (int)0x80004005))
        {
            Errors = new[] { new OleDbError { NativeError = (int)e.ErrorCode } };
        }

        public OleDbError[] Errors { get; }

        internal static T Run<T>(Func<T> work)
        {
            try { return work(); }
            catch (SqliteException e) { throw new OleDbException(e); }
        }
    }
}

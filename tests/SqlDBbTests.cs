using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalveBex;
using Xunit;

// Starts the SQL Server stand-in from stubs/ on a fresh database file, on the port of the shipped SqlDBText.txt.
public sealed class SqlServerStandIn : IDisposable
{
    readonly Process server;

    public SqlServerStandIn()
    {
        File.Delete("SqlServer.db");
        server = Process.Start(new ProcessStartInfo("mono", "SqlServer.exe SqlServer.db") { UseShellExecute = false, RedirectStandardOutput = true });
        // Blocks until the server prints its ready line, so no test connects before it listens;
        // any other first line fails the fixture.
        Assert.Equal("listening", server.StandardOutput.ReadLine());
    }

    public void Dispose()
    {
        server.Kill();
        server.WaitForExit();
    }
}

public class SqlDBbTests : IClassFixture<SqlServerStandIn>
{
    readonly SqlDBb db = new SqlDBb();

    static void Exec(string sql)
    {
        SqlDBb.Conn.Open();
        // Closing in finally leaves the shared static connection closed even when the statement
        // fails, so the next Open does not throw for an already open connection.
        try { new SqlCommand(sql, SqlDBb.Conn).ExecuteNonQuery(); }
        finally { SqlDBb.Conn.Close(); }
    }

    [Fact]
    public void DsListAndDBListReturnRowsWithTypedColumns()
    {
        Exec("CREATE TABLE typed (id int PRIMARY KEY, big bigint, flag bit, f float, d decimal(10,2), at datetime, name nvarchar(20), memo nvarchar, pic varbinary)");
        Exec("INSERT INTO typed VALUES (1, 5000000000, 1, 1.5, 12.34, '2024-01-02 03:04:05', 'Ann', 'long', X'0102')");
        // Only id is given, so every other column of row 2 must read back as DBNull.
        Exec("INSERT INTO typed (id) VALUES (2)");
        var t = db.DBList("SELECT * FROM typed ORDER BY id");
        Assert.Equal(new[] { typeof(int), typeof(long), typeof(bool), typeof(double), typeof(decimal), typeof(DateTime), typeof(string), typeof(string), typeof(byte[]) },
            t.Columns.Cast<DataColumn>().Select(c => c.DataType));
        Assert.Equal(new object[] { 1, 5000000000L, true, 1.5, 12.34m, new DateTime(2024, 1, 2, 3, 4, 5), "Ann", "long", new byte[] { 1, 2 } }, t.Rows[0].ItemArray);
        Assert.True(t.Rows[1].ItemArray.Skip(1).All(v => v is DBNull));
        Assert.Equal(2, db.DsList("SELECT * FROM typed").Tables[0].Rows.Count);
    }

    [Fact]
    public void InsDbSendsEveryTypeAndGivesOneForADuplicateKeyAndTwoForAnotherError()
    {
        Exec("CREATE TABLE sent (id int PRIMARY KEY, big bigint, flag bit, f float, d decimal(10,2), at datetime, memo nvarchar, pic varbinary, blank nvarchar(5))");
        var t = new DataTable();
        foreach (var type in new[] { typeof(int), typeof(long), typeof(bool), typeof(double), typeof(decimal), typeof(DateTime), typeof(string), typeof(byte[]), typeof(string) })
            t.Columns.Add("c" + t.Columns.Count, type);
        string[] names = { "id", "big", "flag", "f", "d", "at", "memo", "pic", "blank" };
        // The ColumnNames are c0 to c8; only the Captions match the table's columns.
        for (int i = 0; i < names.Length; i++) t.Columns[i].Caption = names[i];
        // 5000 characters and 9000 bytes exceed the 4000 and 8000 that nvarchar and varbinary
        // allow without max, -3.5 tests the sign of a decimal, and blank is a null string.
        var row = new object[] { 7, 5000000000L, true, 2.25, -3.5m, new DateTime(2023, 5, 6, 7, 8, 9), new string('x', 5000), Enumerable.Range(0, 9000).Select(i => (byte)i).ToArray(), DBNull.Value };
        t.Rows.Add(row);
        Assert.Equal("0", db.InsDb(t.Rows[0], "sent", "none"));
        Assert.Equal(row, db.DBList("SELECT * FROM sent").Rows[0].ItemArray);
        Assert.Equal("1", db.InsDb(t.Rows[0], "sent", "none"));
        Assert.Equal("2", db.InsDb(t.Rows[0], "missing", "none"));
    }

    [Fact]
    public void XInsDbInsertsEveryRowLeavingOutThePcsColumn()
    {
        var t = DbChecks.People(Exec, "xins");
        // With "id" as the left-out column, the 9 is not sent and the INTEGER PRIMARY KEY column
        // numbers the rows 1 and 2 itself.
        t.Rows[0]["id"] = 9;
        db.XInsDb(t, "xins", "id");
        Assert.Equal("1,Ann,30;2,Bob,40", DbChecks.Rows(db.DBList("SELECT * FROM xins ORDER BY id")));
    }

    [Fact]
    public void UpDataDBAndXUpDataDBChangeRowsByKeyWhereverTheKeyStands() { DbChecks.UpDataDBChangesRowsByKeyWhereverTheKeyStands(db, Exec); }

    [Fact]
    public void DelDbAndXDelDbRemoveRowsByKey() { DbChecks.DelDbRemovesRowsByKey(db, Exec); }

    [Fact]
    public void SqlDbUpDateWritesRowsBackAndGivesOneWithoutAKey() { DbChecks.UpDateWritesRowsBackAndGivesOneWithoutAKey(db, Exec, db.SqlDbUpDate); }
}

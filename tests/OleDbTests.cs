/*
 * Runs the shared DbChecks and two more checks on OleDb, whose connection reaches a SQLite file;
 * Exec creates tables by opening that same file directly with Mono.Data.Sqlite rather than through
 * OleDb.
 */
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using RalveBex;
using Xunit;

// Through the OLE DB stand-in, on the database file that the shipped OleDBText.txt names.
public class OleDbTests
{
    readonly OleDb db = new OleDb();

    /// <summary>
    /// Runs once before any test of the class, so each run starts with no file and no tables left
    /// from a previous run.
    /// </summary>
    static OleDbTests() { File.Delete("RalveBexOleDb.db"); }

    static void Exec(string sql)
    {
        using (var c = new SqliteConnection("Data Source=RalveBexOleDb.db"))
        {
            c.Open();
            new SqliteCommand(sql, c).ExecuteNonQuery();
        }
    }

    [Fact]
    public void DsListAndDBListReturnTheRows()
    {
        db.XInsDb(DbChecks.People(Exec, "list"), "list", "");
        Assert.Equal("1,Ann,30;2,Bob,40", DbChecks.Rows(db.DBList("SELECT * FROM list ORDER BY id")));
        Assert.Equal(2, db.DsList("SELECT * FROM list").Tables[0].Rows.Count);
    }

    [Fact]
    public void InsDbAndXInsDbInsertRowsAndGiveTwoForADuplicateKeyOrAnotherError()
    {
        var t = DbChecks.People(Exec, "ins");
        t.Rows[0]["id"] = 9;
        db.XInsDb(t, "ins", "id");
        Assert.Equal("1,Ann,30;2,Bob,40", DbChecks.Rows(db.DBList("SELECT * FROM ins ORDER BY id")));
        Assert.Equal("0", db.InsDb(t.Rows[0], "ins", ""));
        // The same row again breaks the primary key; unlike SqlDBb, which gives "1" for that,
        // OleDb gives "2", as for the missing table.
        Assert.Equal("2", db.InsDb(t.Rows[0], "ins", ""));
        Assert.Equal("2", db.InsDb(t.Rows[0], "missing", ""));
    }

    [Fact]
    public void UpDataDBAndXUpDataDBChangeRowsByKeyWhereverTheKeyStands() { DbChecks.UpDataDBChangesRowsByKeyWhereverTheKeyStands(db, Exec); }

    [Fact]
    public void DelDbAndXDelDbRemoveRowsByKey() { DbChecks.DelDbRemovesRowsByKey(db, Exec); }

    [Fact]
    public void OleDbUpDateWritesRowsBackAndGivesOneWithoutAKey() { DbChecks.UpDateWritesRowsBackAndGivesOneWithoutAKey(db, Exec, db.OleDbUpDate); }
}

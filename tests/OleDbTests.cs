using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using RalveBex;
using Xunit;

// Through the OLE DB stand-in, on the database file that the shipped OleDBText.txt names.
public class OleDbTests
{
    readonly OleDb db = new OleDb();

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
        db.XInsDb(Tables.People(Exec, "list"), "list", "");
        Assert.Equal("1,Ann,30;2,Bob,40", Tables.Rows(db.DBList("SELECT * FROM list ORDER BY id")));
        Assert.Equal(2, db.DsList("SELECT * FROM list").Tables[0].Rows.Count);
    }

    [Fact]
    public void InsDbAndXInsDbInsertRowsAndGiveTwoForADuplicateKeyOrAnotherError()
    {
        var t = Tables.People(Exec, "ins");
        t.Rows[0]["id"] = 9;
        db.XInsDb(t, "ins", "id");
        Assert.Equal("1,Ann,30;2,Bob,40", Tables.Rows(db.DBList("SELECT * FROM ins ORDER BY id")));
        Assert.Equal("0", db.InsDb(t.Rows[0], "ins", ""));
        Assert.Equal("2", db.InsDb(t.Rows[0], "ins", ""));
        Assert.Equal("2", db.InsDb(t.Rows[0], "missing", ""));
    }

    [Fact]
    public void UpDataDBAndXUpDataDBChangeRowsByKeyWhereverTheKeyStands()
    {
        var t = Tables.People(Exec, "upd");
        db.XInsDb(t, "upd", "");
        t.Rows[0]["name"] = "Cy"; t.Rows[1]["name"] = "Di"; t.Rows[1]["age"] = 41;
        db.XUpDataDB(t, "upd", "id");
        Assert.Equal("1,Cy,30;2,Di,41", Tables.Rows(db.DBList("SELECT * FROM upd ORDER BY id")));
        Assert.Equal("0", db.UpDataDB(db.DBList("SELECT name, age FROM upd WHERE id = 1").Rows[0], "upd", "age")); // key second to last
        var keyFirst = db.DBList("SELECT id, name FROM upd WHERE id = 2");
        keyFirst.Rows[0]["name"] = "Ed";
        Assert.Equal("0", db.UpDataDB(keyFirst.Rows[0], "upd", "id")); // key first of two
        Assert.Equal("1,Cy,30;2,Ed,41", Tables.Rows(db.DBList("SELECT * FROM upd ORDER BY id")));
    }

    [Fact]
    public void DelDbAndXDelDbRemoveRowsByKey()
    {
        var t = Tables.People(Exec, "del");
        t.Rows.Add(3, "Cy", 50);
        db.XInsDb(t, "del", "");
        Assert.Equal("0", db.DelDb(t.Rows[2], "del", "id"));
        t.Rows.RemoveAt(2);
        db.XDelDb(t, "del", "name");
        Assert.Equal(0, db.DBList("SELECT * FROM del").Rows.Count);
    }

    [Fact]
    public void OleDbUpDateWritesRowsBackAndGivesOneWithoutAKey()
    {
        db.XInsDb(Tables.People(Exec, "back"), "back", "");
        var t = db.DBList("SELECT * FROM back");
        t.Rows[0]["age"] = 31;
        t.Rows[1].Delete();
        t.Rows.Add(3, "Cy", 50);
        Assert.Equal("0", db.OleDbUpDate(t, "back", "SELECT * FROM back"));
        Assert.Equal("1,Ann,31;3,Cy,50", Tables.Rows(db.DBList("SELECT * FROM back ORDER BY id")));
        Exec("CREATE TABLE nokey (name nvarchar(20)); INSERT INTO nokey VALUES ('Ann')");
        t = db.DBList("SELECT * FROM nokey");
        t.Rows[0]["name"] = "Bob";
        Assert.Equal("1", db.OleDbUpDate(t, "nokey", "SELECT * FROM nokey"));
    }
}

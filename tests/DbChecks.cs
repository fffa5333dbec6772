/*
 * Shared checks for the two database classes, called through dynamic, with exec running plain SQL
 * by each test class's own route. Each check creates its own table through People, writes rows
 * with XInsDb, changes them through the calls under test and compares what DBList reads back,
 * flattened by Rows into text such as "1,Ann,30;2,Bob,40".
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

// What SqlDBb and OleDb share: their calls are alike, so one check serves both (db is either class).
static class DbChecks
{
    // A table made through exec, and two rows to put in.
    public static DataTable People(Action<string> exec, string table)
    {
        // Each check uses its own table name, since the tables share one database file and CREATE
        // TABLE fails if the name already exists.
        exec("CREATE TABLE " + table + " (id INTEGER PRIMARY KEY, name nvarchar(20), age int)");
        var t = new DataTable();
        t.Columns.Add("id", typeof(int));
        t.Columns.Add("name");
        t.Columns.Add("age", typeof(int));
        t.Rows.Add(1, "Ann", 30);
        t.Rows.Add(2, "Bob", 40);
        return t;
    }

    public static string Rows(DataTable t)
    {
        return string.Join(";", t.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));
    }

    public static void UpDataDBChangesRowsByKeyWhereverTheKeyStands(dynamic db, Action<string> exec)
    {
        DataTable t = People(exec, "upd");
        // An empty third argument leaves no column out, so ids 1 and 2 go in as given.
        db.XInsDb(t, "upd", "");
        t.Rows[0]["name"] = "Cy"; t.Rows[1]["name"] = "Di"; t.Rows[1]["age"] = 41;
        db.XUpDataDB(t, "upd", "id");
        Assert.Equal("1,Cy,30;2,Di,41", Rows(db.DBList("SELECT * FROM upd ORDER BY id")));
        // The row goes back unchanged, so only the "0" result is checked; ages 30 and 41 differ,
        // so "age" as key picks one row.
        Assert.Equal("0", db.UpDataDB(db.DBList("SELECT name, age FROM upd WHERE id = 1").Rows[0], "upd", "age")); // key last
        DataTable keyMiddle = db.DBList("SELECT name, id, age FROM upd WHERE id = 1");
        keyMiddle.Rows[0]["age"] = 32;
        // Changes age 30 to 32 through the id key; the final read-back at the end proves it.
        Assert.Equal("0", db.UpDataDB(keyMiddle.Rows[0], "upd", "id")); // key second to last
        DataTable keyFirst = db.DBList("SELECT id, name FROM upd WHERE id = 2");
        keyFirst.Rows[0]["name"] = "Ed";
        Assert.Equal("0", db.UpDataDB(keyFirst.Rows[0], "upd", "id")); // key first of two
        Assert.Equal("1,Cy,32;2,Ed,41", Rows(db.DBList("SELECT * FROM upd ORDER BY id")));
    }

    public static void DelDbRemovesRowsByKey(dynamic db, Action<string> exec)
    {
        DataTable t = People(exec, "del");
        t.Rows.Add(3, "Cy", 50);
        db.XInsDb(t, "del", "");
        // Removes the row with id 3; XDelDb then deletes the other two by name, so the table ends
        // empty.
        Assert.Equal("0", db.DelDb(t.Rows[2], "del", "id"));
        t.Rows.RemoveAt(2);
        db.XDelDb(t, "del", "name");
        Assert.Equal(0, db.DBList("SELECT * FROM del").Rows.Count);
    }

    // update is SqlDbUpDate or OleDbUpDate.
    public static void UpDateWritesRowsBackAndGivesOneWithoutAKey(dynamic db, Action<string> exec, Func<DataTable, string, string, string> update)
    {
        db.XInsDb(People(exec, "back"), "back", "");
        DataTable t = db.DBList("SELECT * FROM back");
        t.Rows[0]["age"] = 31;
        // Delete only marks the row as Deleted, so the write-back issues a DELETE for it, while
        // the added row becomes an INSERT and row 0 an UPDATE.
        t.Rows[1].Delete();
        t.Rows.Add(3, "Cy", 50);
        Assert.Equal("0", update(t, "back", "SELECT * FROM back"));
        Assert.Equal("1,Ann,31;3,Cy,50", Rows(db.DBList("SELECT * FROM back ORDER BY id")));
        exec("CREATE TABLE nokey (name nvarchar(20))");
        exec("INSERT INTO nokey VALUES ('Ann')");
        t = db.DBList("SELECT * FROM nokey");
        t.Rows[0]["name"] = "Bob";
        // Without a key column the adapter has no way to match rows for an UPDATE, and the call is
        // expected to report "1".
        Assert.Equal("1", update(t, "nokey", "SELECT * FROM nokey"));
    }
}

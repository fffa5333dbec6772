using System;
using System.Data;
using System.Linq;

// The table that the SqlDBb and OleDb tests share: created through exec, with two rows to put in.
static class Tables
{
    public static DataTable People(Action<string> exec, string table)
    {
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
}

// An example of a program calling RalveBex as a Windows Forms program would. It runs in its output folder,
// beside the shipped settings, with the SQL Server stand-in listening (the README's command starts it).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using Mono.Data.Sqlite;
using RalveBex;

static class Example
{
    const string Schema = "CREATE TABLE fruit (id INTEGER PRIMARY KEY, name nvarchar(20), price decimal(10,2))";

    static void Main()
    {
        var sql = new SqlDBb();
        SqlDBb.Conn.Open();
        new SqlCommand(Schema, SqlDBb.Conn).ExecuteNonQuery();
        SqlDBb.Conn.Close();
        var fruit = Fruit();
        sql.XInsDb(fruit, "fruit", "id");
        fruit.Rows[1]["price"] = 0.45m;
        sql.UpDataDB(fruit.Rows[1], "fruit", "id");
        Print("SqlDBb", sql.DBList("SELECT * FROM fruit ORDER BY id"));

        // The OLE DB stand-in's database is a SQLite file, the one that OleDBText.txt names; make its table.
        using (var db = new SqliteConnection("Data Source=RalveBexOleDb.db"))
        {
            db.Open();
            new SqliteCommand(Schema, db).ExecuteNonQuery();
        }
        var ole = new OleDb();
        ole.XInsDb(fruit, "fruit", "id");
        fruit.Rows[2]["price"] = 1.2m;
        ole.UpDataDB(fruit.Rows[2], "fruit", "id");
        Print("OleDb", ole.DBList("SELECT * FROM fruit ORDER BY id"));

        var images = new ImageReset();
        var picture = new Bitmap(64, 32);
        using (var g = Graphics.FromImage(picture)) g.FillEllipse(Brushes.Red, 0, 0, 64, 32);
        byte[] bytes = images.ImageToByte2(picture);
        Image back = images.ImageBBB(bytes);
        Console.WriteLine("picture {0}x{1}: {2} bytes, back as {3}x{4}, RTF of {5} characters",
            picture.Width, picture.Height, bytes.Length, back.Width, back.Height, images.ImageToRichTextBox2(picture).Length);
        sql.ClearTempFile();

        var host = new HostInfo();
        Console.WriteLine("host {0}, address {1}", host.HostName(), host.HostIp());
    }

    static DataTable Fruit()
    {
        var t = new DataTable();
        t.Columns.Add("id", typeof(int));
        t.Columns.Add("name");
        t.Columns.Add("price", typeof(decimal));
        t.Rows.Add(1, "apple", 0.5m);
        t.Rows.Add(2, "pear", 0.4m);
        t.Rows.Add(3, "plum", DBNull.Value);
        return t;
    }

    // YNSpace.isdbnull shows a NULL price as nothing.
    static void Print(string through, DataTable rows)
    {
        var y = new YNSpace();
        foreach (DataRow r in rows.Rows)
            Console.WriteLine("{0}: {1} {2} {3}", through, y.isdbnull(r["id"]), y.isdbnull(r["name"]), y.isdbnull(r["price"]));
    }
}

/*
 * Gives a Windows Forms program access to two databases plus some image, host and null helpers.
 * SqlDBb talks to SQL Server and OleDb talks to an OLE DB source, and each reads its connection
 * string from the first line of a text file in the startup folder. Their query methods fill a
 * DataSet or DataTable. Their row methods build INSERT, UPDATE or DELETE text from a DataRow's
 * column captions, bind each value as a parameter, and return status strings instead of throwing
 * on database errors. All their state (connection, last adapter, last table or set) sits in static
 * fields shared by every instance. ImageReset turns images into bytes through the temp file
 * usTemp1.jpg, which SqlDBb.ClearTempFile deletes, and into RTF picture text through an EMF-to-WMF
 * conversion.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Mail;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using System.IO;//电脑文件交互




namespace RalveBex
{
    public class SqlDBb
    {
        /// <summary>
        /// The connection string is the first line of SqlDBText.txt in the startup folder, read
        /// when the class is first used; a missing file makes type initialization fail. The file
        /// is closed once that line is read.
        /// </summary>
        public static SqlConnection Conn = new SqlConnection(File.ReadLines(System.Windows.Forms.Application.StartupPath + "\\SqlDBText.txt").FirstOrDefault());
        /// <summary>
        /// These static fields, like Cmd below, are overwritten by every query or write on any
        /// instance, so after nested or concurrent calls they hold only the last call's objects;
        /// use the method's return value instead.
        /// </summary>
        public static DataTable Dt;
        public static DataSet Ds;
        public static SqlDataAdapter Cmd;
        public static YNSpace YNSp = new YNSpace();

        //这两个只能执行'select'指令
        public DataSet DsList(string DbText)//从数据库得到一个表的访问权(只能查询)
        {
            // Fill opens Conn when it is closed and closes it again afterwards, so no explicit
            // Open is needed; an open Conn is left open.
            Ds = new DataSet(); Cmd = new SqlDataAdapter(DbText, Conn); Cmd.Fill(Ds); Cmd.Dispose();
            return Ds;
        }
        public DataTable DBList(string DbText)//从数据库得到一个表的访问权(只能查询)
        {
            // Same as DsList but fills a single DataTable, which is also left in the static Dt.
            Dt = new DataTable(); Cmd = new SqlDataAdapter(DbText, Conn); Cmd.Fill(Dt); Cmd.Dispose();
            return Dt;
        }


        //该功能可以执行增删改，推荐增，没有回滚命令
        public void XDelDb(DataTable Dt1, string TabName, string GJText)//多行删除数据
        {
            int i; DataTable Dt2;
            // Rows are read from a copy, so the caller's table is left as it was. Each row runs as
            // its own statement with its own open and close of Conn, and there is no rollback. The
            // per-row status codes are not gathered, so one row failing with a SqlException does
            // not stop the later rows.
            Dt2 = Dt1.Copy();
            for (i = 0; i < Dt2.Rows.Count; i++)
            {
                this.DelDb(Dt2.Rows[i], TabName, GJText);
            }
        }
        public string DelDb(DataRow Trows, string TabName, string GJText)// TabName表名,GJText删除关键词 多行删除  主键为字符串
        {
            Cmd = new SqlDataAdapter();
            // GJText is used both as the column name and as the parameter name, and the key value
            // comes from the row's column of that name. A delete that matches no row still returns
            // "0", since the affected-row count is not checked.
            string Str = "DELETE from " + TabName + " Where " + GJText + "=@" + GJText;//SQL语句
            Cmd.DeleteCommand = new SqlCommand(Str, Conn);
            Cmd.DeleteCommand.Parameters.Add(new SqlParameter("@" + GJText, Trows[GJText]));
            // Open runs outside the try, so a failed connect or an already-open shared Conn throws
            // to the caller instead of returning a code.
            Cmd.DeleteCommand.Connection.Open();//打开数据库连接 
            try
            {
                Cmd.DeleteCommand.ExecuteNonQuery();//更新数据库
            }
            catch (SqlException SqlEx)
            {
                // Server error number 2627 maps to "1" and any other SqlException maps to "2".
                // Each path closes the shared Conn before returning, because nothing else closes
                // it.
                if (SqlEx.Number == 2627)
                {
                    Cmd.DeleteCommand.Connection.Close();
                    return "1";
                }
                else
                {
                    Cmd.DeleteCommand.Connection.Close();
                    return "2";
                }
            }
            Cmd.DeleteCommand.Connection.Close();//关闭数据库连接
            return "0"; //成功
        }

        public void XInsDb(DataTable Dt1, string TabName, string PCS)//多行插入数据
        {
            int i; DataTable Dt2;
            // Same per-row pattern as XDelDb: a copied table, one statement per row, and no
            // rollback between rows.
            Dt2 = Dt1.Copy();
            for (i = 0; i < Dt2.Rows.Count; i++)
            {
                this.InsDb(Dt2.Rows[i], TabName, PCS);
            }
        }
        public string InsDb(DataRow Trows, string TabName, string PCS)// TabName表名,PCS下标为键,当要输入数据时请无视此参数
        {
            Cmd = new SqlDataAdapter();
            int i;
            string Xstr1 = "Insert into " + TabName + " (";
            string Xstr2 = "";
            // Example with columns Id, Name, Age and PCS "Id": Id is skipped, Name adds "Name,"
            // and "@Name,", and Age is last. That yields "Insert into T (Name,Age) values
            // (@Name,@Age)". The last column is taken whatever its caption.
            for (i = 0; i < Trows.ItemArray.Length; i++)
            {
                if (i != Trows.ItemArray.Length - 1)
                {
                    if (Trows.Table.Columns[i].Caption != PCS)//为了下标为键
                    {
                        Xstr1 += Trows.Table.Columns[i].Caption + ",";
                        Xstr2 += "@" + Trows.Table.Columns[i].Caption + ",";
                    }
                }
                else
                {
                    Xstr1 += Trows.Table.Columns[i].Caption + ") values (";
                    Xstr2 += "@" + Trows.Table.Columns[i].Caption + ")";
                }
            }
            Cmd.InsertCommand = new SqlCommand(Xstr1 + Xstr2, Conn);
            // Parameters are bound by name here, so the loop adds one for every column, the PCS
            // column included, without matching the column list above.
            for (i = 0; i < Trows.ItemArray.Length; i++)
            {
                Cmd.InsertCommand.Parameters.Add(new SqlParameter("@" + Trows.Table.Columns[i].Caption, Trows[i]));
            }
            Cmd.InsertCommand.Connection.Open();//打开数据库连接 
            try
            {
                Cmd.InsertCommand.ExecuteNonQuery();//更新数据库
            }
            catch (SqlException SqlEx)
            {
                if (SqlEx.Number == 2627)
                {
                    Cmd.InsertCommand.Connection.Close();
                    return "1";
                }
                else
                {
                    Cmd.InsertCommand.Connection.Close();
                    return "2";
                }
            }
            Cmd.InsertCommand.Connection.Close();//关闭数据库连接
            return "0"; //成功
        }

        public void XUpDataDB(DataTable Dt1, string TabName, string GJText)//多行修改统一行列,第三参数为下标主键
        {
            int i; DataTable Dt2;
            Dt2 = Dt1.Copy();
            for (i = 0; i < Dt2.Rows.Count; i++)
            {
                this.UpDataDB(Dt2.Rows[i], TabName, GJText);
            }
        }
        public string UpDataDB(DataRow Trows, string TabName, string GJText)// TabName表名
        {
            Cmd = new SqlDataAdapter();
            int i;
            string Xstr1 = "UPDATE " + TabName + " SET ";
            for (i = 0; i < Trows.ItemArray.Length; i++)
            {
                if (i != Trows.ItemArray.Length - 1)
                {
                    if (Trows.Table.Columns[i].Caption != GJText)//为了下标为键
                    {
                        Xstr1 += Trows.Table.Columns[i].Caption + "= @" + Trows.Table.Columns[i].Caption;
                        // A comma follows every column listed before the last one, wherever the key
                        // stands.
                        Xstr1 += ",";
                    }
                }
                else
                {

                    // The last column is always appended here even when it is GJText, so SET
                    // lists every non-key column once.
                    Xstr1 += Trows.Table.Columns[i].Caption + "= @" + Trows.Table.Columns[i].Caption + " WHERE " + GJText + "=@" + Trows.Table.Columns[GJText].Caption;
                }
            }
            Cmd.UpdateCommand = new SqlCommand(Xstr1, Conn);
            // One named parameter per column; the key's parameter serves the WHERE clause.
            for (i = 0; i < Trows.ItemArray.Length; i++)
            {
                Cmd.UpdateCommand.Parameters.Add(new SqlParameter("@" + Trows.Table.Columns[i].Caption, Trows[i]));
            }
            Cmd.UpdateCommand.Connection.Open();//打开数据库连接 
            try
            {
                Cmd.UpdateCommand.ExecuteNonQuery();//更新数据库
            }
            catch (SqlException SqlEx)
            {
                // Same status codes as DelDb: "1" for server error 2627, "2" for any other
                // SqlException, and "0" after a successful execute.
                if (SqlEx.Number == 2627)
                {
                    Cmd.UpdateCommand.Connection.Close();
                    return "1";
                }
                else
                {
                    Cmd.UpdateCommand.Connection.Close();
                    return "2";
                }
            }
            Cmd.UpdateCommand.Connection.Close();//关闭数据库连接
            return "0"; //成功
        }

        /// <summary>
        /// Unlike the row methods, this applies a whole changed table at once. SqlCommandBuilder
        /// derives the insert, update and delete commands from the SELECT in DbText, and Update
        /// sends each row according to its RowState. Rows without changes send nothing. Any
        /// exception, including one from the command builder, returns "1".
        /// </summary>
        public string SqlDbUpDate(DataTable Dt1, string TabName, string DbText)//直接修改
        {
            try
            {
                Cmd = new SqlDataAdapter(DbText, Conn);
                SqlCommandBuilder Cb = new SqlCommandBuilder(Cmd);
                Dt1.TableName = TabName;
                Cmd.Update(Dt1);
                //能把所做的改变更新到与 System.Data.DataTable 关联的 DataSet,显示的也是直接修改SQL库
            }
            catch
            {
                return "1";
            }
            return "0";
        }

        /// <summary>
        /// Removes the temp image left by ImageReset.ImageToByte and ImageToByte2. File.Delete does
        /// nothing when the file is absent.
        /// </summary>
        public void ClearTempFile()//存入数据库后
        {
            File.Delete(System.Windows.Forms.Application.StartupPath + "\\usTemp1.jpg");
        }


    }

    public class OleDb
    {
        /// <summary>
        /// Read from OleDBText.txt in the startup folder the same way as the SQL Server connection
        /// string, when OleDb is first used.
        /// </summary>
        public static System.Data.OleDb.OleDbConnection Conn = new System.Data.OleDb.OleDbConnection(File.ReadLines(System.Windows.Forms.Application.StartupPath + "\\OleDBText.txt").FirstOrDefault());
        public static DataTable Dt;
        public static DataSet Ds;
        public static System.Data.OleDb.OleDbDataAdapter Cmd;

        //这两个只能执行'select'指令
        public DataSet DsList(string DbText)//从数据库得到一个表的访问权(只能查询)
        {
            Ds = new DataSet(); Cmd = new System.Data.OleDb.OleDbDataAdapter(DbText, Conn); Cmd.Fill(Ds); Cmd.Dispose();
            return Ds;
        }
        public DataTable DBList(string DbText)//从数据库得到一个表的访问权(只能查询)
        {
            Dt = new DataTable(); Cmd = new System.Data.OleDb.OleDbDataAdapter(DbText, Conn); Cmd.Fill(Dt); Cmd.Dispose();
            return Dt;
        }


        //该功能可以执行增删改，推荐增，没有回滚命令
        public void XDelDb(DataTable Dt1, string TabName, string GJText)//多行删除数据
        {
            int i; DataTable Dt2;
            Dt2 = Dt1.Copy();
            for (i = 0; i < Dt2.Rows.Count; i++)
            {
                this.DelDb(Dt2.Rows[i], TabName, GJText);
            }
        }
        public string DelDb(DataRow Trows, string TabName, string GJText)// TabName表名,GJText删除关键词 多行删除  主键为字符串
        {
            Cmd = new System.Data.OleDb.OleDbDataAdapter();
            string Str = "DELETE from " + TabName + " Where " + GJText + "=@" + GJText;//SQL语句
            Cmd.DeleteCommand = new System.Data.OleDb.OleDbCommand(Str, Conn);
            // A single parameter, so the positional binding that OLE DB commands use lines up with
            // the one placeholder.
            Cmd.DeleteCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@" + GJText, Trows[GJText]));
            Cmd.DeleteCommand.Connection.Open();//打开数据库连接 
            try
            {
                Cmd.DeleteCommand.ExecuteNonQuery();//更新数据库
            }
            catch (System.Data.OleDb.OleDbException SqlEx)
            {
                // ErrorCode on an OleDbException is an HRESULT; the server error number checked in
                // the SqlDb version is the NativeError of the provider's first error.
                if (SqlEx.Errors[0].NativeError == 2627)
                {
                    Cmd.DeleteCommand.Connection.Close();
                    return "1";
                }
                else
                {
                    Cmd.DeleteCommand.Connection.Close();
                    return "2";
                }
            }
            Cmd.DeleteCommand.Connection.Close();//关闭数据库连接
            return "0"; //成功
        }

        public void XInsDb(DataTable Dt1, string TabName, string PCS)//多行插入数据
        {
            int i; DataTable Dt2;
            Dt2 = Dt1.Copy();
            for (i = 0; i < Dt2.Rows.Count; i++)
            {
                this.InsDb(Dt2.Rows[i], TabName, PCS);
            }
        }
        public string InsDb(DataRow Trows, string TabName, string PCS)// TabName表名,PCS下标为键,当要输入数据时请无视此参数
        {
            // Builds the same statement text as SqlDBb.InsDb. Here, though, the parameter list
            // below has to follow the placeholder order.
            Cmd = new System.Data.OleDb.OleDbDataAdapter();
            int i;
            string Xstr1 = "Insert into " + TabName + " (";
            string Xstr2 = "";
            for (i = 0; i < Trows.ItemArray.Length; i++)
            {
                if (i != Trows.ItemArray.Length - 1)
                {
                    if (Trows.Table.Columns[i].Caption != PCS)//为了下标为键
                    {
                        Xstr1 += Trows.Table.Columns[i].Caption + ",";
                        Xstr2 += "@" + Trows.Table.Columns[i].Caption + ",";
                    }
                }
                else
                {
                    Xstr1 += Trows.Table.Columns[i].Caption + ") values (";
                    Xstr2 += "@" + Trows.Table.Columns[i].Caption + ")";
                }
            }
            Cmd.InsertCommand = new System.Data.OleDb.OleDbCommand(Xstr1 + Xstr2, Conn);
            // With positional binding, parameter order must match placeholder order, so the PCS
            // column left out of the statement gets no parameter either.
            for (i = 0; i < Trows.ItemArray.Length; i++)
            {
                if (i == Trows.ItemArray.Length - 1 || Trows.Table.Columns[i].Caption != PCS)
                    Cmd.InsertCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@" + Trows.Table.Columns[i].Caption, Trows[i]));
            }
            Cmd.InsertCommand.Connection.Open();//打开数据库连接 
            try
            {
                Cmd.InsertCommand.ExecuteNonQuery();//更新数据库
            }
            catch (System.Data.OleDb.OleDbException SqlEx)
            {
                // The codes are the same as in the SqlDb version: "1" when the first provider
                // error's native number is 2627, "2" otherwise.
                if (SqlEx.Errors[0].NativeError == 2627)
                {
                    Cmd.InsertCommand.Connection.Close();
                    return "1";
                }
                else
                {
                    Cmd.InsertCommand.Connection.Close();
                    return "2";
                }
            }
            Cmd.InsertCommand.Connection.Close();//关闭数据库连接
            return "0"; //成功
        }

        public void XUpDataDB(DataTable Dt1, string TabName, string GJText)//多行修改统一行列,第三参数为下标主键
        {
            int i; DataTable Dt2;
            Dt2 = Dt1.Copy();
            for (i = 0; i < Dt2.Rows.Count; i++)
            {
                this.UpDataDB(Dt2.Rows[i], TabName, GJText);
            }
        }
        public string UpDataDB(DataRow Trows, string TabName, string GJText)// TabName表名
        {
            Cmd = new System.Data.OleDb.OleDbDataAdapter();
            int i;
            // Builds the same SET and WHERE text as SqlDBb.UpDataDB.
            string Xstr1 = "UPDATE " + TabName + " SET ";
            for (i = 0; i < Trows.ItemArray.Length; i++)
            {
                if (i != Trows.ItemArray.Length - 1)
                {
                    if (Trows.Table.Columns[i].Caption != GJText)//为了下标为键
                    {
                        Xstr1 += Trows.Table.Columns[i].Caption + "= @" + Trows.Table.Columns[i].Caption;
                        Xstr1 += ",";
                    }
                }
                else
                {

                    Xstr1 += Trows.Table.Columns[i].Caption + "= @" + Trows.Table.Columns[i].Caption + " WHERE " + GJText + "=@" + Trows.Table.Columns[GJText].Caption;
                }
            }
            Cmd.UpdateCommand = new System.Data.OleDb.OleDbCommand(Xstr1, Conn);
            // Parameters bind by position: the columns of the SET list in their order, then the key.
            for (i = 0; i < Trows.ItemArray.Length; i++)
            {
                if (i == Trows.ItemArray.Length - 1 || Trows.Table.Columns[i].Caption != GJText)
                    Cmd.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@" + Trows.Table.Columns[i].Caption, Trows[i]));
            }
            // The key is appended last to fill the WHERE placeholder. With Id, Name, Age and key
            // Id, the order is Name, Age, Id.
            Cmd.UpdateCommand.Parameters.Add(new System.Data.OleDb.OleDbParameter("@" + GJText, Trows[GJText]));
            Cmd.UpdateCommand.Connection.Open();//打开数据库连接 
            try
            {
                Cmd.UpdateCommand.ExecuteNonQuery();//更新数据库
            }
            catch (System.Data.OleDb.OleDbException SqlEx)
            {
                if (SqlEx.Errors[0].NativeError == 2627)
                {
                    Cmd.UpdateCommand.Connection.Close();
                    return "1";
                }
                else
                {
                    Cmd.UpdateCommand.Connection.Close();
                    return "2";
                }
            }
            Cmd.UpdateCommand.Connection.Close();//关闭数据库连接
            return "0"; //成功
        }

        /// <summary>
        /// OleDbCommandBuilder derives the write commands from the SELECT in DbText and Update
        /// applies Dt1's row states. Any exception becomes "1".
        /// </summary>
        public string OleDbUpDate(DataTable Dt1, string TabName, string DbText)//直接修改
        {
            try
            {
                Cmd = new System.Data.OleDb.OleDbDataAdapter(DbText, Conn);
                System.Data.OleDb.OleDbCommandBuilder Cb = new System.Data.OleDb.OleDbCommandBuilder(Cmd);
                Dt1.TableName = TabName;
                Cmd.Update(Dt1);
                //能把所做的改变更新到与 System.Data.DataTable 关联的 DataSet,显示的也是直接修改SQL库
            }
            catch
            {
                return "1";
            }
            return "0";
        }


    }
    

    public class ImageReset
    {

        /// <summary>
        /// GDI+ needs the source stream to stay open for the life of the returned Image, so mos is
        /// not disposed here.
        /// </summary>
        public System.Drawing.Image ImageBBB(byte[] imatemp)//数据转图片
        {
            MemoryStream mos = new MemoryStream(imatemp);
            return System.Drawing.Image.FromStream(mos);
        }

        public byte[] ImageToByte2(System.Drawing.Image images)
        {
            // Save with only a path writes in the image's own raw format whatever the extension.
            // The file stays in the startup folder, overwritten by the next call, until
            // ClearTempFile deletes it.
            images.Save(System.Windows.Forms.Application.StartupPath + "\\usTemp1.jpg");
            FileStream fs = new FileStream(System.Windows.Forms.Application.StartupPath + "\\usTemp1.jpg", FileMode.Open);
            // The whole file is read into one array sized from its length, and these bytes are
            // returned.
            byte[] byData = new byte[fs.Length];
            fs.Read(byData, 0, (int)fs.Length);
            fs.Close();
            return byData;
        }
        public byte[] ImageToByte(System.Windows.Forms.PictureBox P1)//picturebox转数据
        {
            // The same temp-file route as ImageToByte2, using the PictureBox's current Image. A
            // PictureBox with no Image throws at Save.
            P1.Image.Save(System.Windows.Forms.Application.StartupPath + "\\usTemp1.jpg");
            FileStream fs = new FileStream(System.Windows.Forms.Application.StartupPath + "\\usTemp1.jpg", FileMode.Open);
            byte[] byData = new byte[fs.Length];
            fs.Read(byData, 0, (int)fs.Length);
            fs.Close();
            return byData;
        }


        /// <summary>
        /// 把本地图片转换成可以让RichTextBox控件显示的String
        /// </summary>
        /// <param name="fromfile">本地图片路径</param>
        /// <returns>可以让RichTextBox控件显示的String</returns>
        public string ImageToRichTextBox(string fromfile)
        {
            // Image.FromFile keeps fromfile locked until the image is disposed, which the finally
            // block does.
            Image _image = Image.FromFile(fromfile);
            StringBuilder strbmp = null;
            MemoryStream ms = null;
            Graphics g = null;
            Metafile mf = null;
            try
            {
                strbmp = new StringBuilder();
                ms = new MemoryStream();
                // The metafile needs a reference device context; a throwaway RichTextBox's
                // Graphics provides it, and both are disposed once the Metafile is created.
                RichTextBox box = new RichTextBox();
                g = box.CreateGraphics();
                try
                {
                    IntPtr _hdc = g.GetHdc();
                    mf = new Metafile(ms, _hdc);
                    g.ReleaseHdc(_hdc);
                }
                finally
                {
                    g.Dispose();
                    box.Dispose();
                }
                // Drawing the bitmap into the Graphics of the Metafile records it as EMF content
                // at its pixel size.
                using (g = Graphics.FromImage(mf))
                {
                    g.DrawImage(_image, new Rectangle(0, 0, _image.Width, _image.Height));
                }
                // After GetHenhmetafile the handle belongs to this code; it is converted and then
                // freed by DeleteEnhMetaFile.
                IntPtr _henhmetafile = mf.GetHenhmetafile();

                // The first call passes a null buffer only to learn the WMF size. The second call
                // fills a buffer of that size.
                uint _bufferSize = GdipEmfToWmfBits(_henhmetafile, 0, null, 8, EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
                byte[] pByte = new byte[_bufferSize];
                GdipEmfToWmfBits(_henhmetafile, _bufferSize, pByte, 8, EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
                DeleteEnhMetaFile(_henhmetafile);
                // Each byte becomes two uppercase hex digits, so the byte 10 gives "0A" and the
                // text is twice the WMF byte count.
                for (int i = 0; i < pByte.Length; i++)
                {
                    strbmp.Append($"{pByte[i]:X2}");
                }
                var strPicText = new StringBuilder();
                string rtfHead = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033";
                // picwgoal and pichgoal are the pixel size times 15, so a 200 by 100 image gives
                // \picwgoal3000 and \pichgoal1500.
                string pictHead = @"{\pict\wmetafile8\picwgoal" + _image.Width * 15 + @"\pichgoal" + _image.Height * 15 + " ";
                // Only the pict group is closed here; the outer rtf1 group opened in rtfHead stays
                // unclosed in the returned string.
                string pictEnd = @"}";
                strPicText.Append(rtfHead);
                strPicText.Append(pictHead);
                strPicText.Append(strbmp.ToString());
                strPicText.Append(pictEnd);
                return strPicText.ToString();
            }
            finally
            {
                g?.Dispose();
                mf?.Dispose();
                ms?.Dispose();
                // The image loaded from fromfile is released here on success or failure, which
                // frees the file.
                _image.Dispose();
            }
        }

        /// <summary>
        /// 把System.Drawing.Image转换成可以让RichTextBox控件显示的String
        /// </summary>
        /// <param name="_image">要进行转换的System.Drawing.Image类型的图片对象</param>
        /// <returns>可以让RichTextBox控件显示的String</returns>
        public string ImageToRichTextBox2(Image _image)
        {
            StringBuilder strbmp = null;
            MemoryStream ms = null;
            Graphics g = null;
            Metafile mf = null;
            try
            {
                strbmp = new StringBuilder();
                ms = new MemoryStream();
                RichTextBox box = new RichTextBox();
                g = box.CreateGraphics();
                try
                {
                    IntPtr _hdc = g.GetHdc();
                    mf = new Metafile(ms, _hdc);
                    g.ReleaseHdc(_hdc);
                }
                finally
                {
                    g.Dispose();
                    box.Dispose();
                }
                using (g = Graphics.FromImage(mf))
                {
                    g.DrawImage(_image, new Rectangle(0, 0, _image.Width, _image.Height));
                }
                IntPtr _henhmetafile = mf.GetHenhmetafile();

                uint _bufferSize = GdipEmfToWmfBits(_henhmetafile, 0, null, 8, EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
                byte[] pByte = new byte[_bufferSize];
                GdipEmfToWmfBits(_henhmetafile, _bufferSize, pByte, 8, EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
                DeleteEnhMetaFile(_henhmetafile);
                for (int i = 0; i < pByte.Length; i++)
                {
                    strbmp.Append($"{pByte[i]:X2}");
                }
                var strPicText = new StringBuilder();
                string rtfHead = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033";
                string pictHead = @"{\pict\wmetafile8\picwgoal" + _image.Width * 15 + @"\pichgoal" + _image.Height * 15 + " ";
                string pictEnd = @"}";
                strPicText.Append(rtfHead);
                strPicText.Append(pictHead);
                strPicText.Append(strbmp.ToString());
                strPicText.Append(pictEnd);
                return strPicText.ToString();
            }
            finally
            {
                g?.Dispose();
                mf?.Dispose();
                ms?.Dispose();
            }
        }
        /// <summary>
        /// 将一个EMF格式的图片转换成WMF格式，并返回新WMF的图片数据
        /// </summary>
        /// <param name="_hEmf">EMF格式图片的句柄</param>
        /// <param name="_bufferSize">储存新WMF图片的buffers的大小</param>
        /// <param name="_buffer">储存新WMF图片的buffers数组</param>
        /// <param name="_mappingMode">WMF图片的mapping model</param>
        /// <param name="_flags">the WMF image flags</param>
        [System.Runtime.InteropServices.DllImport("gdiplus.dll")]
        private static extern uint GdipEmfToWmfBits(IntPtr _hEmf, uint _bufferSize, byte[] _buffer, int _mappingMode, EmfToWmfBitsFlags _flags);

        // GetHenhmetafile leaves the EMF handle to its caller, who deletes it once it is converted.
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteEnhMetaFile(IntPtr _hEmf);

        /// <summary>
        /// Bit flags that can be combined; this code passes only EmfToWmfBitsFlagsDefault.
        /// </summary>
        private enum EmfToWmfBitsFlags
        {
            EmfToWmfBitsFlagsDefault = 0x00000000,
            EmfToWmfBitsFlagsEmbedEmf = 0x00000001,
            EmfToWmfBitsFlagsIncludePlaceable = 0x00000002,
            EmfToWmfBitsFlagsNoXORClip = 0x00000004
        }
    }

    public class HostInfo
    {
        public string HostIp()
        {
            // Returns the first address the resolver lists for the local host name, IPv4 or IPv6.
            // An empty list makes the index throw.
            IPHostEntry ipHostEntry = Dns.GetHostByName(Dns.GetHostName());
            IPAddress[] addressList = ipHostEntry.AddressList;
            return addressList[0].ToString();
        }

        public string HostName()
        {
            return Dns.GetHostName();
        }

    }

    public class YNSpace
    {
        /// <summary>
        /// DBNull becomes "" and any other value goes through Convert.ToString, so 12 gives "12". A
        /// null sttt throws at GetType.
        /// </summary>
        public string isdbnull(object sttt)//Convert.ToString 加判断
        {
            string pcs = "";
            if (sttt.GetType().ToString() == "System.DBNull")
                pcs = "";
            else
                pcs = Convert.ToString(sttt);
            return pcs;
        }
    }
}

/*
 * Checks RalveBex's non-database helpers: YNSpace.isdbnull, HostInfo, and ImageReset's picture
 * conversions, each run on a 20 by 10 bitmap with one coloured pixel that must survive the round
 * trip. The assembly attribute runs tests one at a time, so tests that share the temp file or the
 * static SqlDBb.Conn never overlap.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RalveBex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BasicTests
{
    /// <summary>
    /// ImageToByte leaves this file behind and ClearTempFile deletes it, as the test below checks.
    /// </summary>
    static readonly string TempFile = Application.StartupPath + "\\usTemp1.jpg";

    [Fact]
    public void IsDbNullGivesEmptyForDBNullAndConvertsOtherValues()
    {
        var y = new YNSpace();
        Assert.Equal("", y.isdbnull(DBNull.Value));
        Assert.Equal("42", y.isdbnull(42));
    }

    [Fact]
    public void HostInfoNamesThisHostAndOneOfItsAddresses()
    {
        var h = new HostInfo();
        Assert.Equal(Environment.MachineName, h.HostName(), StringComparer.OrdinalIgnoreCase);
        var l = new TcpListener(IPAddress.Parse(h.HostIp()), 0);
        l.Start(); // only an address of this host can be bound
        l.Stop();
    }

    internal static Bitmap Picture()
    {
        var b = new Bitmap(20, 10);
        // The one pixel that AssertSamePicture compares after the round trip.
        b.SetPixel(3, 4, Color.FromArgb(255, 200, 30, 40));
        return b;
    }

    static void AssertSamePicture(byte[] bytes)
    {
        var back = (Bitmap)new ImageReset().ImageBBB(bytes);
        Assert.Equal(new Size(20, 10), back.Size);
        Assert.Equal(Color.FromArgb(255, 200, 30, 40).ToArgb(), back.GetPixel(3, 4).ToArgb());
    }

    [Fact]
    public void ImageToByte2AndImageBBBRoundTripAPicture()
    {
        AssertSamePicture(new ImageReset().ImageToByte2(Picture()));
    }

    [Fact]
    public void ImageToByteReadsThePictureBoxAndClearTempFileRemovesItsTempFile()
    {
        AssertSamePicture(new ImageReset().ImageToByte(new PictureBox { Image = Picture() }));
        Assert.True(File.Exists(TempFile));
        new SqlDBb().ClearTempFile();
        Assert.False(File.Exists(TempFile));
    }

    // The RTF that both calls build: the goal sizes in twips, then the WMF (32 bytes from the GDI+ stand-in) in hex.
    static void AssertRtfOfPicture(string rtf)
    {
        // 300 by 150 twips is the 20 by 10 picture at 15 twips per pixel, and 64 hex digits are
        // the 32 bytes.
        Assert.Matches("^" + Regex.Escape(@"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\pict\wmetafile8\picwgoal300\pichgoal150 ") + "[0-9A-F]{64}}$", rtf);
    }

    [Fact]
    public void ImageToRichTextBoxTurnsAPictureFileIntoRtf()
    {
        string file = Path.GetTempFileName();
        Picture().Save(file, System.Drawing.Imaging.ImageFormat.Png);
        AssertRtfOfPicture(new ImageReset().ImageToRichTextBox(file));
        File.Delete(file);
    }

    [Fact]
    public void ImageToRichTextBox2TurnsAPictureIntoRtf()
    {
        AssertRtfOfPicture(new ImageReset().ImageToRichTextBox2(Picture()));
    }
}

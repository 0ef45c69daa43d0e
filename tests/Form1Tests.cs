using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using eDrawingsX64Helper;
using Xunit;

public class Form1Tests
{
    // Starts the built program on a drawing with the given sheets, as its caller does; returns its
    // exit code and what it printed.
    static Tuple<int, string> Run(string sheets, string args)
    {
        string drawing = Path.GetTempFileName();
        // The temp file is created and then deleted when sheets is null, so the program is given a
        // path that does not exist.
        if (sheets == null)
            File.Delete(drawing);
        else
            File.WriteAllText(drawing, sheets);
        ProcessStartInfo start = new ProcessStartInfo(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eDrawingsX64Helper.exe"),
            drawing + " " + args) { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process process = Process.Start(start))
        {
            // Output is read to the end before waiting, so the child cannot stall on a full pipe
            // while the test waits for it to exit.
            string output = process.StandardOutput.ReadToEnd();
            // A run that has not exited within 60 seconds fails the test instead of returning a
            // result.
            Assert.True(process.WaitForExit(60000));
            return Tuple.Create(process.ExitCode, output);
        }
    }

    static string[] Lines(string output)
    {
        // Removing empty entries drops the empty piece after the final newline, so the count
        // equals the number of printed sheets.
        return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void PrintsEverySheetInColourOnTheNamedPrinter()
    {
        // Two sheets, all pages, both flags off and one copy, so each sheet prints once in colour
        // and in portrait.
        var run = Run("297 420\n420 297\n", "Plotter all 0 0 1 no");
        Assert.Equal(0, run.Item1);
        string[] lines = Lines(run.Item2);
        Assert.Equal(2, lines.Length);
        Assert.Contains("sheet 1 297x420 on Plotter, EMVPrintOrientation_Portrait, paper 9, colour", lines[0]);
        Assert.Contains("sheet 2 420x297 on Plotter", lines[1]);
    }

    [Fact]
    public void PrintsOnlyTheAskedPagesSkippingBadItems()
    {
        // With three sheets, the non-numeric item "x" is skipped, so only sheets 1 and 3 print and
        // the run still exits with 0.
        var run = Run("1 2\n1 2\n1 2\n", "Plotter 1,x,3 0 0 1 no");
        Assert.Equal(0, run.Item1);
        string[] lines = Lines(run.Item2);
        Assert.Equal(2, lines.Length);
        Assert.Contains("sheet 1 ", lines[0]);
        Assert.Contains("sheet 3 ", lines[1]);
    }

    [Fact]
    public void PrintsCopiesOneAfterTheOther()
    {
        // Uppercase ALL works like all, and two copies of two sheets print in the order 1, 2, 1,
        // 2, so lines[2] starts the second copy.
        var run = Run("1 2\n1 2\n", "Plotter ALL 0 0 2 no");
        Assert.Equal(0, run.Item1);
        string[] lines = Lines(run.Item2);
        Assert.Equal(4, lines.Length);
        Assert.Contains("sheet 2 ", lines[1]);
        Assert.Contains("sheet 1 ", lines[2]);

        // With page ranges a copy is done only once each of its ranges has printed.
        run = Run("1 2\n1 2\n1 2\n", "Plotter 1,3 0 0 2 no");
        Assert.Equal(0, run.Item1);
        lines = Lines(run.Item2);
        // Ranges 1 and 3 print in turn for each copy, giving sheets 1, 3, 1, 3.
        Assert.Equal(4, lines.Length);
        Assert.Contains("sheet 3 ", lines[1]);
        Assert.Contains("sheet 1 ", lines[2]);
    }

    [Fact]
    public void AutoOrientationFollowsTheFirstSheetElseThePrinter()
    {
        // With the third argument set to 1, a first sheet of 420x297 is wider than tall and prints
        // landscape. A taller first sheet stays portrait even if later sheets are wide. With the
        // flag at 0, the orientation does not come from the sheet.
        Assert.Contains("Landscape", Run("420 297\n297 420\n", "Plotter all 1 0 1 no").Item2);
        Assert.DoesNotContain("Landscape", Run("297 420\n420 297\n", "Plotter all 1 0 1 no").Item2);
        Assert.DoesNotContain("Landscape", Run("420 297\n", "Plotter all 0 0 1 no").Item2);
    }

    [Fact]
    public void PrintsInGrayscale()
    {
        // Setting the fourth argument to 1 switches the job from colour to grayscale.
        var run = Run("1 2\n", "Plotter all 0 1 1 no");
        Assert.Equal(0, run.Item1);
        Assert.Contains("grayscale", run.Item2);
    }

    [Fact]
    public void AppendsEachEndToTheLog()
    {
        // The log starts out absent, so the two runs must create it and then append to it, leaving
        // exactly two lines.
        string log = Path.GetTempFileName();
        File.Delete(log);
        Assert.Equal(0, Run("1 2\n", "Plotter all 0 0 1 " + log).Item1);
        // Page 9 is beyond the drawing's single sheet, so printing fails with exit code 1, yet an
        // entry is still written to the log.
        Assert.Equal(1, Run("1 2\n", "Plotter 9 0 0 1 " + log).Item1);
        // The log is read as UTF-16, so the program must write it in that encoding.
        string[] lines = File.ReadAllLines(log, Encoding.Unicode);
        Assert.Equal(2, lines.Length);
        Assert.StartsWith("<span>CloseApp(eDrawingsControl_OnFinishedPrintingDocument(", lines[0]);
        Assert.StartsWith("<span>CloseApp(eDrawingsControl_OnFailedPrintingDocument(", lines[1]);
    }

    [Fact]
    public void FailuresExitWithOneAndPrintNothing()
    {
        // Each case fails before any sheet prints: an unknown printer, page 3 of a two-sheet
        // drawing, a page list with no usable item, and too few arguments.
        foreach (string args in new[] { "NoSuchPrinter all 0 0 1 no", "Plotter 3 0 0 1 no", "Plotter x 0 0 1 no", "Plotter all 0 0" })
        {
            var run = Run("1 2\n1 2\n", args);
            Assert.Equal(1, run.Item1);
            Assert.Equal("", run.Item2);
        }
        Assert.Equal(1, Run(null, "Plotter all 0 0 1 no").Item1);
    }

    [Fact]
    public void PagesRangeRules()
    {
        var all = new Form1.PagesRangeType();
        // The word is accepted in any case, as the command-line runs with all and ALL also rely
        // on.
        Assert.True(all.LoadFromString("All"));
        Assert.True(all.bPrintAll);

        var pages = new Form1.PagesRangeType();
        // A single page n becomes the range n to n, "a-b" gives first a and last b, and the ranges
        // keep their input order.
        Assert.True(pages.LoadFromString("3,2-5"));
        Assert.Equal(new[] { 3, 3, 2, 5 }, new[] { pages.ranges[0].nPageFirst, pages.ranges[0].nPageLast, pages.ranges[1].nPageFirst, pages.ranges[1].nPageLast });

        // A non-numeric item and an empty item between commas are both skipped without failing the
        // parse, leaving two ranges.
        foreach (string skipped in new[] { "1,x,4-6", "1,,4-6" })
        {
            var range = new Form1.PagesRangeType();
            Assert.True(range.LoadFromString(skipped));
            Assert.Equal(2, range.ranges.Count);
            Assert.Equal(4, range.ranges[1].nPageFirst);
            Assert.Equal(6, range.ranges[1].nPageLast);
        }

        // An empty string, or a list in which no item parses, returns false, and the failed parse
        // leaves bPrintAll false.
        Assert.False(new Form1.PagesRangeType().LoadFromString(""));
        var bad = new Form1.PagesRangeType();
        Assert.False(bad.LoadFromString("x,y"));
        Assert.False(bad.bPrintAll);
    }
}

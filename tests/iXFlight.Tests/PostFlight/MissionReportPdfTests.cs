/*
 * Drives PDFReportCreator as a long mission report. CreateDocument opens it, the Add calls append
 * content in the order given, and CloseDocument writes the file and returns its path. The file is
 * then reopened with PDFsharp to check its name, title and page count, and that each page holds
 * more than a lone heading.
 */
using iXFlight.EventGroups;
using iXFlight.PostFlight;
using PdfSharp.Fonts;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using PdfSharp.WPFonts;
using Xunit;

namespace iXFlight.Tests.PostFlight;

public class MissionReportPdfTests
{
    // The program uses the Windows fonts; here PDFsharp's own Segoe WP faces stand in for Arial.
    private sealed class PackageFonts : IFontResolver
    {
        /// <summary>
        /// Every family resolves to one of two faces, chosen by the bold flag alone; italic is
        /// ignored.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new(bold ? "SegoeWPBold" : "SegoeWP");
        public byte[] GetFont(string faceName) => faceName == "SegoeWPBold" ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP;
    }

    /// <summary>
    /// The setting is global to the process, so ??= leaves in place any resolver that is already
    /// set.
    /// </summary>
    static MissionReportPdfTests() => GlobalFontSettings.FontResolver ??= new PackageFonts();

    // The calls MissionReportManager.GenerateReport makes for a long report of one charted line.
    [Fact]
    public void LongReportIsSavedUnderThePlanNameWithChartsAndATableThatRunsOverPages()
    {
        var folder = Path.Combine(Directory.CreateTempSubdirectory("report").FullName, "Reports");
        var report = new PDFReportCreator();
        report.CreateDocument("iX Flight Pro", folder, MissionDebriefTypes.Long, "North/1", new DateTime(2026, 5, 3, 14, 5, 9), null);
        report.AddImage(null, "RGB Images Map", new List<string> { "(Line Number, Image Index)" });
        report.AddParagraph("Charts");
        report.AddParagraphTitle("Line 1 - 14:05", true);
        double[] pitch = Enumerable.Range(0, 121).Select(i => Math.Sin(i / 10.0) * 3).ToArray();
        report.AddChart("Pitch", pitch, new[] { 0, 60, 120 }, new[] { 1, 2, 3 }, 0, -5, 5, 2.5, "Degrees");
        report.AddChart("Altitude", pitch.Select(p => 1000 + p).ToArray(), new[] { 0, 120 }, new[] { 1, 3 }, 1000, 800, 1200, 100, "Meters");
        report.Add2ColTable("Statistics", new[] { "Average Horizontal Distance From Line" }, new[] { "1.2 Meters" });
        var lines = Enumerable.Range(1, 80).Select(i => $"{i}").ToArray();
        report.AddTable("Times UTC", lines, new[] { "Line Number", "Start", "End" }, new List<string[]> { lines, lines });
        var path = report.CloseDocument();

        // The slash in "North/1" becomes an underscore in the file name while the document title
        // keeps it, and the colons of the time become hyphens.
        Assert.Equal(Path.Combine(folder, "North_1 Long Report 2026-05-03 14-05-09.pdf"), path);
        using var pdf = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        Assert.Equal("North/1 Mission Report", pdf.Info.Title);
        Assert.Equal(4, pdf.PageCount);
        // Every page holds more than its number and one heading: no page is left with "Charts" alone.
        foreach (var page in pdf.Pages)
        {
            // Tj and TJ are the PDF operators that show text, so more than two per page means more
            // than a page number and one heading.
            Assert.True(ContentReader.ReadContent(page).OfType<COperator>().Count(o => o.OpCode.Name is "Tj" or "TJ") > 2);
        }
    }
}

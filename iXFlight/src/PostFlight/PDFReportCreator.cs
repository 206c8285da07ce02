using iXFlight.EventGroups;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace iXFlight.PostFlight
{
    /// <summary>
    /// Writes the mission report PDF (PDFsharp): a header, map images with footnotes, paragraph
    /// titles, per-line charts and tables, flowing top to bottom over A4 pages.
    /// </summary>
    internal class PDFReportCreator
    {
        private const double kMargin = 50;
        private const double kRowHeight = 16;

        private readonly XFont _titleFont;
        private readonly XFont _headingFont;
        private readonly XFont _textFont;
        private readonly XFont _smallFont;
        private readonly XFont _headerCellFont;

        private PdfDocument _document;
        private PdfPage _page;
        private XGraphics _gfx;
        private double _y;
        private string _fullPath;

        static PDFReportCreator()
        {
            // The program runs on Windows; a caller that set its own resolver keeps it.
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            }
        }

        public PDFReportCreator()
        {
            _titleFont = new XFont("Arial", 20, XFontStyleEx.Bold);
            _headingFont = new XFont("Arial", 13, XFontStyleEx.Bold);
            _textFont = new XFont("Arial", 10, XFontStyleEx.Regular);
            _smallFont = new XFont("Arial", 8, XFontStyleEx.Regular);
            _headerCellFont = new XFont("Arial", 8, XFontStyleEx.Bold);
        }

        private double ContentWidth => _page.Width.Point - 2 * kMargin;
        private double Bottom => _page.Height.Point - kMargin;

        /// <summary>
        /// Starts the document in destinationFolder (created if missing); the file is named after
        /// the plan, the report type and the execution start. A logo file, if given, heads the
        /// first page.
        /// </summary>
        public void CreateDocument(string author, string destinationFolder, MissionDebriefTypes reportType, string planName, DateTime executionStart, string logoPath)
        {
            Directory.CreateDirectory(destinationFolder);
            string fileName = $"{planName} {reportType} Report {executionStart:yyyy-MM-dd HH-mm-ss}.pdf";
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            _fullPath = Path.Combine(destinationFolder, fileName);

            _document = new PdfDocument();
            _document.Info.Title = $"{planName} Mission Report";
            _document.Info.Author = author;
            _document.Info.Creator = author;
            NewPage();

            if (!string.IsNullOrEmpty(logoPath) && File.Exists(logoPath))
            {
                using XImage logo = XImage.FromFile(logoPath);
                double height = 40;
                double width = logo.PointWidth * height / logo.PointHeight;
                _gfx.DrawImage(logo, kMargin, _y, width, height);
                _y += height + 10;
            }

            DrawText($"{planName} - Mission Report", _titleFont, XBrushes.Black);
            DrawText($"{reportType} report, execution start {executionStart:yyyy-MM-dd HH:mm:ss} UTC", _textFont, XBrushes.Black);
            DrawText($"Created by {author} on {DateTime.Now:yyyy-MM-dd HH:mm}", _textFont, XBrushes.Gray);
            _y += 10;
        }

        /// <summary>
        /// Adds an image scaled to the page width (or to the free page height) under its title,
        /// followed by the footnotes. A missing file adds only the title and a note.
        /// </summary>
        public void AddImage(string imagePath, string title, List<string> footnotes)
        {
            EnsureSpace(200);
            DrawText(title, _headingFont, XBrushes.Black);
            if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
            {
                DrawText("(map not available)", _textFont, XBrushes.Gray);
                return;
            }

            using XImage image = XImage.FromFile(imagePath);
            double footHeight = (footnotes?.Count ?? 0) * 11 + 10;
            double width = ContentWidth;
            double height = image.PointHeight * width / image.PointWidth;
            if (_y + height + footHeight > Bottom && _y > kMargin + 60)
            {
                NewPage();
                DrawText(title, _headingFont, XBrushes.Black);
            }
            double free = Bottom - _y - footHeight;
            if (height > free)
            {
                width *= free / height;
                height = free;
            }
            _gfx.DrawImage(image, kMargin + (ContentWidth - width) / 2, _y, width, height);
            _y += height + 4;
            foreach (string note in footnotes ?? new List<string>())
            {
                DrawText(note, _smallFont, XBrushes.DimGray);
            }
            _y += 6;
        }

        /// <summary>
        /// Writes the text as a section heading; the caller asks for a page break on the title
        /// that follows it.
        /// </summary>
        public void AddParagraph(string text)
        {
            DrawText(text, _titleFont, XBrushes.Black);
            _y += 6;
        }

        /// <summary>
        /// Writes a heading, on a new page when addPageBreak is set.
        /// </summary>
        public void AddParagraphTitle(string title, bool addPageBreak)
        {
            if (addPageBreak)
            {
                NewPage();
            }
            EnsureSpace(60);
            _y += 4;
            DrawText(title, _headingFont, XBrushes.Black);
        }

        /// <summary>
        /// Draws a line chart of values (one sample a step) on a y axis from min to max with a grid
        /// line every majorUnit, a dashed target line, and a tick with the image number at each
        /// sample position in times (indices holds the image numbers, same order).
        /// </summary>
        public void AddChart(string title, double[] values, int[] times, int[] indices, double target, double min, double max, double majorUnit, string unitName)
        {
            const double chartHeight = 130;
            const double axisWidth = 45;
            EnsureSpace(chartHeight + 40);
            DrawText($"{title} ({unitName})", _textFont, XBrushes.Black);

            double left = kMargin + axisWidth;
            double width = ContentWidth - axisWidth;
            double top = _y + 4;
            double range = max - min;
            double Y(double v) => top + chartHeight - (Math.Min(Math.Max(v, min), max) - min) / range * chartHeight;
            double X(double i) => left + (values.Length > 1 ? i / (values.Length - 1) * width : 0);

            var gridPen = new XPen(XColors.LightGray, 0.5);
            if (majorUnit > 0)
            {
                for (double v = min; v <= max + majorUnit / 1000; v += majorUnit)
                {
                    _gfx.DrawLine(gridPen, left, Y(v), left + width, Y(v));
                    _gfx.DrawString($"{v:0.##}", _smallFont, XBrushes.Black, new XRect(kMargin, Y(v) - 5, axisWidth - 4, 10), XStringFormats.CenterRight);
                }
            }
            _gfx.DrawRectangle(new XPen(XColors.Black, 0.7), left, top, width, chartHeight);
            _gfx.DrawLine(new XPen(XColors.Green, 0.8) { DashStyle = XDashStyle.Dash }, left, Y(target), left + width, Y(target));

            if (values.Length > 1)
            {
                XPoint[] points = values.Select((v, i) => new XPoint(X(i), Y(v))).ToArray();
                _gfx.DrawLines(new XPen(XColors.Blue, 1), points);
            }

            var tickPen = new XPen(XColors.Red, 0.6);
            for (int i = 0; i < Math.Min(times.Length, indices.Length); i++)
            {
                double x = X(times[i]);
                _gfx.DrawLine(tickPen, x, top + chartHeight, x, top + chartHeight + 4);
                _gfx.DrawString($"{indices[i]}", _smallFont, XBrushes.Red, new XRect(x - 10, top + chartHeight + 4, 20, 10), XStringFormats.TopCenter);
            }
            _y = top + chartHeight + 22;
        }

        /// <summary>
        /// A two-column table: names on the left, values on the right.
        /// </summary>
        public void Add2ColTable(string title, string[] names, string[] values)
        {
            EnsureSpace(kRowHeight * 2 + 20);
            DrawText(title, _textFont, XBrushes.Black);
            double nameWidth = ContentWidth * 0.7;
            for (int i = 0; i < names.Length; i++)
            {
                EnsureSpace(kRowHeight);
                DrawCell(names[i], kMargin, nameWidth, false);
                DrawCell(i < values.Length ? values[i] : "", kMargin + nameWidth, ContentWidth - nameWidth, false);
                _y += kRowHeight;
            }
            _y += 8;
        }

        /// <summary>
        /// A table with a header row of columns; the first column holds rowHeaders and each array
        /// in values fills the next column, row by row. columnWidths are relative widths (one per
        /// column); without them the columns share the width equally. The header row repeats on
        /// each new page.
        /// </summary>
        public void AddTable(string title, string[] rowHeaders, string[] columns, List<string[]> values, List<double> columnWidths = null)
        {
            EnsureSpace(kRowHeight * 3 + 20);
            DrawText(title, _textFont, XBrushes.Black);
            List<double> relative = columnWidths ?? columns.Select(c => 1d).ToList();
            double total = relative.Sum();
            double[] widths = relative.Select(w => w / total * ContentWidth).ToArray();

            void Header()
            {
                double x = kMargin;
                for (int c = 0; c < columns.Length; c++)
                {
                    DrawCell(columns[c], x, widths[c], true);
                    x += widths[c];
                }
                _y += kRowHeight;
            }

            Header();
            for (int r = 0; r < rowHeaders.Length; r++)
            {
                if (_y + kRowHeight > Bottom)
                {
                    NewPage();
                    Header();
                }
                double x = kMargin;
                DrawCell(rowHeaders[r], x, widths[0], false);
                x += widths[0];
                for (int c = 1; c < columns.Length; c++)
                {
                    string[] column = c - 1 < values.Count ? values[c - 1] : null;
                    DrawCell(column != null && r < column.Length ? column[r] : "", x, widths[c], false);
                    x += widths[c];
                }
                _y += kRowHeight;
            }
            _y += 8;
        }

        /// <summary>
        /// Saves the document and returns its full path.
        /// </summary>
        public string CloseDocument()
        {
            _gfx?.Dispose();
            _gfx = null;
            _document.Save(_fullPath);
            _document.Close();
            return _fullPath;
        }

        private void NewPage()
        {
            _gfx?.Dispose();
            _page = _document.AddPage();
            _page.Size = PdfSharp.PageSize.A4;
            _gfx = XGraphics.FromPdfPage(_page);
            _y = kMargin;
            _gfx.DrawString($"{_document.PageCount}", _smallFont, XBrushes.Gray,
                new XRect(kMargin, _page.Height.Point - kMargin + 15, ContentWidth, 10), XStringFormats.TopCenter);
        }

        private void EnsureSpace(double height)
        {
            if (_y + height > Bottom)
            {
                NewPage();
            }
        }

        private void DrawText(string text, XFont font, XBrush brush)
        {
            double height = font.GetHeight();
            EnsureSpace(height);
            _gfx.DrawString(text ?? "", font, brush, new XRect(kMargin, _y, ContentWidth, height), XStringFormats.TopLeft);
            _y += height + 2;
        }

        private void DrawCell(string text, double x, double width, bool header)
        {
            if (header)
            {
                _gfx.DrawRectangle(XBrushes.LightGray, x, _y, width, kRowHeight);
            }
            _gfx.DrawRectangle(new XPen(XColors.Gray, 0.5), x, _y, width, kRowHeight);
            _gfx.DrawString(text ?? "", header ? _headerCellFont : _smallFont, XBrushes.Black,
                new XRect(x + 3, _y, width - 6, kRowHeight), XStringFormats.CenterLeft);
        }
    }
}

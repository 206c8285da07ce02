// Replaces LiveCharts.Wpf.CartesianChart and its base LiveCharts.Wpf.Charts.Base.Chart (the
// LiveCharts.Wpf package, not served). It draws the series it is given plainly: grid lines and
// labels at the axis steps, line series as polylines with their points, column series as bars
// from the bottom of the plot; it redraws when series, values or axes change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf.Charts.Base
{
    /// <summary>
    /// Chart derives from FrameworkElement and paints everything in OnRender, whereas in LiveCharts
    /// it derives from UserControl. This stub shows no tooltip, legend or animation.
    /// </summary>
    public abstract class Chart : FrameworkElement
    {
        private readonly List<INotifyCollectionChanged> _collections = new();
        private readonly List<INotifyPropertyChanged> _items = new();

        /// <summary>Watches the given collections and items again from scratch, then redraws.</summary>
        protected void Watch(IEnumerable<INotifyCollectionChanged> collections, IEnumerable<INotifyPropertyChanged> items)
        {
            foreach (var c in _collections) c.CollectionChanged -= OnChanged;
            foreach (var i in _items) i.PropertyChanged -= OnChanged;
            _collections.Clear();
            _items.Clear();
            _collections.AddRange(collections.Where(c => c != null));
            _items.AddRange(items.Where(i => i != null));
            foreach (var c in _collections) c.CollectionChanged += OnChanged;
            foreach (var i in _items) i.PropertyChanged += OnChanged;
            InvalidateVisual();
        }

        protected abstract void Rewatch();

        private void OnChanged(object sender, EventArgs e)
        {
            if (sender is SeriesCollection || sender is AxesCollection)
                Dispatcher.BeginInvoke(Rewatch);
            else
                Dispatcher.BeginInvoke(InvalidateVisual);
        }
    }
}

namespace LiveCharts.Wpf
{
    using LiveCharts.Wpf.Charts.Base;

    public class CartesianChart : Chart
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, (d, _) => ((CartesianChart)d).Rewatch()));

        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register(
            nameof(AxisX), typeof(AxesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, (d, _) => ((CartesianChart)d).Rewatch()));

        public static readonly DependencyProperty AxisYProperty = DependencyProperty.Register(
            nameof(AxisY), typeof(AxesCollection), typeof(CartesianChart),
            new FrameworkPropertyMetadata(null, (d, _) => ((CartesianChart)d).Rewatch()));

        private static readonly Typeface LabelFace = new("Segoe UI");
        private const double Margin = 30;

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public AxesCollection AxisX
        {
            get => (AxesCollection)GetValue(AxisXProperty);
            set => SetValue(AxisXProperty, value);
        }

        public AxesCollection AxisY
        {
            get => (AxesCollection)GetValue(AxisYProperty);
            set => SetValue(AxisYProperty, value);
        }

        protected override void Rewatch()
        {
            var series = Series?.ToList() ?? new List<ISeriesView>();
            var axes = (AxisX ?? Enumerable.Empty<Axis>()).Concat(AxisY ?? Enumerable.Empty<Axis>()).ToList();
            Watch(new INotifyCollectionChanged[] { Series, AxisX, AxisY }.Concat(series.Select(s => s.Values)),
                axes);
        }

        protected override void OnRender(DrawingContext dc)
        {
            var plot = new Rect(Margin, 5, Math.Max(0, ActualWidth - Margin - 5), Math.Max(0, ActualHeight - Margin - 5));
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            if (Series == null || plot.Width <= 0 || plot.Height <= 0)
                return;

            var points = Series.Where(s => s.Values != null)
                .ToDictionary(s => s, s => s.Values.GetPoints(Series.Configuration).ToList());
            var all = points.Values.SelectMany(p => p).ToList();
            var axisX = AxisX?.FirstOrDefault() ?? new Axis();
            var axisY = AxisY?.FirstOrDefault() ?? new Axis();
            var (minX, maxX) = Range(axisX, all.Select(p => p.X));
            var (minY, maxY) = Range(axisY, all.Select(p => p.Y));

            Point ToScreen((double X, double Y) p) => new(
                plot.Left + (p.X - minX) / (maxX - minX) * plot.Width,
                plot.Bottom - (p.Y - minY) / (maxY - minY) * plot.Height);

            var gridPen = new Pen(Brushes.Gray, 0.5);
            DrawGrid(dc, axisX, minX, maxX, gridPen, v => ToScreen((v, minY)), true);
            DrawGrid(dc, axisY, minY, maxY, gridPen, v => ToScreen((minX, v)), false);

            dc.PushClip(new RectangleGeometry(plot));
            foreach (var (view, values) in points)
            {
                if (view is not Series series)
                    continue;
                var screen = values.Select(ToScreen).ToList();
                if (series is ColumnSeries)
                {
                    // Each column is the series' Width wide, or 4 when unset, and centred on its
                    // point, whereas LiveCharts sizes columns from the axis unit up to
                    // MaxColumnWidth.
                    var width = double.IsNaN(series.Width) ? 4 : series.Width;
                    foreach (var p in screen)
                        dc.DrawRectangle(series.Fill, null, new Rect(p.X - width / 2, Math.Min(p.Y, plot.Bottom), width, Math.Max(0, plot.Bottom - p.Y)));
                }
                else if (series is LineSeries line)
                {
                    // An unset Stroke falls back to black here, and a column series without Fill
                    // draws nothing, unlike LiveCharts, which gives each series a colour from its
                    // default palette.
                    var pen = new Pen(line.Stroke ?? Brushes.Black, 1.5);
                    // Neighbouring points are joined by straight lines, so LineSmoothness has no
                    // effect, whereas LiveCharts curves the line by it.
                    for (var i = 1; i < screen.Count; i++)
                        dc.DrawLine(pen, screen[i - 1], screen[i]);
                    if (line.PointGeometry != null && line.PointGeometrySize > 0)
                        foreach (var p in screen)
                            dc.DrawEllipse(line.PointForeground ?? line.Stroke, null, p, line.PointGeometrySize / 2, line.PointGeometrySize / 2);
                }
            }
            dc.Pop();
        }

        private static (double Min, double Max) Range(Axis axis, IEnumerable<double> values)
        {
            var list = values.ToList();
            var min = double.IsNaN(axis.MinValue) ? (list.Count > 0 ? list.Min() : 0) : axis.MinValue;
            var max = double.IsNaN(axis.MaxValue) ? (list.Count > 0 ? list.Max() : 1) : axis.MaxValue;
            return max > min ? (min, max) : (min, min + 1);
        }

        private void DrawGrid(DrawingContext dc, Axis axis, double min, double max, Pen pen, Func<double, Point> at, bool vertical)
        {
            var step = double.IsNaN(axis.Separator?.Step ?? double.NaN) ? (max - min) / 5 : axis.Separator.Step;
            if (step <= 0)
                return;
            var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            for (var v = Math.Ceiling(min / step) * step; v <= max; v += step)
            {
                var p = at(v);
                var text = new FormattedText(axis.LabelFormatter?.Invoke(v) ?? v.ToString(CultureInfo.CurrentCulture),
                    CultureInfo.CurrentCulture, FlowDirection.LeftToRight, LabelFace, 10, Brushes.Gray, dpi);
                if (vertical)
                {
                    dc.DrawLine(pen, new Point(p.X, 5), p);
                    dc.DrawText(text, new Point(p.X - text.Width / 2, p.Y + 2));
                }
                else
                {
                    dc.DrawLine(pen, p, new Point(ActualWidth - 5, p.Y));
                    dc.DrawText(text, new Point(p.X - text.Width - 2, p.Y - text.Height / 2));
                }
            }
        }
    }
}

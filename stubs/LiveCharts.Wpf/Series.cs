// Replaces LiveCharts.Wpf.LineSeries, ColumnSeries, Axis, Separator, AxesCollection and
// DefaultGeometries (the LiveCharts.Wpf package, not served). Only the members
// TemperatureChartViewModel sets; the CartesianChart reads them to draw.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf;

public abstract class Series : FrameworkElement, ISeriesView
{
    public string Title { get; set; }
    public IChartValues Values { get; set; }
    public Brush Stroke { get; set; }
    public Brush Fill { get; set; }
    public Brush Foreground { get; set; }
    /// <summary>
    /// The stub chart never draws data labels, whatever this is set to.
    /// </summary>
    public bool DataLabels { get; set; }
}

public class LineSeries : Series
{
    public Geometry PointGeometry { get; set; }
    public Brush PointForeground { get; set; }
    public double PointGeometrySize { get; set; } = 8;
    /// <summary>
    /// LineSmoothness starts at 0 here, while LiveCharts starts it at 0.7.
    /// </summary>
    public double LineSmoothness { get; set; }
}

public class ColumnSeries : Series
{
}

public class Separator
{
    public double Step { get; set; } = double.NaN;
}

/// <summary>An axis: its range (NaN means from the data), grid step and label text.</summary>
public class Axis : INotifyPropertyChanged
{
    private double _minValue = double.NaN;
    private double _maxValue = double.NaN;

    public event PropertyChangedEventHandler PropertyChanged;

    public double MinValue
    {
        get => _minValue;
        set { _minValue = value; OnPropertyChanged(); }
    }

    public double MaxValue
    {
        get => _maxValue;
        set { _maxValue = value; OnPropertyChanged(); }
    }

    public Separator Separator { get; set; } = new();

    public Func<double, string> LabelFormatter { get; set; }

    private void OnPropertyChanged([CallerMemberName] string name = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

public class AxesCollection : ObservableCollection<Axis>
{
}

public static class DefaultGeometries
{
    public static Geometry Circle { get; } = CreateCircle();

    private static Geometry CreateCircle()
    {
        var circle = new EllipseGeometry(new Point(0, 0), 0.5, 0.5);
        circle.Freeze();
        return circle;
    }
}

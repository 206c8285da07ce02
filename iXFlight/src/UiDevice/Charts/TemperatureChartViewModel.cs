/*
 * Keeps a rolling LiveCharts plot of sensor and shutter temperatures plus line-start markers. The
 * constructor sets a mapper that plots each DateModel by its age in minutes and builds the axes
 * and series on the UI thread; UpdateTemps then appends a pair of readings, trims old points and
 * recenters the Y axis around them, while the click handlers reset the view or keep left clicks
 * from the chart.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;

namespace iXFlight.UiDevice.Charts;

internal class TemperatureChartViewModel : PropertyChangedBase
{
    private LineSeries _sensorSeries;
    private LineSeries _shutterSeries;
    private Axis _axisY;

    private ColumnSeries _lineStartSeries;
    private Axis _axisX;

    public TemperatureChartViewModel()
    {
        // X is minutes relative to the moment the chart reads the point, so older samples get
        // negative values and the newest sits near zero.
        CartesianMapper<DateModel> mapper = Mappers.Xy<DateModel>()
            .X(dayModel => (dayModel.DateTime - DateTime.Now).TotalMinutes)
            .Y(dayModel => dayModel.Value);
        SeriesCollection = new SeriesCollection(mapper);

        AxisY = new AxesCollection();
        AxisX = new AxesCollection();
        // Invoke is synchronous, so the series and axes exist before the constructor returns and
        // UpdateTemps can use them.
        Application.Current.Dispatcher.Invoke(CreatePlot);
    }

    public void UpdateTemps(double sensor, double shutter)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Trimming before adding caps each series at 61 points: at 61 one is removed and a new
            // one added.
            TrimChartValues(_sensorSeries.Values);
            TrimChartValues(_shutterSeries.Values);

            var now = DateTime.Now;
            _sensorSeries.Values.Add(new DateModel(now, Math.Round(sensor, 2)));
            _shutterSeries.Values.Add(new DateModel(now, Math.Round(shutter, 2)));

            // center axisY on the sensor and shutter temps
            var temp = (shutter < -99
                ? sensor
                : Math.Abs(sensor - shutter) > 12
                    ? shutter
                    : (shutter + sensor) / 2);
            // A shutter value below -99 makes the axis follow the sensor alone, a gap over 12
            // follows the shutter, otherwise the midpoint is used. Example: sensor 30, shutter 32
            // gives 31 and an axis of 25 to 37; sensor 30, shutter 50 gives 44 to 56.
            _axisY.MinValue = temp - 6;
            _axisY.MaxValue = temp + 6;
        });
    }

    public void AddLineStart()
    {
        // Marks the current time with a column of height 100.
        _lineStartSeries.Values.Add(new DateModel(DateTime.Now, 100));
    }

    public void OnRightClick()
    {
        // Restores the ranges CreatePlot starts with: the last 60 minutes up to one minute ahead,
        // and 20 to 40 degrees.
        _axisX.MinValue = -60;
        _axisX.MaxValue = 1;
        _axisY.MinValue = 20;
        _axisY.MaxValue = 40;
    }

    public void OnLeftClick(ActionExecutionContext context)
    {
        if (context.EventArgs is MouseButtonEventArgs args)
            args.Handled = true;                        // don't transfer event to chart
    }

    // Accessors
    public SeriesCollection SeriesCollection { get; set; }
    public AxesCollection AxisY { get; set; }
    public AxesCollection AxisX { get; set; }

    private void CreatePlot()
    {
        _axisY = new Axis
        {
            MinValue = 20,
            MaxValue = 40,
            Separator = new Separator
            {
                Step = 2,
            },
            LabelFormatter = val => $"{val}°"
        };
        AxisY.Add(_axisY);

        _axisX = new Axis
        {
            MinValue = -60,
            MaxValue = 1,
            Separator = new Separator
            {
                Step = 30,
            },
            LabelFormatter = val => $"{val} min"
        };
        AxisX.Add(_axisX);

        // TryFindResource yields null for a missing key, and the null-conditional gives null
        // without an application, so the brush may be null.
        var sensorBrush = Application.Current?.TryFindResource("MarkBrush") as Brush;
        _sensorSeries = new LineSeries
        {
            Title = "Sensor",
            PointGeometry = DefaultGeometries.Circle,
            Values = new ChartValues<DateModel>(),
            PointForeground = sensorBrush,
            Foreground = sensorBrush,
            Stroke = sensorBrush,
            PointGeometrySize = 2,
            Fill = Brushes.Transparent,
            LineSmoothness = .8,
            DataLabels = false
        };
        _shutterSeries = new LineSeries
        {
            Title = "Shutter",
            PointGeometry = DefaultGeometries.Circle,
            Values = new ChartValues<DateModel>(),
            PointForeground = Application.Current?.TryFindResource("SelectionBrush") as Brush,
            Foreground = Application.Current?.TryFindResource("SelectionBrush") as Brush,
            Stroke = Application.Current?.TryFindResource("SelectionBrush") as Brush,
            PointGeometrySize = 2,
            Fill = Brushes.Transparent,
            LineSmoothness = .8,
            DataLabels = false
        };
        _lineStartSeries = new ColumnSeries
        {
            Title = "Line Start",
            Values = new ChartValues<DateModel>(),
            Foreground = Brushes.LightGray,
            Stroke = Brushes.LightGray,
            Fill = Brushes.LightGray,
            Width = 2,
            DataLabels = false,
        };

        SeriesCollection.Add(_sensorSeries);
        SeriesCollection.Add(_shutterSeries);
        SeriesCollection.Add(_lineStartSeries);
    }

    /// <summary>
    /// Point type read by the mapper: DateTime gives the X age and Value the Y.
    /// </summary>
    public class DateModel
    {
        public DateModel(DateTime dateTime, double value)
        {
            DateTime = dateTime;
            Value = value;
        }

        public DateTime DateTime { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// Removes at most the single oldest point per call, so a series only shrinks by one each time.
    /// </summary>
    private void TrimChartValues(IChartValues values)
    {
        const int count = 60;
        if (values.Count > count)
        {
            values.RemoveAt(0);
        }
    }
}

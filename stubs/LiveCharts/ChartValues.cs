// Replaces LiveCharts.IChartValues, LiveCharts.ChartValues<T>, LiveCharts.ISeriesView and
// LiveCharts.SeriesCollection (the LiveCharts package, not served). Only the members
// TemperatureChartViewModel calls, plus GetPoints, which gives the chart the X/Y points of the
// values through the mapper of the series collection.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using LiveCharts.Configurations;

namespace LiveCharts;

public interface IChartValues : IList, INotifyCollectionChanged
{
    /// <summary>The values as X/Y points: through the mapper when one is given, else index and value.</summary>
    IEnumerable<(double X, double Y)> GetPoints(object configuration);
}

public class ChartValues<T> : ObservableCollection<T>, IChartValues
{
    public ChartValues()
    {
    }

    public ChartValues(IEnumerable<T> collection) : base(collection)
    {
    }

    public IEnumerable<(double X, double Y)> GetPoints(object configuration)
    {
        if (configuration is CartesianMapper<T> mapper)
            return this.Select((v, i) => mapper.Map(v, i)).ToList();
        return this.Select((v, i) => ((double)i, System.Convert.ToDouble(v))).ToList();
    }
}

/// <summary>A series as the chart sees it: a title and its values.</summary>
public interface ISeriesView
{
    string Title { get; }
    IChartValues Values { get; }
}

public class SeriesCollection : ObservableCollection<ISeriesView>
{
    public SeriesCollection()
    {
    }

    public SeriesCollection(object configuration)
    {
        Configuration = configuration;
    }

    /// <summary>The mapper from values to X/Y, shared by every series of the collection.</summary>
    public object Configuration { get; set; }
}

// Replaces LiveCharts.Configurations.Mappers and CartesianMapper<T> (the LiveCharts package, not
// served). Only Mappers.Xy<T>() with X and Y, which TemperatureChartViewModel calls; Map applies
// them to one value for the chart.
using System;

namespace LiveCharts.Configurations;

public static class Mappers
{
    public static CartesianMapper<T> Xy<T>() => new();
}

public class CartesianMapper<T>
{
    private Func<T, int, double> _x = (_, i) => i;
    private Func<T, int, double> _y = (_, _) => 0;

    public CartesianMapper<T> X(Func<T, double> predicate)
    {
        _x = (v, _) => predicate(v);
        return this;
    }

    public CartesianMapper<T> Y(Func<T, double> predicate)
    {
        _y = (v, _) => predicate(v);
        return this;
    }

    public (double X, double Y) Map(T value, int index) => (_x(value, index), _y(value, index));
}

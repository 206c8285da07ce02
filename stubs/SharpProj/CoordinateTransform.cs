// Replaces SharpProj.CoordinateTransform and SharpProj.PPoint (SharpProj, a PROJ wrapper, not
// served). Only Create and Apply, which the flight plan factories call. Points go in and come out
// in the axis order of their systems, as in SharpProj: latitude first for EPSG:4326, easting first
// for UTM. The work is handed on to ProjNET, which takes longitude first.
using System;
using ProjNet.CoordinateSystems.Transformations;

namespace SharpProj;

public class CoordinateTransform : IDisposable
{
    private readonly CoordinateReferenceSystem _source;
    private readonly CoordinateReferenceSystem _target;
    private readonly MathTransform _transform;

    private CoordinateTransform(CoordinateReferenceSystem source, CoordinateReferenceSystem target)
    {
        _source = source;
        _target = target;
        _transform = new CoordinateTransformationFactory()
            .CreateFromCoordinateSystems(source.System, target.System).MathTransform;
    }

    public static CoordinateTransform Create(CoordinateReferenceSystem source, CoordinateReferenceSystem target)
    {
        return new CoordinateTransform(source, target);
    }

    public PPoint Apply(PPoint point)
    {
        var (x, y) = _source.LatitudeFirst ? (point.Y, point.X) : (point.X, point.Y);
        (x, y) = _transform.Transform(x, y);
        return _target.LatitudeFirst ? new PPoint(y, x) : new PPoint(x, y);
    }

    public void Dispose()
    {
    }
}

public readonly struct PPoint
{
    public PPoint(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; }
    public double Y { get; }
}

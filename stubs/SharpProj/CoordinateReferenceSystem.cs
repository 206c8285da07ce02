// Replaces SharpProj.CoordinateReferenceSystem (SharpProj, a PROJ wrapper, not served). Only
// CreateFromEpsg, which the flight plan factories call, for the codes the code and its data name:
// WGS84 (EPSG:4326, latitude first as in SharpProj) and the WGS84 UTM zones, north (EPSG:32601 to
// 32660) and south (EPSG:32701 to 32760). The work is handed on to ProjNET.
using System;
using ProjNet.CoordinateSystems;

namespace SharpProj;

public class CoordinateReferenceSystem : IDisposable
{
    private CoordinateReferenceSystem(CoordinateSystem system, bool latitudeFirst)
    {
        System = system;
        LatitudeFirst = latitudeFirst;
    }

    internal CoordinateSystem System { get; }

    /// <summary>The EPSG axis order of a geographic system: latitude, then longitude.</summary>
    internal bool LatitudeFirst { get; }

    public static CoordinateReferenceSystem CreateFromEpsg(int epsg)
    {
        if (epsg == 4326)
            return new CoordinateReferenceSystem(GeographicCoordinateSystem.WGS84, true);
        if (epsg is >= 32601 and <= 32660)
            return new CoordinateReferenceSystem(ProjectedCoordinateSystem.WGS84_UTM(epsg - 32600, true), false);
        if (epsg is >= 32701 and <= 32760)
            return new CoordinateReferenceSystem(ProjectedCoordinateSystem.WGS84_UTM(epsg - 32700, false), false);
        throw new ProjException($"crs not found: EPSG:{epsg}");
    }

    public void Dispose()
    {
    }
}

public class ProjException : Exception
{
    public ProjException(string message) : base(message)
    {
    }
}

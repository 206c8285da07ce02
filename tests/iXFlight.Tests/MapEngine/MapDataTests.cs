/*
 * Tests the map data code: parsing LatLongPoint's text form, the direction of
 * GridLinePresentation's densified line, and MapSource reading a shapefile that the test writes
 * with NetTopologySuite.
 */
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using SolviZa;
using Xunit;

namespace iXFlight.Tests.MapEngine;

public class MapDataTests
{
    [Fact]
    public void DegreesMinutesSecondsTextSetsThePoint()
    {
        // Latitude is given as DDMMSS and longitude as DDDMMSS, each followed by its hemisphere
        // letter, and W makes the longitude negative; 30'15" is 0.5 + 0.0041667, so 45.504167.
        var point = new LatLongPoint { StringValue = "453015N/0753015W" };

        Assert.Equal(45 + 30 / 60.0 + 15 / 3600.0, point.Latitude.Degrees, 6);
        Assert.Equal(-(75 + 30 / 60.0 + 15 / 3600.0), point.Longitude.Degrees, 6);
    }

    [Fact]
    public void TextWithoutHemisphereLeavesThePointUnchanged()
    {
        var point = new LatLongPoint(new DegreeAngle(10.0), new DegreeAngle(20.0));

        // X is not a hemisphere letter, so the setter keeps the earlier values instead of clearing
        // them.
        point.StringValue = "453015X/0753015W";

        Assert.Equal(10.0, point.Latitude.Degrees, 9);
        Assert.Equal(20.0, point.Longitude.Degrees, 9);
    }

    // A grid line is densified every degree from its first point to its second, whichever way it runs.
    [Fact]
    public void GridLineRunningWestOrSouthLeadsFromItsFirstPointToItsSecond()
    {
        var grid = new GridLinePresentation();
        // The grid's first primitive is its line. It stays the same object across setPoints, so
        // the asserts read the updated points of the line taken here.
        var iter = grid.enumerator();
        iter.MoveNext();
        var line = Assert.IsType<GeoPolyline>(iter.Current);

        grid.setPoints(new LatLongPoint(new DegreeAngle(10.0), new DegreeAngle(20.0)), new LatLongPoint(new DegreeAngle(10.0), new DegreeAngle(15.0)));
        var longitudes = line.getPoints().Select(p => p.Longitude.Degrees).ToList();
        // The points must equal their own descending order: going from longitude 20 to 15, each
        // point lies west of the one before.
        Assert.Equal(longitudes.OrderByDescending(d => d), longitudes);

        // Going from latitude 12 to 8, each point lies south of the one before.
        grid.setPoints(new LatLongPoint(new DegreeAngle(12.0), new DegreeAngle(20.0)), new LatLongPoint(new DegreeAngle(8.0), new DegreeAngle(20.0)));
        var latitudes = line.getPoints().Select(p => p.Latitude.Degrees).ToList();
        Assert.Equal(latitudes.OrderByDescending(d => d), latitudes);
    }

    [Fact]
    public void ShapefileLinesAreReadAsRecordsWithAttributes()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string path = Path.Combine(dir, "FlightLines.shp");
        var factory = new GeometryFactory();
        // In shapefile coordinates X is the longitude and Y the latitude, as the asserts on the
        // read points show.
        Feature Line(int nr, double lat) => new(
            factory.CreateLineString(new[] { new Coordinate(11.0, lat), new Coordinate(11.5, lat) }),
            new AttributesTable { { "NR", nr } });
        Shapefile.WriteAllFeatures(new[] { Line(1, 48.0), Line(2, 48.1) }, path);

        var map = new MapSource(path);
        var records = map.queryDataRecords();

        // The source's title is the file name without its extension.
        Assert.Equal("FlightLines", map.SourceInformation.Title);
        Assert.Equal(MapSourceInfo.MapDataType.Vector, map.SourceInformation.DataType);
        Assert.Equal(2, records.Count);
        var second = Assert.IsType<GeoPolyline>(Assert.Single(records[1].getPrimitives()));
        Assert.Equal(48.1, second.getPoints()[0].Latitude.Degrees, 9);
        Assert.Equal(11.5, second.getPoints()[1].Longitude.Degrees, 9);
        Assert.Equal(2, Assert.Single(records[1].getAttributes(), f => f.Name == "NR").AsInt());
    }
}

/*
 * Returns a point's latitude when built with LatitudeSelect and its longitude for any other
 * selector value; each select call also stores both angles in public fields.
 */
using SolviZa;

internal class GeoPointSelector
{
    public int _select;
    public SolviZa.Angle latitude;
    public Angle longitude;

    public GeoPointSelector(int select)
    {
        _select = select;
    }

    public Angle select(GeoPoint point)
    {
        latitude = point.Latitude;
        longitude = point.Longitude;
        if (_select == LatitudeSelect)
        {
            return latitude;
        }
        return longitude;
    }

    public static int LatitudeSelect = 0;
    public static int LongitudeSelect = 1;
}

/*
 * Units in which a distance can be given: metric, imperial and nautical.
 */
namespace iXFlight.Utils
{
    public enum DistanceUnit
    {
        Meter,
        Km,
        Foot,
        NauticalMile,
        Mile
    }
}

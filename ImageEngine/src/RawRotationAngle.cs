/*
 * Clockwise rotation in degrees; the RRA names alias the CW values.
 */
namespace ImageEngine
{
    public enum RawRotationAngle
    {
        Zero = 0,
        CW90 = 90,
        CW180 = 180,
        CW270 = 270,
        RRA90 = CW90,
        RRA180 = CW180,
        RRA270 = CW270
    }
}

namespace ImageEngine
{
    /// <summary>
    /// Values are clockwise rotation angles in degrees.
    /// </summary>
    public enum RawRotationAngle
    {
        Zero = 0,
        CW90 = 90,
        CW180 = 180,
        CW270 = 270
    }
}

/*
 * Column for a flat item index is index % k, so index 7 with k 3 gives column 1.
 */
namespace iXFlight.Resources.Converters
{
    public sealed class IndexToGridColumnConverter : IndexToGridCoordinateConverter<IndexToGridColumnConverter>
    {
        protected override int Convert(int index, int k)
        {
            return index % k;
        }
    }
}

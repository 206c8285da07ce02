/*
 * Row is 2 * (index / k), so index 7 with k 3 gives row 4, and odd rows are never produced.
 */
namespace iXFlight.Resources.Converters
{
    public sealed class IndexToGridRowConverter : IndexToGridCoordinateConverter<IndexToGridRowConverter>
    {
        protected override int Convert(int index, int k)
        {
            return 2 * (index / k);
        }
    }
}

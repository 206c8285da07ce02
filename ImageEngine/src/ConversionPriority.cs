/*
 * Priority levels for ConvertAsync: High 0, Medium 10, Low 20.
 */
namespace ImageEngine
{
    public enum ConversionPriority
    {
        High = 0,
        Medium = 10,
        Low = 20,
    }
}

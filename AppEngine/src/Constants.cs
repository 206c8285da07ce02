/*
 * Holds one shared constant, -1, that marks a property id as unknown.
 */
namespace AppEngine
{
    public static class Constants
    {
        public const int UnknownPropertyId = -1;
    }
}

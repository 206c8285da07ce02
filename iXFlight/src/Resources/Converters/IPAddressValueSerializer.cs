/*
 * Lets XAML serialization read and write IPAddress values by handing both directions to
 * IPAddressHelper.
 */
using iXFlight.Utils;
using System.Net;
using System.Windows.Markup;

namespace iXFlight.Resources.Converters
{
    internal class IPAddressValueSerializer : ValueSerializer
    {
        /// <summary>
        /// Claims every string, so whether the text actually parses is decided by
        /// IPAddressHelper.ConvertFromObject.
        /// </summary>
        public override bool CanConvertFromString(string value, IValueSerializerContext context)
        {
            return true;
        }

        public override bool CanConvertToString(object value, IValueSerializerContext context)
        {
            // Only IPAddress instances are offered for writing as text; any other value is
            // declined.
            return value is IPAddress;
        }

        public override object ConvertFromString(string value, IValueSerializerContext context)
        {
            return IPAddressHelper.ConvertFromObject(value);
        }

        public override string ConvertToString(object value, IValueSerializerContext context)
        {
            return IPAddressHelper.ConvertToString(value);
        }
    }
}

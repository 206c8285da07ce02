using System;
using System.Net;

namespace iXFlight.Utils
{
    /// <summary>
    /// Convenience methods for IPAddress.
    /// </summary>
    internal static class IPAddressHelper
    {
        /// <summary>
        /// Convert an object to an IPAddress.
        /// </summary>
        /// <param name="value">Value to convert. May be null.</param>
        /// <returns>IPAddress derived from the object.</returns>
        /// <remarks>
        /// Null and empty strings are converted to null.
        /// </remarks>
        public static IPAddress ConvertFromObject(object value)
        {
            if (value == null)
            {
                return null;
            }
            // Only strings are accepted. Any other type throws, including an IPAddress instance.
            if (value is string)
            {
                return ConvertFromString((string) value);
            }
            throw new ArgumentException("Cannot convert IPAddress from type " + value.GetType().Name, "value");
        }

        /// <summary>
        /// Convert a string to an IPAddress.
        /// </summary>
        /// <param name="strValue">String to convert.</param>
        /// <returns>IPAddress derived from a string.</returns>
        /// <remarks>
        /// Null and empty strings are converted to null.
        /// </remarks>
        public static IPAddress ConvertFromString(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                return null;
            }
            try
            {
                // Null therefore means either empty input or text that does not parse. Callers
                // cannot tell the two apart.
                return IPAddress.Parse(strValue);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Convert an IPAddress to string.
        /// </summary>
        /// <param name="ipAddressObj">IPAddress or null to convert.</param>
        /// <returns>If object is an IPAddress or null, string representation of the address, otherwise exception.</returns>
        public static string ConvertToString(object ipAddressObj)
        {
            // Null passes through to the typed overload and comes back as null.
            if (ipAddressObj == null || ipAddressObj is IPAddress)
            {
                return ConvertToString((IPAddress) ipAddressObj);
            }
            throw new ArgumentException("Cannot convert object type " + ipAddressObj.GetType().Name + " to IPAddress", "ipAddressObj");
        }

        /// <summary>
        /// Convert an IPAddress to string.
        /// </summary>
        /// <param name="ipAddress">IPAddress or null to convert.</param>
        /// <returns>null if ipAddress is null, otherwise string representation of the address.</returns>
        public static string ConvertToString(IPAddress ipAddress)
        {
            // The overload resolves at compile time. Callers holding an object reach the checked
            // overload above.
            return ipAddress?.ToString();
        }
    }
}

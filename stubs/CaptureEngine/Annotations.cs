// Replaces the maker's capture-engine library (root namespace CaptureEngine): code annotations and
// the IP address converter that settings views use.
using System.ComponentModel;
using System.Globalization;
using System.Net;

namespace CaptureEngine;

[AttributeUsage(AttributeTargets.Method)]
public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.All)]
public sealed class UsedImplicitlyAttribute : Attribute
{
}

/// <summary>Converts between an IPAddress and its text.</summary>
public sealed class IPAddressTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
        sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
        value is string text ? IPAddress.Parse(text) : base.ConvertFrom(context, culture, value);

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) =>
        destinationType == typeof(string) && value is IPAddress address ? address.ToString() : base.ConvertTo(context, culture, value, destinationType);
}

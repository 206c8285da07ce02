/*
 * Exception type with the four standard constructors, each passing its arguments unchanged to the
 * base Exception, the protected one for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace iXFlight.Tests;

internal class DeliberateCrashException : Exception
{
    public DeliberateCrashException()
    {
    }

    public DeliberateCrashException(string message)
        : base(message)
    {
    }

    public DeliberateCrashException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected DeliberateCrashException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}

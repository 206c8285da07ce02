/*
 * Adapts SeldeTra.ILogger to the shared static Logger by forwarding each call with the same
 * message, arguments and exception, unchanged.
 */
using P1Infrastructure.Logging;
using System;

namespace iXFlight.Infrastructure.Logging;
internal class SeldeTraLogger : SeldeTra.ILogger
{
    public void LogError(Exception exception, string message, params object[] args)
    {
        Logger.LogError(exception, message, args);
    }

    public void LogError(string message, params object[] args)
    {
        Logger.LogError(message, args);
    }

    public void LogInformation(string message, params object[] args)
    {
        Logger.LogInformation(message, args);
    }

    public void LogDebug(string message, params object[] args)
    {
        Logger.LogDebug(message, args);
    }

    public void LogWarning(string message, params object[] args)
    {
        Logger.LogWarning(message, args);
    }

    /// <summary>
    /// Unlike the other overloads, args here is not params, so callers must pass an array
    /// explicitly.
    /// </summary>
    public void LogDebug(Exception exception, string message, object[] args)
    {
        Logger.LogDebug(exception, message, args);
    }
}

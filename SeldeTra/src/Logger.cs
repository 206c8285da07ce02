/*
 * Static logging front: the internal Log methods forward to whichever ILogger was last given to
 * SetLogger, and do nothing while none is set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
namespace SeldeTra;

public static class Logger
{
    [AllowNull]
    static ILogger _logger;

    internal static void LogError(string message, params object[] args)
    {
        _logger?.LogError(message, args);
    }
    
    internal static void LogInformation(string message, params object[] args)
    {
        _logger?.LogInformation(message, args);
    }

    internal static void LogDebug(string message, params object[] args)
    {
        _logger?.LogDebug(message, args);
    }

    internal static void LogWarning(string message, params object[] args)
    {
        _logger?.LogWarning(message, args);
    }

    internal static void LogDebug(Exception exception, string message, params object[] args)
    {
        _logger?.LogDebug(exception, message, args);
    }

    internal static void LogError(Exception exception, string message, params object[] args)
    {
        _logger?.LogError(exception, message, args);
    }

    /// <summary>
    /// May be called again to switch the target; passing null silences every later log call, as the
    /// field's AllowNull permits.
    /// </summary>
    public static void SetLogger(ILogger logger)
    {
        _logger = logger;
    }
}

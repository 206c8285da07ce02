using System;

namespace SeldeTra;

/// <summary>
/// What the licence code logs through; the program hands one in with Logger.SetLogger.
/// </summary>
public interface ILogger
{
    void LogError(Exception exception, string message, params object[] args);
    void LogError(string message, params object[] args);
    void LogInformation(string message, params object[] args);
    void LogDebug(string message, params object[] args);
    void LogWarning(string message, params object[] args);
    void LogDebug(Exception exception, string message, object[] args);
}

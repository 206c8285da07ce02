// Replaces the maker's utility library (EngineUtils): the logger interface the engines log through.
namespace EngineUtils;

public interface ILogger
{
    void LogError(Exception exception, string message, params object[] args);
    void LogError(string message, params object[] args);
    void LogInformation(string message, params object[] args);
    void LogDebug(string message, params object[] args);
    void LogDebug(Exception exception, string message, params object[] args);
}

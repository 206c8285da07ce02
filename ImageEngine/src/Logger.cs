using System;

namespace ImageEngine
{
    using EngineUtils;

    /// <summary>
    /// Forwards to the logger given to EntryPoint.SetLogger. Until one is set every call is dropped.
    /// </summary>
    internal static class Logger
    {
        private static ILogger _logger;

        public static void LogError(string message, params object[] args)
        {
            _logger?.LogError(message, args);
        }

        public static void LogError(Exception exception, string message, params object[] args)
        {
            _logger?.LogError(exception, message, args);
        }

        internal static void SetLogger(ILogger logger)
        {
            _logger = logger;
        }
    }
}

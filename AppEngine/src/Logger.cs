/*
 * Forwards log calls to the ILogger passed to Initialize. Until SetLogger runs, or when it is
 * given null, every call does nothing.
 */
using System;

namespace AppEngine
{
    using EngineUtils;

    internal static class Logger
    {
        /// <summary>
        /// Shared by the whole assembly; replaced without locking by each SetLogger call.
        /// </summary>
        private static ILogger _logger;
        public static void LogError(string message, params object[] args)
        {
            _logger?.LogError(message, args);
        }

        public static void LogInformation(string message, params object[] args)
        {
            _logger?.LogInformation(message, args);
        }

        public static void LogDebug(string message, params object[] args)
        {
            _logger?.LogDebug(message, args); 
        }

        public static void LogDebug(Exception exception, string message, params object[] args)
        {
            _logger?.LogDebug(exception, message, args);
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

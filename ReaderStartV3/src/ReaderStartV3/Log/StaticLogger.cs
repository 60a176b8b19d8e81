/*
 * Provides a thin static facade over NLog: each method looks up a named logger through
 * LogManager.GetLogger on every call and forwards one message or exception at a fixed level.
 * Overloads taking a Type use its FullName as the logger name, so entries are grouped by the full
 * namespace-qualified class name. Log picks the level at run time from the nested EnumLogLevel.
 */
using NLog;
using System;

namespace ReaderStartV3.Log
{
    public static class StaticLogger
    {
        /// <summary>
        /// A value not matched by any case, such as a cast integer outside the enum, falls through
        /// the switch, and nothing is logged.
        /// </summary>
        public static void Log(EnumLogLevel logLevel, string name, string message)
        {
            switch (logLevel)
            {
                case EnumLogLevel.Trace:
                case EnumLogLevel.Debug:
                    LogManager.GetLogger(name).Trace(message);
                    break;
                case EnumLogLevel.Info:
                    LogManager.GetLogger(name).Info(message);
                    break;
                case EnumLogLevel.Warn:
                    LogManager.GetLogger(name).Warn(message);
                    break;
                case EnumLogLevel.Error:
                    LogManager.GetLogger(name).Error(message);
                    break;
                case EnumLogLevel.Fatal:
                    LogManager.GetLogger(name).Fatal(message);
                    break;
            }
        }

        /// <summary>
        /// declaringType must not be null, since its FullName is read before any logging, as in
        /// every Type overload.
        /// </summary>
        public static void LogTrace(Type declaringType, string message)
        {
            LogManager.GetLogger(declaringType.FullName).Trace(message);
        }

        /// <summary>
        /// The name overloads let callers pick any logger name, such as a category shared by
        /// several classes.
        /// </summary>
        public static void LogTrace(string name, string message)
        {
            LogManager.GetLogger(name).Trace(message);
        }

        public static void LogDebug(Type declaringType, string message)
        {
            LogManager.GetLogger(declaringType.FullName).Debug(message);
        }

        public static void LogDebug(string name, string message)
        {
            LogManager.GetLogger(name).Debug(message);
        }

        public static void LogInfo(Type declaringType, string message)
        {
            LogManager.GetLogger(declaringType.FullName).Info(message);
        }

        public static void LogInfo(string name, string message)
        {
            LogManager.GetLogger(name).Info(message);
        }

        public static void LogWarn(Type declaringType, string message)
        {
            LogManager.GetLogger(declaringType.FullName).Warn(message);
        }

        public static void LogWarn(string name, string message)
        {
            LogManager.GetLogger(name).Warn(message);
        }

        public static void LogError(Type declaringType, string message)
        {
            LogManager.GetLogger(declaringType.FullName).Error(message);
        }

        public static void LogError(string name, string message)
        {
            LogManager.GetLogger(name).Error(message);
        }

        /// <summary>
        /// Passes the exception object itself to NLog, with no separate message text.
        /// </summary>
        public static void LogError(Type declaringType, Exception exception)
        {
            LogManager.GetLogger(declaringType.FullName).Error(exception);
        }

        public static void LogError(string name, Exception exception)
        {
            LogManager.GetLogger(name).Error(exception);
        }

        public static void LogFatal(Type declaringType, string message)
        {
            LogManager.GetLogger(declaringType.FullName).Fatal(message);
        }

        public static void LogFatal(string name, string message)
        {
            LogManager.GetLogger(name).Fatal(message);
        }

        /// <summary>
        /// Mirrors the exception overloads of LogError, only at the Fatal level.
        /// </summary>
        public static void LogFatal(Type declaringType, Exception exception)
        {
            LogManager.GetLogger(declaringType.FullName).Fatal(exception);
        }

        public static void LogFatal(string name, Exception exception)
        {
            LogManager.GetLogger(name).Fatal(exception);
        }

        /// <summary>
        /// Nested inside StaticLogger, so callers refer to it as StaticLogger.EnumLogLevel; its
        /// members run from Trace up to Fatal.
        /// </summary>
        public enum EnumLogLevel
        {
            Trace,
            Debug,
            Info,
            Warn,
            Error,
            Fatal
        }
    }
}

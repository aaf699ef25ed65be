/*
 * Writes text messages through log4net to a BackEnd.log file, building the log4net setup lazily on
 * the first write or level change. Each write is checked against a minimum level, prefixed with
 * two spaces per nesting step and mapped onto a log4net level. Nesting is counted by
 * IndenterInternal objects: creating one logs its name and indents, and disposing one outdents, so
 * they fit a using block. A separate static event hands LogMessageEventArgs to any subscribers,
 * apart from the file output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using Utils.Infrastructure;
using FileAppender = log4net.Appender.FileAppender;

namespace Utils
{
    /// <summary>
    /// Carries one message for the ShowMessage event, with an optional id, level and format
    /// arguments.
    /// </summary>
    public class LogMessageEventArgs : EventArgs
    {
        private Log.Level level;
        private string message;
        private object[] values;
        private int id;

        /// <summary>
        /// Level stays at its default Trace (0), id at 0 and values at null, so FullMessage returns
        /// the message unchanged.
        /// </summary>
        public LogMessageEventArgs(string message)
        {
            this.message = message;
        }

        public LogMessageEventArgs(int id, Log.Level level, string message)
        {
            this.id = id;
            this.level = level;
            this.message = message;
        }

        public LogMessageEventArgs(int id, Log.Level level, string message, params object[] values)
        {
            this.id = id;
            this.level = level;
            this.message = message;
            this.values = values;
        }

        public string FullMessage
        {
            get
            {
                // With no values the text is returned as is, so braces in it are not parsed; with
                // values, "{0} of {1}" and [3, 5] give "3 of 5", and placeholders that do not
                // match the values throw FormatException.
                if (values != null)
                    return string.Format(message, values);
                return message;
            }
        }

        public Log.Level Level
        {
            get { return level; }
            set { level = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public object[] Values
        {
            get { return values; }
            set { values = value; }
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }
    }

    public static class Log
    {
        #region Member

        /// <summary>
        /// Set only at the end of Setup; Write and SetMaxLogLevel call Setup while it is false.
        /// </summary>
        private static bool initialized;

        private static ILoggerRepository _loggerRepository;
        /// <summary>
        /// Minimum level a message needs to be written; lower ones are dropped before they reach
        /// log4net.
        /// </summary>
        private static Level maxLevel;

        private static FileAppender _appender;
        private static ILogger logger;
        private static Type type;
        /// <summary>
        /// Current nesting depth, raised and lowered by IndenterInternal.
        /// </summary>
        private static int m_indentation;

        #endregion

        #region Methodes

        /// <summary>
        /// Logs to the file "BackEnd.log" in the configured logfiles folder, from the configured
        /// level on.
        /// </summary>
        public static void Setup()
        {
            // Calls are serialized on the type. A second Setup closes and replaces the previous
            // appender, so log folder and level changes in Preferences take effect.
            lock (typeof(Log))
            {
                // The repository is created on the first call only and reused by every later
                // Setup.
                if (_loggerRepository == null)
                    _loggerRepository = LogManager.CreateRepository("Utils.Log");
                var hierarchy = (Hierarchy)_loggerRepository;
                if (_appender != null)
                    _appender.Close();
                // Clearing the root's appenders keeps lines from being written twice after a
                // repeated Setup.
                hierarchy.Root.RemoveAllAppenders();
                var layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                layout.ActivateOptions();
                // MinimalLock holds the file only while each message is written, so other
                // processes can open the log between writes.
                _appender = new FileAppender
                {
                    File = System.IO.Path.Combine(Preferences.Settings.LogfilesFolder, "BackEnd.log"),
                    AppendToFile = true,
                    Layout = layout,
                    LockingModel = new FileAppender.MinimalLock()
                };
                _appender.ActivateOptions();
                hierarchy.Root.AddAppender(_appender);
                // log4net lets every level through; filtering happens only in CheckLevel against
                // maxLevel.
                hierarchy.Root.Level = log4net.Core.Level.All;
                hierarchy.Configured = true;
                logger = hierarchy.GetLogger("Utils.Log");
                type = typeof(Log);
                // Read after the appender is built, so a later Setup replaces any level that
                // SetMaxLogLevel set before it.
                maxLevel = Preferences.Settings.LogLevel;
                initialized = true;
            }
        }

        public static void SetMaxLogLevel(Level level)
        {
            // Setup runs first because it would otherwise load the preference level and overwrite
            // the level given here.
            if (!initialized)
                Setup();
            maxLevel = level;
        }

        [DebuggerStepThrough]
        private static bool CheckLevel(Level b)
        {
            // Compares the enum values as numbers: with maxLevel Info (3), Debug (1) is dropped
            // and Warning (5) passes. Track through Recode (8 to 15) are above Fatal, so they pass
            // whenever Fatal does.
            return b >= maxLevel;
        }

        [DebuggerStepThrough]
        public static void Write(Exception ex)
        {
            Write(Level.Error, ex.ToString());
        }

        [DebuggerStepThrough]
        public static void Write(string message)
        {
            Write(Level.Info, message);
        }

        public static void Write(Level level, string message)
        {
            if (!initialized)
                Setup();
            if (CheckLevel(level))
                logger.Log(type, ConvertFromLog(level), Indent() + message, null);
        }

        [DebuggerStepThrough]
        public static void Write(Level level, string message, params object[] values)
        {
            // The message is a format string and is formatted before the level check, so the work
            // is done even when the line is then dropped.
            Write(level, string.Format(message, values));
        }

        public static void Information(string message)
        {
            Write(Level.Info, message);
        }

        public static void Debug(string message)
        {
            Write(Level.Debug, message);
        }

        public static void Error(Exception ex)
        {
            Write(ex);
        }

        [DebuggerStepThrough]
        internal static string Indent()
        {
            // Depth 2 gives four spaces. A negative depth, from more Dispose calls than
            // constructions, makes this throw ArgumentOutOfRangeException.
            return new string(' ', 2 * m_indentation);
        }

        #endregion

        #region Properties

        public static FileAppender Appender
        {
            get { return _appender; }
            set { _appender = value; }
        }

        internal static ILogger Logger => logger;

        internal static Type LoggeType
        {
            get { return type; }
            set { type = value; }
        }

        internal static int Indentation
        {
            get { return m_indentation; }
            set { m_indentation = value; }
        }

        #endregion

        /// <summary>
        /// Message, Info, Segment and every level from Track on fall to the default, so a Burn
        /// message appears in the file as INFO.
        /// </summary>
        internal static log4net.Core.Level ConvertFromLog(Log.Level b)
        {
            switch (b)
            {
                case Level.Trace: return log4net.Core.Level.Trace;
                case Level.Debug: return log4net.Core.Level.Debug;
                case Level.Warning: return log4net.Core.Level.Warn;
                case Level.Error: return log4net.Core.Level.Error;
                case Level.Fatal: return log4net.Core.Level.Fatal;
                default: return log4net.Core.Level.Info;
            }
        }

        [DebuggerStepThrough]
        public static IDisposable Indenter()
        {
            // Frame 1 is the method that called Indenter, and its name becomes the label logged by
            // IndenterInternal.
            var stackTrace = new StackTrace();
            var frame = stackTrace.GetFrame(1);
            var name = frame != null ? frame.GetMethod().Name : string.Empty;
            return Indenter(name);
        }

        public static void Detach()
        {
            // Removes any Debug listener named "LOG"; Attach itself adds no listener and only
            // writes the process name and id to the existing ones.
            System.Diagnostics.Debug.Listeners.Remove("LOG");
        }

        public static void Attach()
        {
            System.Diagnostics.Debug.WriteLine("Attach listener: " + Process.GetCurrentProcess().ProcessName + ".exe (" +
                            Process.GetCurrentProcess().Id + ")");
        }

        [DebuggerStepThrough]
        public static IDisposable Indenter(string name)
        {
            return new IndenterInternal(name);
        }

        public static event EventHandler<LogMessageEventArgs> ShowMessage;

        public static void RaiseShowMessage(LogMessageEventArgs e)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot cause a null call. The sender is always null because the event is static.
            var handler = ShowMessage;
            if (handler != null)
                handler(null, e);
        }

        #region Nested type: Level

        /// <summary>
        /// Numbered 0 to 15 in the order shown; the aliases reuse those numbers, so Level.warn
        /// equals Level.Warning and sorts the same in CheckLevel.
        /// </summary>
        public enum Level
        {
            Trace = 0,
            Debug,
            Message,
            Info,
            Segment,
            Warning,
            Error,
            Fatal,
            Track,
            Authroing,
            IsoImage,
            Compress,
            Burn,
            Link,
            Dolby,
            Recode,
            // Names other parts use for the levels above.
            silent = Trace, DEBUG = Debug, MINOR = Message, NOTICE = Message, INFO = Info, info = Info,
            WARNING = Warning, warn = Warning, ERROR = Error, error = Error, FATAL = Fatal
        }

        #endregion
    }
}

namespace Utils.Infrastructure
{
    /// <summary>
    /// The constructor logs "&gt; name" at Trace and then indents. Dispose only outdents, so each
    /// instance must be disposed exactly once to bring the depth back.
    /// </summary>
    internal class IndenterInternal : IDisposable
    {
        [DebuggerStepThrough]
        public IndenterInternal(string name)
        {
            Log.Write(Log.Level.Trace, "> " + name);
            Log.Indentation++;
        }

        [DebuggerStepThrough]
        public void Dispose()
        {
            Log.Indentation--;
        }
    }
}

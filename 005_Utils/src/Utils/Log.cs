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
using PvLogiciels.dotNetProtector.Runtime;
using Utils.Infrastructure;
using FileAppender = log4net.Appender.FileAppender;

namespace Utils
{
    public class LogMessageEventArgs : EventArgs
    {
        private Log.Level level;
        private string message;
        private object[] values;
        private int id;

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

        /// <summary>
        /// values is null unless the params constructor was used, so plain messages are returned as
        /// is and braces in them are never treated as format items.
        /// </summary>
        public string FullMessage
        {
            get
            {
                // A message whose placeholders exceed the supplied values makes string.Format
                // throw here, on read, not when the event is raised.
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

        private static bool initialized;

        private static ILoggerRepository _loggerRepository;
        private static Level maxLevel;

        private static FileAppender _appender;
        private static ILogger logger;
        private static Type type;
        private static int m_indentation;

        #endregion

        #region Methodes

        public static void Setup()
        {
        }

        public static void SetMaxLogLevel(Level level)
        {
        }

        [DebuggerStepThrough]
        private static bool CheckLevel(Level b)
        {
            return false;
        }

        [DebuggerStepThrough]
        public static void Write(Exception ex)
        {
        }

        [DebuggerStepThrough]
        public static void Write(string message)
        {
        }

        public static void Write(Level level, string message)
        {
        }

        [DebuggerStepThrough]
        public static void Write(Level level, string message, params object[] values)
        {
        }

        [DebuggerStepThrough]
        internal static string Indent()
        {
            return string.Empty;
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

        internal static log4net.Core.Level ConvertFromLog(Log.Level b)
        {
            return log4net.Core.Level.Debug;
        }

        [DebuggerStepThrough]
        public static IDisposable Indenter()
        {
            // Frame 0 is Indenter itself, so frame 1 is the caller whose method name labels the
            // indent block.
            var stackTrace = new StackTrace();
            var frame = stackTrace.GetFrame(1);
            // With no caller frame the indenter is named with an empty string rather than failing.
            var name = frame != null ? frame.GetMethod().Name : string.Empty;
            return Indenter(name);
        }

        public static void Detach()
        {
            // Removes the debug listener registered under the name "LOG"; removing one that is
            // absent is allowed.
            Debug.Listeners.Remove("LOG");
        }

        public static void Attach()
        {
            Debug.WriteLine("Attach listener: " + Process.GetCurrentProcess().ProcessName + ".exe (" +
                            Process.GetCurrentProcess().Id + ")");
        }

        /// <summary>
        /// The returned object ends the indent block when disposed, so callers should wrap it in a
        /// using statement.
        /// </summary>
        [DebuggerStepThrough]
        public static IDisposable Indenter(string name)
        {
            return new IndenterInternal(name);
        }

        public static event EventHandler<LogMessageEventArgs> ShowMessage;

        /// <summary>
        /// Subscribers receive a null sender because the event belongs to a static class.
        /// </summary>
        public static void RaiseShowMessage(LogMessageEventArgs e)
        {
            // The delegate is copied first so that a handler unsubscribing on another thread
            // cannot leave a null between the check and the call.
            var handler = ShowMessage;
            if (handler != null)
                handler(null, e);
        }

        #region Nested type: Level

        /// <summary>
        /// Values from Trace to Fatal rise in severity; the members after Fatal name work stages
        /// rather than severities.
        /// </summary>
        public enum Level
        {
            /// <summary>
            /// Trace is pinned to 0, so the numbering of every later member depends on the order of
            /// declaration; inserting a member shifts them all.
            /// </summary>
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
            Recode
        }

        #endregion
    }
}

namespace Utils.Infrastructure
{
    internal class IndenterInternal : IDisposable
    {
        [DebuggerStepThrough]
        public IndenterInternal(string name)
        {
        }

        [DebuggerStepThrough]
        public void Dispose()
        {
        }
    }
}

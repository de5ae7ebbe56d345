/*
 * Adds Logger extension methods that prefix trace messages with the calling method's name and line
 * number, and others that attach a shortened call id as the UciCallId event property shown by the
 * file layout. All the TraceMethod overloads route through one short internal method, so the stack
 * depth to the real caller is the same for each.
 */
using System;
using System.Diagnostics;

using NLog;

namespace UccNlog
{
    public static class NLogExtensions
    {
        public static void TraceMethod(this Logger logger)
        {
            logger.TraceMethodInternal("entered");
        }

        public static void TraceMethod(this Logger logger, string message)
        {
            logger.TraceMethodInternal(message);
        }

        public static void TraceMethodException(this Logger logger, string message, Exception exception)
        {
            logger.TraceMethodInternal(message, exception);
        }

        public static void TraceMethod(this Logger logger, string message, params object[] args)
        {
            logger.TraceMethodInternal(message, null, args);
        }

        public static void TraceMethodException(this Logger logger, string message, Exception exception, params object[] args)
        {
            logger.TraceMethodInternal(message, exception, args);
        }

        #region TraceMethodInternal
        /// <summary>
        /// Frame 0 is this method, frame 1 the public TraceMethod overload and frame 2 its caller;
        /// any extra wrapper in between would make the log name the wrong method.
        /// </summary>
        private static void TraceMethodInternal(this Logger logger, string message, Exception exception = null, params object[] args)
        {
            // Use StackFrame to learn the calling method
            logger.TraceMethodInternal(new StackFrame(2, true), message, exception, false, args);
        }

        private static void TraceMethodInternal(this Logger logger, StackFrame callersFrame, string message, Exception exception = null, bool showTypeName = false, params object[] args)
        {
            var callingTypeName = string.Empty;
            if(showTypeName)
            {
                var callingType = callersFrame.GetMethod().DeclaringType;
                if(callingType != null)
                {
                    callingTypeName = callingType.FullName;
                }
            }

            // Extract the calling method's name
            string methodName = callersFrame.GetMethod().Name;

            // Include the line number in the log
            int lineNumber = callersFrame.GetFileLineNumber();

            // Without args the message is used as is, so braces in it are not treated as format
            // items.
            string logMessage = (args == null || args.Length == 0) ? message : string.Format(message, args);

            // Build a string that includes the calling class, method, and line number along with the message
            string logString = string.Format("{0}{1}{2} at line {3}: {4}", callingTypeName, (showTypeName ? "." : string.Empty), methodName, lineNumber, logMessage);

            // Log using the logger specified by the calling method
            if(exception == null)
            {
                logger.Trace(logString);
            }
            else
            {
                logger.TraceException(logString, exception);
            }
        }

        /// <summary>
        /// Returns before any work when the level is disabled. The id is cut to its first 8
        /// characters, e.g. "abcdef123456" becomes "abcdef12", and a null or empty id gives an
        /// empty column. The stack trace skips this method's frame and the next one, and errors
        /// while setting these up are ignored so the event is still logged.
        /// </summary>
        public static void LogWithUciCallId(this Logger logger, LogLevel logLevel, string uciCallId, string message, params object[] args)
        {
            if (!logger.IsEnabled(logLevel))
            {
                return;
            }

            var logEvent = new LogEventInfo(logLevel, logger.Name, null, message, args);
            try
            {
                string shortUciCallId = string.IsNullOrEmpty(uciCallId) ? string.Empty : uciCallId.Substring(0, Math.Min(8, uciCallId.Length));
                logEvent.Properties["UciCallId"] = shortUciCallId;
                logEvent.SetStackTrace(new StackTrace(2, true), 0);
            }
            catch (Exception)
            {
            }
            logger.Log(logEvent);
        }

        /// <summary>
        /// Works like LogWithUciCallId, but the exception is attached to the event and the message
        /// is not formatted with arguments.
        /// </summary>
        public static void LogExceptionWithUciCallId(this Logger logger, LogLevel logLevel, string uciCallId, string message, Exception ex)
        {
            if (!logger.IsEnabled(logLevel))
            {
                return;
            }

            var logEvent = new LogEventInfo(logLevel, logger.Name, null, message, null, ex);
            try
            {
                string shortUciCallId = string.IsNullOrEmpty(uciCallId) ? string.Empty : uciCallId.Substring(0, Math.Min(8, uciCallId.Length));
                logEvent.Properties["UciCallId"] = shortUciCallId;
                logEvent.SetStackTrace(new StackTrace(2, true), 0);
            }
            catch (Exception)
            {
            }
            logger.Log(logEvent);
        }
        #endregion
    }
}

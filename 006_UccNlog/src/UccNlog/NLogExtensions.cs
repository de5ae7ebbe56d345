using System;
using System.Diagnostics;
using System.Reflection;
using NLog;

namespace UccNlog
{
   /// <summary>
   /// Extension methods for NLog's Logger that implement the core logging methods with a more friendlier syntax
   /// </summary>
   public static class NLogExtensions
   {
      #region TraceMethod

      #region TraceMethodInternal

      /// <summary>
      /// If <paramref name="args"/> are used, <paramref name="message"/> should be some sort of "string.Format" message...
      /// </summary>
      private static void TraceMethodInternal(this Logger logger, string message, Exception exception = null, params object[] args)
      {
         // Skip two frames, this method and the public TraceMethod wrapper, so the reported method
         // is the one that called TraceMethod.
         StackFrame callersFrame = new StackFrame(2, true);
         TraceMethodInternal(logger, callersFrame, message, exception, false, args);
      }


      private static void TraceMethodInternal(this Logger logger, StackFrame callersFrame, string message, Exception exception = null, bool showTypeName = false, params object[] args)
      {
         string strTypeName = string.Empty;
         if (showTypeName)
         {
            Type type = callersFrame.GetMethod().DeclaringType;
            if (type != null)
               strTypeName = type.FullName;
         }

         string strMethodName = callersFrame.GetMethod().Name;

         int lineNumber = callersFrame.GetFileLineNumber();


         // The message goes through string.Format only with args, so literal braces in a message
         // without args are kept as they are.
         string strMessage = (args == null || args.Length == 0) ? message : string.Format(message, args);

         string strLogMessage = string.Format(
             "{0}{1}{2} at line {3}: {4}",
             strTypeName,
             (showTypeName ? "." : string.Empty),
             strMethodName,
             lineNumber,
             strMessage);

         if (exception == null)
         {
            logger.Trace(strLogMessage);
         }
         else
         {
            logger.TraceException(strLogMessage, exception);
         }
      }

      #endregion TraceMethodInternal

      /// <summary>
      /// Trace a log message that will include the name and line number of the calling method.
      /// </summary>
      public static void TraceMethod(this Logger logger)
      {
         TraceMethodInternal(logger, "entered");
      }

      /// <summary>
      /// Trace a log message that will include the name and line number of the calling method.
      /// </summary>
      public static void TraceMethod(this Logger logger, string message)
      {
         TraceMethodInternal(logger, message);
      }

      /// <summary>
      /// Trace a log message that will include the name and line number of the calling method.
      /// </summary>
      public static void TraceMethodException(this Logger logger, string message, Exception exception)
      {
         TraceMethodInternal(logger, message, exception);
      }

      /// <summary>
      /// Trace a log message that will include the name and line number of the calling method.
      /// </summary>
      public static void TraceMethod(this Logger logger, string message, params object[] args)
      {
         TraceMethodInternal(logger, message, null, args);
      }

      /// <summary>
      /// Trace a log message that will include the name and line number of the calling method.
      /// </summary>
      public static void TraceMethodException(this Logger logger, string message, Exception exception, params object[] args)
      {
         TraceMethodInternal(logger, message, exception, args);
      }

      #endregion TraceMethod


      public static void LogWithUciCallId(this Logger logger, LogLevel logLevel, string uciCallId, string message, params object[] args)
      {
         if (!logger.IsEnabled(logLevel))
         {
            return;
         }

         LogEventInfo eventInfo = new LogEventInfo(logLevel, logger.Name, null, message, args);
         try
         {
            // The call id is cut to at most 8 characters to fit the fixed-width layout column;
            // null and empty become an empty string.
            string callId = string.IsNullOrEmpty(uciCallId) ? string.Empty : uciCallId.Substring(0, Math.Min(8, uciCallId.Length));
            eventInfo.Properties["UciCallId"] = callId;
            // Failures while adding the call id or the stack trace are ignored so the event is
            // still logged without them.
            eventInfo.SetStackTrace(new StackTrace(2, true), 0);
         }
         catch (Exception)
         {
         }
         logger.Log(eventInfo);
      }

      public static void LogExceptionWithUciCallId(this Logger logger, LogLevel logLevel, string uciCallId, string message, Exception ex)
      {
         if (!logger.IsEnabled(logLevel))
         {
            return;
         }

         LogEventInfo eventInfo = new LogEventInfo(logLevel, logger.Name, null, message, null, ex);
         try
         {
            string callId = string.IsNullOrEmpty(uciCallId) ? string.Empty : uciCallId.Substring(0, Math.Min(8, uciCallId.Length));
            eventInfo.Properties["UciCallId"] = callId;
            eventInfo.SetStackTrace(new StackTrace(2, true), 0);
         }
         catch (Exception)
         {
         }
         logger.Log(eventInfo);
      }
   }
}

/*
 * Sets up NLog in code with one daily-archived file target and offers helpers for the global log
 * level and per-company, per-project folder paths. Configure is the entry point and leaves an
 * existing configuration alone; SetLogLevel has effect only once some configuration exists. Every
 * path helper puts the company name from this assembly's attribute under a chosen base folder and
 * returns forward slashes without a trailing slash.
 */
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.Reflection;

namespace UccNlog
{
   public static class NLogConfigurator
   {
      public static void Configure(string projectName, bool logToUsersTemp, int maxCountArchiveFiles)
      {
         // A configuration that already exists is kept, so repeated calls do nothing.
         if (LogManager.Configuration != null)
         {
            return;
         }

         LoggingConfiguration loggingConfiguration = new LoggingConfiguration();

         ConfigureFileLogging(loggingConfiguration, projectName, logToUsersTemp, maxCountArchiveFiles);

         LogManager.Configuration = loggingConfiguration;
      }

      /// <summary>
      /// Maps 0 to 5 onto Fatal through Trace; any other value, such as -1 or 7, means Trace. The
      /// threshold applies to every logger.
      /// </summary>
      public static void SetLogLevel(int logLevel)
      {
         if (LogManager.Configuration == null)
         {
            return;
         }

         LogLevel nlogLevel = LogLevel.Debug;
         switch (logLevel)
         {
            case 0: nlogLevel = LogLevel.Fatal; break;
            case 1: nlogLevel = LogLevel.Error; break;
            case 2: nlogLevel = LogLevel.Warn; break;
            case 3: nlogLevel = LogLevel.Info; break;
            case 4: nlogLevel = LogLevel.Debug; break;
            case 5: nlogLevel = LogLevel.Trace; break;
            default: nlogLevel = LogLevel.Trace; break;
         }

         LogManager.GlobalThreshold = nlogLevel;
      }

      /// <summary>
      /// Inverse of SetLogLevel: Trace ordinal 0 gives 5, Warn ordinal 3 gives 2, and Fatal or
      /// anything higher gives 0.
      /// </summary>
      internal static int GetLogLevel()
      {
         switch (LogManager.GlobalThreshold.Ordinal)
         {
            case 0: return 5; // Trace.Ordinal
            case 1: return 4; // Debug.Ordinal
            case 2: return 3; // Info.Ordinal
            case 3: return 2; // Warn.Ordinal
            case 4: return 1; // Error.Ordinal
            default: return 0; // Fatal
         }
      }

      static void ConfigureFileLogging(LoggingConfiguration config, string projectName, bool logToUsersTemp, int maxCountArchiveFiles)
      {
         string baseFolder = GetLoggingBase(projectName, logToUsersTemp);
         string logFilename;

         // An empty project name gives trace.log, while the folder falls back to the assembly
         // name.
         if (String.IsNullOrEmpty(projectName))
         {
            logFilename = "trace.log";
         }
         else
         {
            logFilename = projectName + ".log";
         }

         // Rolls over daily into a bak subfolder with date-based numbering and keeps
         // maxCountArchiveFiles archives. The layout pads the UciCallId event property to 8
         // characters.
         FileTarget fileTarget = new FileTarget()
         {
            Name = "applicationTraceLogFileTarget",
            FileName = baseFolder + "/" + logFilename,
            Layout = @"${date:format=yy-MM-dd HH\:mm\:ss.fff} | ${threadid:padding=3} | ${level:uppercase=true:fixedLength=True:padding=5:padCharacter= } | ${event-properties:item=UciCallId:uppercase=true:fixedLength=True:padding=8:padCharacter= } | ${logger:fixedLength=True:padding=-20:padCharacter= } | ${callsite:className=false:fileName=false:includeSourcePath=false:methodName=true:includeNamespace=false:cleanNamesOfAnonymousDelegates=true:fixedLength=true:padding=-30:padCharacter= } | ${message} ${onexception: | EXCEPTION\:${newline}${newline}${newline}${exception:format=tostring:maxInnerExceptionLevel=20}${newline}${newline}}",
            ArchiveEvery = FileArchivePeriod.Day,
            ArchiveFileName = baseFolder + @"/bak/{#####}.log",
            ArchiveNumbering = ArchiveNumberingMode.Date,
            MaxArchiveFiles = maxCountArchiveFiles
         };

         config.AddTarget("tracelogfile", fileTarget);

         // Write all events to the tracelogfile
         config.LoggingRules.Add(new LoggingRule("*", LogLevel.Trace, fileTarget));
      }

      /// <summary>
      /// Example with the temp flag: the temp path plus company, project and logs, with backslashes
      /// replaced by slashes and no trailing slash. GetExecutingAssembly names this library, not
      /// the host application.
      /// </summary>
      public static string GetLoggingBase(string projectName, bool logToUsersTemp)
      {
         string companyName = AssemblyCompany;

         if (String.IsNullOrEmpty(projectName))
         {
            projectName = Assembly.GetExecutingAssembly().GetName().Name;
         }
         // The common application data folder is the default; the temp folder replaces it when the
         // flag is set.
         string logBase = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
         if (logToUsersTemp)
         {
            logBase = Path.GetTempPath();
         }

         return Path.Combine(logBase, companyName, projectName, "logs").Replace("\\", "/").TrimEnd('/');
      }

      /// <summary>
      /// Same as GetLoggingBase but always under common application data and without the logs
      /// folder.
      /// </summary>
      public static string GetApplicationCommonAppDataBase(string projectName)
      {
         string companyName = AssemblyCompany;

         if (String.IsNullOrEmpty(projectName))
         {
            projectName = Assembly.GetExecutingAssembly().GetName().Name;
         }
         
         return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), companyName, projectName).Replace("\\", "/").TrimEnd('/');
      }

      /// <summary>
      /// Roaming application data variant, without the logs folder.
      /// </summary>
      public static string GetApplicationRoamingAppDataBase(string projectName)
      {
         string companyName = AssemblyCompany;

         if (String.IsNullOrEmpty(projectName))
         {
            projectName = Assembly.GetExecutingAssembly().GetName().Name;
         }

         return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), companyName, projectName).Replace("\\", "/").TrimEnd('/');
      }

      /// <summary>
      /// Local application data variant, without the logs folder.
      /// </summary>
      public static string GetApplicationLocalAppDataBase(string projectName)
      {
         string companyName = AssemblyCompany;

         if (String.IsNullOrEmpty(projectName))
         {
            projectName = Assembly.GetExecutingAssembly().GetName().Name;
         }

         return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName, projectName).Replace("\\", "/").TrimEnd('/');
      }

      public static string AssemblyCompany
      {
         get
         {
            // Read by reflection on every get; the fallback is used when this assembly has no
            // company attribute.
            AssemblyCompanyAttribute[] attributes = (AssemblyCompanyAttribute[])Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if (attributes.Length == 0)
            {
               return "CYTEREN";
            }
            else
            {
               return attributes[0].Company;
            }
         }
      }
   }
}

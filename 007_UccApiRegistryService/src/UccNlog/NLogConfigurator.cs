/*
 * Sets up NLog in code with one daily-archived trace file, maps numeric levels to NLog's global
 * threshold and back, and builds per-company, per-project directory paths. Configure only builds a
 * configuration when none exists yet, so the first call's arguments win. The logging rule passes
 * every event, so filtering is left to SetLogLevel through LogManager.GlobalThreshold. All path
 * helpers use forward slashes and fall back to the executing assembly's name when the project name
 * is empty.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;

using System;
using System.IO;
using System.Reflection;


namespace UccNlog
{
   public static class NLogConfigurator
   {
      public static void Configure(string projectName, bool logToUsersTemp, 
         int maxCountArchiveFiles)
      {
         if(LogManager.Configuration == null)
         {
            var config = new LoggingConfiguration();

            // trace log file
            ConfigureFileLogging(config, projectName, logToUsersTemp, maxCountArchiveFiles);

            LogManager.Configuration = config;
         }
      }

      /// <summary>
      /// Values 0 to 5 map from Fatal up to Trace; any other value, negative ones included, falls
      /// to the default case and gives Trace. Does nothing while no configuration exists.
      /// </summary>
      public static void SetLogLevel(int logLevel)
      {
         if(LogManager.Configuration == null)
         {
            return;
         }

         var loglevel = LogLevel.Debug;  // Debug - default
         switch(logLevel)
         {
            case 0:
               loglevel = LogLevel.Fatal;
               break;

            case 1:
               loglevel = LogLevel.Error;
               break;

            case 2:
               loglevel = LogLevel.Warn;
               break;

            case 3:
               loglevel = LogLevel.Info;
               break;

            case 4:
               loglevel = LogLevel.Debug;
               break;

            case 5:
            default:
               loglevel = LogLevel.Trace;
               break;
         }
         LogManager.GlobalThreshold = loglevel;
      }

      /// <summary>
      /// Inverse of SetLogLevel, based on NLog's ordinals, Trace 0 up to Fatal 5 and Off 6: e.g.
      /// Warn, ordinal 3, returns 2, the value SetLogLevel maps back to Warn. Off falls to the
      /// default case and returns 0.
      /// </summary>
      internal static int GetLogLevel()
      {
         switch(LogManager.GlobalThreshold.Ordinal)
         {
            case 0:
               return 5;
            case 1:
               return 4;
            case 2:
               return 3;
            case 3:
               return 2;
            case 4:
               return 1;
            default:
               return 0;
         }
      }

      private static void ConfigureFileLogging(LoggingConfiguration config, string projectName, 
         bool logToUsersTemp, int maxCountArchiveFiles)
      {
         // logging directory
         string loggingBase = GetLoggingBase(projectName, logToUsersTemp);
   
         // file trace
         string logFileName;
         // The file name falls back to trace.log, while the directory from GetLoggingBase falls
         // back to the assembly name.
         if(string.IsNullOrEmpty(projectName))
         {
            logFileName = "trace.log";
         }
         else
         {
            logFileName = projectName + ".log";
         }

         // The UciCallId column shows the event property set by LogWithUciCallId in NLogExtensions
         // and stays blank otherwise. Old files move to a bak subfolder, named by date, and at
         // most maxCountArchiveFiles of them are kept.
         var trace = new FileTarget
         {
            Name = "applicationTraceLogFileTarget",
            FileName = loggingBase + "/" + logFileName,
            Layout = "${date:format=yy-MM-dd HH\\:mm\\:ss.fff} | " +
                     "${threadid:padding=3} | " +
                     "${level:uppercase=true:fixedLength=True:padding=5:padCharacter= } | " +
                     "${event-properties:item=UciCallId:uppercase=true:fixedLength=True:padding=8:padCharacter= } | " +
                     "${logger:fixedLength=True:padding=-20:padCharacter= } | " +
                     "${callsite:className=false:fileName=false:includeSourcePath=false:methodName=true:includeNamespace=false:cleanNamesOfAnonymousDelegates=true:fixedLength=true:padding=-30:padCharacter= } | " +
                     "${message} " +
                     "${onexception: | EXCEPTION\\:${newline}${newline}${newline}${exception:format=tostring:maxInnerExceptionLevel=20}${newline}${newline}}",
            ArchiveEvery = FileArchivePeriod.Day,
            ArchiveFileName = loggingBase + "/bak/{#####}.log",
            ArchiveNumbering = ArchiveNumberingMode.Date,
            MaxArchiveFiles = maxCountArchiveFiles
         };

         config.AddTarget("tracelogfile", trace);
         // The pattern "*" with a Trace minimum sends every logger's events to the file, so only
         // GlobalThreshold limits them.
         var rule = new LoggingRule("*", LogLevel.Trace, trace);
         config.LoggingRules.Add(rule);
      }

      /// <summary>
      /// Reads the company attribute of the assembly that contains this class, not of the host
      /// program; a fixed literal is returned when the attribute is absent.
      /// </summary>
      public static string AssemblyCompany
      {
         get
         {
            var customAttributes = Assembly.GetExecutingAssembly().
               GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if(customAttributes.Length == 0)
            {
               return "CYTEREN";
            }
            return ((AssemblyCompanyAttribute) customAttributes[0]).Company;
         }
      }

      /// <summary>
      /// The root is the machine-wide application data folder or, with logToUsersTemp, the user's
      /// temp path; backslashes become slashes and a trailing slash is removed, giving a path that
      /// ends in company/project/logs.
      /// </summary>
      public static string GetLoggingBase(string projectName, bool logToUsersTemp)
      {
         string assemblyCompany = AssemblyCompany;
         if(string.IsNullOrEmpty(projectName))
         {
            projectName = Assembly.GetExecutingAssembly().GetName().Name;
         }

         string commonRootDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
         if(logToUsersTemp)
         {
            commonRootDir = Path.GetTempPath();
         }
         return Path.Combine(commonRootDir, assemblyCompany, projectName, "logs").Replace("\\", "/").TrimEnd('/');
      }

      /// <summary>
      /// Same path rules as GetLoggingBase without the logs folder; the two methods below differ
      /// only in using the roaming and the local per-user folders.
      /// </summary>
      public static string GetApplicationCommonAppDataBase(string projectName)
      {
         string assemblyCompany = AssemblyCompany;
         if(string.IsNullOrEmpty(projectName))
         {
            projectName = Assembly.GetExecutingAssembly().GetName().Name;
         }

         return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            assemblyCompany, projectName).Replace("\\", "/").TrimEnd('/');
      }

      public static string GetApplicationRoamingAppDataBase(string projectName)
      {
         string assemblyCompany = AssemblyCompany;
         if(string.IsNullOrEmpty(projectName))
         {
            projectName = Assembly.GetExecutingAssembly().GetName().Name;
         }

         return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            assemblyCompany, projectName).Replace("\\", "/").TrimEnd('/');
      }

      public static string GetApplicationLocalAppDataBase(string projectName)
      {
         string assemblyCompany = AssemblyCompany;
         if(string.IsNullOrEmpty(projectName))
         {
            projectName = Assembly.GetExecutingAssembly().GetName().Name;
         }

         return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            assemblyCompany, projectName).Replace("\\", "/").TrimEnd('/');
      }
   }
}

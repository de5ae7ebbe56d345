/*
 * Checks that a project's log goes to a per-project logs folder under the temp path, and that
 * SetLogLevel changes which messages reach the file while logging runs.
 */
using System;
using System.IO;
using NLog;
using UccNlog;
using Xunit;

namespace UccNlog.Tests
{
   public class NLogConfiguratorTests
   {
      [Fact]
      public void ConfigureWritesTheLogUnderTheCompanyFolderAndSetLogLevelFilters()
      {
         // A unique project name gives each run its own folder and log file.
         string projectName = "UccNlogTest" + Guid.NewGuid().ToString("N");
         string folder = NLogConfigurator.GetLoggingBase(projectName, true);
         // GetLoggingBase returns forward slashes without a trailing slash, hence the Replace and
         // TrimEnd on the expected path.
         Assert.Equal(Path.Combine(Path.GetTempPath(), "CYTEREN GmbH", projectName, "logs").Replace("\\", "/").TrimEnd('/'), folder);

         LogManager.Configuration = null;
         NLogConfigurator.Configure(projectName, true, 2);
         try
         {
            Logger logger = LogManager.GetLogger("Test");
            // At level 1 the error is written but not the warning; at level 5 even trace is
            // written.
            NLogConfigurator.SetLogLevel(1);
            logger.Warn("dropped-warning");
            logger.Error("kept-error");
            NLogConfigurator.SetLogLevel(5);
            logger.Trace("kept-trace");
            // Flushing writes buffered messages out before the file is read.
            LogManager.Flush();

            string log = File.ReadAllText(Path.Combine(folder, projectName + ".log"));
            Assert.DoesNotContain("dropped-warning", log);
            Assert.Contains("kept-error", log);
            Assert.Contains("kept-trace", log);
         }
         finally
         {
            LogManager.Configuration = null;
            Directory.Delete(Path.Combine(Path.GetTempPath(), "CYTEREN GmbH", projectName), true);
         }
      }
   }
}

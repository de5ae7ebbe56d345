/*
 * Builds a support package. The static helpers copy selected folder trees into a folder under the
 * temp path named after the current time, skipping images, binaries and other bulky file types and
 * all but one memory dump. CreateSupportPackage then zips that folder into a desktop folder and
 * deletes it. One ref flag carries cancellation through every copy: the progress callback may set
 * it, CopyAll stops at the next file or subdirectory, and CreateSupportPackage returns an empty
 * string. TraceFileList separately logs every file of a tree with its size and file version, and
 * sums the sizes.
 */
using System;
using System.IO;
using System.IO.Compression;
using Microsoft.VisualBasic.FileIO;
using NLog;

namespace UccAPI
{
  public class UccSupportUtils
  {
    private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The first argument carries a formatted progress message; setting cancel to true asks the
    /// running copy to stop.
    /// </summary>
    public delegate void OnCopyFile(string source, ref bool cancel);

    /// <summary>
    /// A missing source directory is not an error and copies nothing, so optional folders can be
    /// passed without checking them first.
    /// </summary>
    public static void Copy(string sourceDirectory, string targetDirectory, string latestMemoryDumpFile, ref bool shouldCancel, OnCopyFile callback)
    {
      if (!Directory.Exists(sourceDirectory)) return;

      var source = new DirectoryInfo(sourceDirectory);
      var target = new DirectoryInfo(targetDirectory);

      CopyAll(source, target, latestMemoryDumpFile, ref shouldCancel, callback);
    }

    /// <summary>
    /// Copies one file only when it exists and the target holds no file of that name, so an earlier
    /// copy is never overwritten. The target directory is created first. Any exception is
    /// swallowed, so the caller gets no sign of failure.
    /// </summary>
    public static void CopyFile(string sourceFileNameFullPath, string targetDirectory)
    {
      try
      {
        if (!File.Exists(sourceFileNameFullPath)) return;

        Directory.CreateDirectory(targetDirectory);

        var fileName = Path.GetFileName(sourceFileNameFullPath);
        if (string.IsNullOrEmpty(fileName)) return;

        var targetFileNameFullPath = Path.Combine(targetDirectory, fileName);
        if (File.Exists(targetFileNameFullPath)) return;

        File.Copy(sourceFileNameFullPath, targetFileNameFullPath);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Mirrors source into target recursively, files first, then subdirectories. shouldCancel is
    /// shared by reference with every recursion level, so a cancel raised deep in the tree also
    /// ends each parent's loop when that parent resumes.
    /// </summary>
    public static void CopyAll(DirectoryInfo source, DirectoryInfo target, string latestMemoryDumpFile, ref bool shouldCancel, OnCopyFile callback)
    {
      Directory.CreateDirectory(target.FullName);

      // Copy each file into its new directory.
      foreach (var fileInfo in source.GetFiles())
      {
        // Memory dumps are skipped unless the file name equals latestMemoryDumpFile; with a null
        // or non-matching name, no .mdmp file is copied at all.
        if (fileInfo.Extension == ".mdmp" && fileInfo.Name != latestMemoryDumpFile)
        {
          continue;
        }

        // FileInfo.Extension includes the dot and == is case-sensitive, so "photo.jpg" is skipped
        // while "photo.JPG" is copied. Ringing.wav is the only file excluded by its exact name.
        if (fileInfo.Extension == ".jpg" || fileInfo.Extension == ".bmp" || fileInfo.Extension == ".png" ||
            fileInfo.Extension == ".dat" || fileInfo.Extension == ".dll" || fileInfo.Extension == ".exe" ||
            fileInfo.Extension == ".pdb" || fileInfo.Extension == ".ico" || fileInfo.Extension == ".lnk" ||
            fileInfo.Extension == ".tlb" || fileInfo.Extension == ".txt" || fileInfo.Extension == ".cat" ||
            fileInfo.Extension == ".inf" || fileInfo.Extension == ".hlp" || fileInfo.Extension == ".ntf" ||
            fileInfo.Extension == ".pdf" || fileInfo.Extension == ".ppd" || fileInfo.Name == "Ringing.wav")
        {
          continue;
        }
        if (callback != null)
        {
          var progressMessage = string.Format(UccUtils.GetString("MessageProgressCopyingFile"), fileInfo.Name);
          // A fresh local flag per file lets the callback answer for this file only; a true answer
          // is latched into the shared shouldCancel and is never reset here.
          bool cancel = false;
          callback(progressMessage, ref cancel);
          if (cancel)
          {
            shouldCancel = true;
          }
        }

        // Checked before the copy, so the file whose progress message triggered the cancel is not
        // copied.
        if (shouldCancel) return;

        try
        {
          var newFile = Path.Combine(target.FullName, fileInfo.Name);
          // Existing target files are overwritten; a file that fails to copy is skipped silently
          // and the loop goes on.
          fileInfo.CopyTo(newFile, true);
        }
        catch (Exception)
        {
        }
      }

      // Copy each subdirectory using recursion.
      foreach (DirectoryInfo subDirectory in source.GetDirectories())
      {
        // Stops before creating the next subdirectory, so a cancelled run creates no folders for
        // the branches it did not reach.
        if (shouldCancel) return;

        var newSubDirectory = target.CreateSubdirectory(subDirectory.Name);
       
        CopyAll(subDirectory, newSubDirectory, latestMemoryDumpFile, ref shouldCancel, callback);
      }
    }

    /// <summary>
    /// Returns the zip path, or an empty string when cancelled, when a copy step throws or when
    /// the zip cannot be created.
    /// zipFileParentPath is always set, even on the empty return.
    /// </summary>
    public string CreateSupportPackage(string supportCaseId, string comment, string latestMemoryDumpFile, out string zipFileParentPath, OnCopyFile callback)
    {
      const string productFolder = "CYTEREN UCC Client";
      const string productMsixFolder = "CYTEREN GmbH";

      var tempPath = Path.GetTempPath();

      var date = DateTime.Now;
      // The fields are not zero-padded, so a time of 9:07:03 gives "9-7-3". The same string names
      // the staging folder and ends the zip name.
      var dateString = $"{date.Year}-{date.Month}-{date.Day} {date.Hour}-{date.Minute}-{date.Second}";
      // make sure to create a unique file name and folder for each support package
      var folderName = dateString;
      // For case id "42" the zip is named "<product folder> Call #42 - <date string>.zip".
      var fileName = $"{productFolder} Call #{supportCaseId} - {dateString}";

      // Inside the staging folder, Logs holds the log folders, Config holds the roaming
      // application data and Installed holds the installation folder; the add-in logs go to two
      // subfolders of Logs.
      var supportFolderPath = Path.Combine(tempPath, folderName);
      var logsFolderPath = Path.Combine(supportFolderPath, "Logs");
      var configFolderPath = Path.Combine(supportFolderPath, "Config");
      var installedFolderPath = Path.Combine(supportFolderPath, "Installed");

      var commonFolder = Path.Combine(tempPath, productMsixFolder);
      var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), productMsixFolder);
      var localAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), productMsixFolder);

      // Outlook add-in AddInExpress files
      var outlookApplicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      var outlookAddInExpressApplicationDataFolder = Path.Combine(outlookApplicationDataFolder, "Add-in Express");
      var outlookConnectorLogFolder =  Path.Combine(tempPath, "OutlookConnector");
      var outlookAdxLoaderLogFileNameFullPath = Path.Combine(tempPath, "adxloader.log");
      var logsAdxFolderPath = Path.Combine(supportFolderPath, "Logs", "AddInExpress");
      var logsOldAdxFolderPath = Path.Combine(supportFolderPath, "Logs", "AddInExpress.old");

      var uccInstallationFolder = UccUtils.ApplicationPath();
      // For example, "C:/x/UC Client/" becomes "C:/x/", so the copy starts one level higher.
      if (uccInstallationFolder.EndsWith(@"UC Client/"))
      {
        // remove any "UC Clinet/" substring at the end of the path string (e.g. during development)
        uccInstallationFolder = uccInstallationFolder.Substring(0, uccInstallationFolder.Length - "UC Client/".Length);
      }

      zipFileParentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), @"UCC Client Support");
      
      // Writes the installation tree to the log before anything is copied; it does not change what
      // goes into the package.
      TraceFileList(uccInstallationFolder);
      
      try
      {
        if (!Directory.Exists(zipFileParentPath))
        {
          Directory.CreateDirectory(zipFileParentPath);
        }
      }
      catch(Exception)
      {
        // try to write to desktop directory, so at least the file won't be lost in case the user 
        // doesn't have enough permissions (e.g. elevated user access control)
        zipFileParentPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);;
      }

      var zipFileFullPath = Path.Combine(zipFileParentPath, fileName) + ".zip";

      m_logger.Trace("Support package path: {0}", supportFolderPath);

      // One flag serves all the copy steps below. Each step returns as soon as the flag is set, so
      // no later folder is visited after a cancel.
      bool shouldCancel = false;
      try
      {
        // Each step has its own try block, but any exception ends the whole package with an empty
        // result, and the staged files stay in the temp path.
        Copy(commonFolder, logsFolderPath, latestMemoryDumpFile, ref shouldCancel, callback);
        if (shouldCancel) return string.Empty;
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
        return string.Empty;
      }

      // for backwards compability the name is irrelevant
      try
      {
        Copy(localAppDataFolder, logsFolderPath, latestMemoryDumpFile, ref shouldCancel, callback);
        if (shouldCancel) return string.Empty;
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
        return string.Empty;
      }

      // for backwards compability the name is irrelevant
      try
      {
        Copy(appDataFolder, configFolderPath, latestMemoryDumpFile, ref shouldCancel, callback);
        if (shouldCancel) return string.Empty;
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
        return string.Empty;
      }

      // Outlook add-in AddInExpress files
      try
      {
        Copy(outlookAddInExpressApplicationDataFolder, logsOldAdxFolderPath, latestMemoryDumpFile, ref shouldCancel, callback);
        if (shouldCancel) return string.Empty;
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
        return string.Empty;
      }

      // Outlook add-in log file(s)
      try
      {
        Copy(outlookConnectorLogFolder, logsAdxFolderPath, latestMemoryDumpFile, ref shouldCancel, callback);
        if (shouldCancel) return string.Empty;
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
        return string.Empty;
      }

      // Outlook add-in info file
      try
      {
        // CopyFile swallows its own errors, so copy failures never reach this catch; a missing
        // loader log is simply skipped.
        CopyFile(outlookAdxLoaderLogFileNameFullPath, logsAdxFolderPath);
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
        return string.Empty;
      }

      try
      {
        Copy(uccInstallationFolder, installedFolderPath, latestMemoryDumpFile, ref shouldCancel, callback);
        if (shouldCancel) return string.Empty;
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
        return string.Empty;
      }

      // The comment file is written only for a non-empty comment, and a failed write does not stop
      // packaging.
      if (!string.IsNullOrEmpty(comment))
      {
        try
        {
          File.WriteAllText(Path.Combine(supportFolderPath, @"Comment.txt"), comment);
        }
        catch (Exception)
        {
        }
      }

      try
      {
        bool cancel = false;
        var progressMessage = string.Format(UccUtils.GetString("MessageProgressCreatingZipFile"), fileName);
        if (callback != null) callback(progressMessage, ref cancel);

        // CreateFromDirectory throws if a zip with this name already exists; the error is logged
        // and an empty string is returned.
        ZipFile.CreateFromDirectory(supportFolderPath, zipFileFullPath);
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
        return string.Empty;
      }

      try
      {
        // Removes the staging folder and everything in it. A failure here is logged, but the zip
        // path is still returned because the zip already exists.
        FileSystem.DeleteDirectory(supportFolderPath, DeleteDirectoryOption.DeleteAllContents);
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
      }

      return zipFileFullPath;
    }

    public static void TraceFileList(string sourceDirectory)
    {
      if (!Directory.Exists(sourceDirectory)) return;

      var source = new DirectoryInfo(sourceDirectory);

      TraceFileList(source);
    }

    /// <summary>
    /// Returns the byte total of source and all its subdirectories. It logs one line per file, then
    /// the directory subtotal, then the recursive total. An exception is logged, and that level
    /// returns what it had summed so far, so the parent's total misses the rest of that branch. For
    /// example, two 100-byte files plus a subdirectory holding 50 bytes log 200, then return 250.
    /// </summary>
    public static long TraceFileList(DirectoryInfo source)
    {
      var sourceDirectorySize = 0L;

      try
      {
        var files = source.GetFiles();

        m_logger.Info("----------");
        m_logger.Info($"Name: {source.FullName}, file count: {files.Length}");

        foreach (var fileInfo in files)
        {
          // The version is added only when the file carries one, so plain text and log files show
          // just name and size.
          var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(fileInfo.FullName);
          m_logger.Info(string.IsNullOrEmpty(fileVersionInfo.FileVersion) ? $"{fileInfo.FullName}, size: {fileInfo.Length}" : $"{fileInfo.FullName}, size: {fileInfo.Length}, version: {fileVersionInfo.FileVersion}");
          sourceDirectorySize += fileInfo.Length;
        }

        m_logger.Info($"Total size of files in directory {source.FullName}: {sourceDirectorySize}");
        
        foreach (DirectoryInfo subDirectory in source.GetDirectories())
        {
          sourceDirectorySize += TraceFileList(subDirectory);
        }

        m_logger.Info($"Total size including subdirectories: {source.FullName}: {sourceDirectorySize}");
      }
      catch (Exception e)
      {
        m_logger.ErrorException("", e);
      }

      return sourceDirectorySize;
    }

  }
}

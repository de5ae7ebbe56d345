/*
 * Deletes leftover application files from the system folders and the install directories under
 * Program Files, logging each removal to CleanupProtocol and silently skipping paths that are
 * absent or cannot be deleted.
 */
using System;
using System.IO;

namespace CleanupInstallation
{
	class BruteForceUninstallFiles
	{
		internal static void RemoveApplicationFiles()
		{
			string systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
			// SystemX86 is the 32-bit system folder on 64-bit Windows; on 32-bit Windows both
			// paths are the same, and the second pair of calls finds nothing.
			string systemPath32 = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);

			RemoveFromDirectory(systemPath, "CYTEREN.tsp"); // 6.0.6
			RemoveFromDirectory(systemPath, "NLog4UccApi.dll");
			RemoveFromDirectory(systemPath32, "CYTEREN.tsp");
			RemoveFromDirectory(systemPath32, "NLog4UccApi.dll");

			// Resolves to the 32-bit Program Files folder when the process runs as 32-bit on
			// 64-bit Windows.
			string programFiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "CYTEREN");

			string faxPath = Path.Combine(programFiles, "Fax");
			string outlookConnectorPath = Path.Combine(programFiles, "Outlook Connector");
			string ucClientPath = Path.Combine(programFiles, "UC Client");

			RemoveDirectory(faxPath);
			RemoveDirectory(outlookConnectorPath);
			RemoveDirectory(ucClientPath);
		}

		//
		// internal methods
		//

		internal static void RemoveFromDirectory(string path, string filename)
		{
			if (string.IsNullOrEmpty(path))
				return;

			string fullPath = Path.Combine(path, filename);
			if ( !File.Exists(fullPath) )
				return;

			try
			{
				File.Delete(fullPath);
				CleanupProtocol.WriteProtocolEntry($"Removed file {fullPath}");
			}
			catch (Exception) { }
		}

		internal static void RemoveDirectory(string path)
		{
			if (!Directory.Exists(path))
				return;

			try
			{
				// Recursive; if a file is in use the call throws, and part of the tree can remain.
				Directory.Delete(path, true);
				CleanupProtocol.WriteProtocolEntry($"Removed directory {path}");
			}
			catch (Exception) { }
		}
	}
}

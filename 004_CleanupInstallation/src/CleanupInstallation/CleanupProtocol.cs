/*
 * Writes a cleanup log to a time-stamped file in the temp folder. Initialize opens it,
 * WriteProtocolEntry appends and flushes each line, Close flushes and closes it, and ShowLog opens
 * the file with its associated program. Writes before Initialize are dropped, and none may follow
 * Close, which keeps the closed writer.
 */
using CleanupInstallation.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace CleanupInstallation
{
	class CleanupProtocol
	{
		private static string m_logFileName     = string.Empty;
		private static TextWriter m_textWriter  = null;

		/// <summary>
		/// Initialize log file to have proof for cleanup performance.
		/// </summary>
		internal static void Initialize()
		{
			var now = DateTime.Now;
			m_logFileName = Path.Combine(Path.GetTempPath(), $"UCC Cleanup {now.Year}-{now.Month}-{now.Day}_{now.Hour}-{now.Minute}-{now.Second}.log");
			m_textWriter = new StreamWriter(m_logFileName, true, Encoding.UTF8);
		}

		internal static void Close()
		{
			if (null == m_textWriter)
				return; 

			m_textWriter.Flush();
			m_textWriter.Close();
		}

		internal static void ShowLog()
		{
			if (string.IsNullOrEmpty(m_logFileName))
				return;
			
			Process.Start(m_logFileName);
		}
		internal static void WriteProtocolEntry(string protocolLine)
		{
			if (null == m_textWriter)
				return;

			m_textWriter.WriteLine(protocolLine);
			m_textWriter.Flush();
		}
	}
}

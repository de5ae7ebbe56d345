/*
 * Confirmation window that enables Clean Up only while its checkbox is ticked. It then runs
 * registry removal before file removal, reports completion and closes; the log is opened when the
 * form is built and is closed and shown as the form closes.
 */
using System;
using System.Windows.Forms;

namespace CleanupInstallation
{
	using Buildcnt;

	public partial class Form1 : Form
	{
		public Form1()
		{
			InitializeComponent();
			CleanupProtocol.Initialize();
			CleanupProtocol.WriteProtocolEntry($"UCC Cleanup {SBuildCnt.CYTEREN_ASSEMBLYVERSION} {DateTime.Now}");
		}

		private void buttonCleanUp_Click(object sender, EventArgs e)
		{
			CleanupProtocol.WriteProtocolEntry("Start Cleanup");
			// Remove registry entries ...
			BruteForceMsiUninstall.RemoveMsiRemainsFromRegistry();
			BruteForceMsiUninstall.RemoveDiverseRegistryKeys();
			BruteForceMsiUninstall.RemoveDiverseRegistryKeysForUsers();
			// Remove files and directories.
			BruteForceUninstallFiles.RemoveApplicationFiles();
			MessageBox.Show(this, $"Cleaned up registry and program files.");

			// Closing raises FormClosing, which closes and shows the log.
			Close();
		}

		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			CleanupProtocol.Close();
			CleanupProtocol.ShowLog();
		}

		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			buttonCleanUp.Enabled = checkBox1.Checked;
		}
	}
}

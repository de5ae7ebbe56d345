/*
 * Entry point: enables visual styles and runs the cleanup form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace CleanupInstallation
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1());
		}
	}
}

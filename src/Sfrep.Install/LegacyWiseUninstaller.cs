using System;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;

namespace Sfrep.Install
{
	/// <summary>
	/// Removes a version that a Wise setup installed.
	/// </summary>
	public class LegacyWiseUninstaller
	{
		private readonly string title;
		private readonly string appDir;

		public LegacyWiseUninstaller(string title, string appDir)
		{
			this.title = title;
			this.appDir = appDir;
		}

		/// <summary>
		/// Runs the registered uninstaller silently, then deletes its key.
		/// </summary>
		public void DoUninstall()
		{
			string keyPath = String.Format("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{0}", title);
			string command;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
			{
				if (key == null)
					return;
				command = (string)key.GetValue("UninstallString");
			}

			// The program's path, quoted or not, is followed by its install log.
			int end = command.StartsWith("\"") ? command.IndexOf('"', 1) : command.IndexOf(' ');
			ProcessStartInfo info = new ProcessStartInfo(command.Substring(0, end).Trim('"'), String.Format("/S {0}", command.Substring(end + 1).Trim()));
			info.UseShellExecute = false;
			info.WorkingDirectory = appDir;

			int exitCode;
			try
			{
				using (Process process = Process.Start(info))
				{
					process.WaitForExit();
					exitCode = process.ExitCode;
				}
			}
			catch (Win32Exception)
			{
				exitCode = -1;
			}
			if (exitCode != 0)
				throw new SfrepInstallException(String.Format("The old version of {0} could not be uninstalled.", title));
			Registry.LocalMachine.DeleteSubKeyTree(keyPath);
		}
	}
}

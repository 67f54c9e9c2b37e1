/*
 * Runs the installer from the command line. Each argument with '=' after its first character
 * becomes a context parameter, named by the text between that first character and '='. Install
 * then runs, or Uninstall when /u is present, with one state dictionary shared by both.
 */
using System;
using System.Collections;
using System.Configuration.Install;

namespace WincompCustomInstaller
{
	/// <summary>
	/// Plays the setup's part: `/name=value ...` fills Context.Parameters and installs, rolling back
	/// when Install throws; `/u` uninstalls.
	/// </summary>
	public class Setup
	{
		public static int Main(string[] args)
		{
			IDictionary state = new Hashtable();
			bool uninstall = Array.IndexOf(args, "/u") >= 0;
			WincompCustomInstaller installer = null;
			try
			{
				installer = new WincompCustomInstaller();
				installer.Context = new InstallContext();
				foreach (string arg in args)
				{
					int equals = arg.IndexOf('=');
					if (equals > 0)
						installer.Context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
				}
				if (uninstall)
					installer.Uninstall(state);
				else
					installer.Install(state);
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				// Rollback follows only a failed install, using the state Install filled.
				if (installer != null && !uninstall)
					installer.Rollback(state);
				return 1;
			}
		}
	}
}

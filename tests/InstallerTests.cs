/*
 * Runs WincompCustomInstaller against a temporary host folder. The constructor registers that
 * folder as the host's Path and seeds tra.ini. It also clears any legacy uninstall key. Tests
 * install through a helper that rolls back on failure, then check tra.ini, the .bas file, the
 * legacy key and files.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using Sfrep.Install;
using Xunit;

namespace WincompCustomInstaller.Tests
{
	/// <summary>
	/// Runs the installer as a setup does, on a host folder registered in Mono's registry.
	/// </summary>
	public class InstallerTests
	{
		private const string legacyKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\WinComp Comparables Database";
		private const string entry = "Comparables=wincomp.bas,Ctrl+Shift+C";
		/// <summary>
		/// [Old] holds a Comparables key to show that only [Custom Commands] is edited.
		/// </summary>
		private const string traText = "[Custom Commands]\nOther=x.bas,Ctrl+O\n[Old]\nComparables=keep\n";
		/// <summary>
		/// xUnit builds one instance per test, so each test gets its own random folder.
		/// </summary>
		private readonly string host = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly string traIni;
		private readonly string bas;

		public InstallerTests()
		{
			traIni = Path.Combine(host, "tra.ini");
			bas = Path.Combine(host, "wincomp.bas");
			Directory.CreateDirectory(host);
			File.WriteAllText(traIni, traText);
			Registry.LocalMachine.CreateSubKey("SOFTWARE\\Sfrep\\Appraise").SetValue("Path", host);
			// Passing false makes a missing key no error.
			Registry.LocalMachine.DeleteSubKeyTree(legacyKey, false);
		}

		private static void Install(string installdir, string productName)
		{
			WincompCustomInstaller installer = new WincompCustomInstaller();
			installer.Context = new InstallContext();
			installer.Context.Parameters["installdir"] = installdir;
			installer.Context.Parameters["productName"] = productName;
			IDictionary state = new Hashtable();
			try
			{
				installer.Install(state);
			}
			catch
			{
				installer.Rollback(state);
				throw;
			}
		}

		private static void RegisterLegacy(string log)
		{
			// The stub is found four levels above the test binaries. Its quoted path followed by
			// the log is the shape the legacy uninstaller splits.
			string unwise = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/unwise"));
			Registry.LocalMachine.CreateSubKey(legacyKey).SetValue("UninstallString", String.Format("\"{0}\" {1}", unwise, log));
		}

		[Fact]
		public void InstallRemovesLegacyVersionThenUninstall()
		{
			string old = Path.Combine(host, "old.exe");
			File.WriteAllText(old, "");
			File.WriteAllText(old + ".log", old);
			RegisterLegacy(old + ".log");
			// The trailing slash must not reach the macro, which is expected to hold
			// host\wincomp.exe.
			Install(host + "/", "WinComp");
			Assert.False(File.Exists(old) || File.Exists(old + ".log"));
			Assert.Null(Registry.LocalMachine.OpenSubKey(legacyKey));
			Assert.Contains("[Custom Commands]\n" + entry, File.ReadAllText(traIni));
			Assert.True(File.Exists(Path.Combine(host, "wincomp.ini")));
			Assert.Contains(String.Format("Shell \"\"\"{0}\\wincomp.exe\"\"\"", host), File.ReadAllText(bas));
			WincompCustomInstaller uninstaller = new WincompCustomInstaller();
			uninstaller.Context = new InstallContext();
			// A fresh installer with empty state uninstalls. tra.ini must then equal its seeded
			// text.
			uninstaller.Uninstall(new Hashtable());
			Assert.Equal(traText, File.ReadAllText(traIni));
			Assert.False(File.Exists(bas));
		}

		[Fact]
		public void RefusedInstallsRollBack()
		{
			Assert.Equal("Invalid installation directory.", Assert.Throws<SfrepInstallException>(() => Install("", "WinComp")).Message);
			Assert.Equal("The product name is invalid.", Assert.Throws<SfrepInstallException>(() => Install(host, null)).Message);
			// The test expects a missing log to make legacy removal fail, naming its title.
			RegisterLegacy(Path.Combine(host, "missing.log"));
			Assert.Contains("WinComp Comparables Database", Assert.Throws<SfrepInstallException>(() => Install(host, "WinComp")).Message);
			Assert.Equal(traText, File.ReadAllText(traIni));
			Assert.False(File.Exists(bas));
		}

		[Fact]
		public void IniRules()
		{
			// An existing wincomp.ini must stay untouched.
			File.WriteAllText(Path.Combine(host, "wincomp.ini"), "kept");
			Install(host, "WinComp");
			Install(host, "WinComp");
			// Two installs leave one entry, first in its section, and [Old] stays.
			Assert.Equal(traText.Replace("Other", entry + "\nOther"), File.ReadAllText(traIni));
			Assert.Equal("kept", File.ReadAllText(Path.Combine(host, "wincomp.ini")));

			// Without tra.ini, install creates it holding just the header and the entry.
			File.Delete(traIni);
			Install(host, "WinComp");
			Assert.Equal("[Custom Commands]\n" + entry + "\n", File.ReadAllText(traIni));
		}
	}
}

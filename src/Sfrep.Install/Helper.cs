/*
 * Finds the host's folder through a registry value and edits the host's tra.ini and a macro file
 * beside it. Each write method has a matching remove that acts on the same names. The .bas file
 * goes in the ini's folder. The tools entry lives in the ini's [Custom Commands] section, which
 * SetToolsEntry reads and writes back whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Sfrep.Install
{
	/// <summary>
	/// Finds the host application and writes or removes the integration in its folder.
	/// </summary>
	public class Helper
	{
		private const string section = "[Custom Commands]";

		/// <summary>
		/// The host's folder, as its setup registered it.
		/// </summary>
		public static string GetAppraiseDir()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Sfrep\\Appraise"))
			{
				// A missing key and a missing Path value both raise the same exception.
				string path = key == null ? null : (string)key.GetValue("Path");
				if (path == null)
					throw new SfrepInstallException("The host application is not installed.");
				return RemoveTrailingSlash(path);
			}
		}

		public static string GetTraIniPath()
		{
			return String.Format("{0}\\{1}", GetAppraiseDir(), "tra.ini");
		}

		public static string GetAppDir()
		{
			return Path.GetDirectoryName(typeof(Helper).Assembly.Location);
		}

		public static string RemoveTrailingSlash(string path)
		{
			// Strips only one separator, so C:\App\\ becomes C:\App\.
			return path.EndsWith("\\") || path.EndsWith("/") ? path.Substring(0, path.Length - 1) : path;
		}

		/// <summary>
		/// Writes basFileName beside the ini: a macro that runs the tool.
		/// </summary>
		public static void WriteIntegrationBasFile(string iniPath, string appDir, string exeFileName, string basFileName, string productName)
		{
			// With appDir D:\T and exeFileName a.exe the line reads Shell """D:\T\a.exe""", a VB
			// string that holds the path in quotes.
			File.WriteAllLines(GetBasPath(iniPath, basFileName), new string[] { String.Format("' {0}", productName), "Sub Main", String.Format("\tShell \"\"\"{0}\\{1}\"\"\"", appDir, exeFileName), "End Sub" });
		}

		public static void RemoveIntegrationBasFile(string iniPath, string basFileName)
		{
			File.Delete(GetBasPath(iniPath, basFileName));
		}

		public static void WriteIntegrationToolsEntry(string iniPath, string basFileName, string toolsProductName, string keyCombo)
		{
			SetToolsEntry(iniPath, toolsProductName, String.Format("{0}={1},{2}", toolsProductName, basFileName, keyCombo));
		}

		public static void ClearIntegrationToolsEntry(string iniPath, string toolsProductName)
		{
			// Without this guard, clearing would create an empty ini.
			if (File.Exists(iniPath))
				SetToolsEntry(iniPath, toolsProductName, null);
		}

		private static string GetBasPath(string iniPath, string basFileName)
		{
			// Keeps everything up to and including the last slash or backslash. A path with
			// neither gives -1 + 1 = 0, so the bas name stands alone.
			return String.Format("{0}{1}", iniPath.Substring(0, iniPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1), basFileName);
		}

		/// <summary>
		/// Replaces toolsProductName's entry in [Custom Commands] by entry, or removes it when null.
		/// </summary>
		private static void SetToolsEntry(string iniPath, string toolsProductName, string entry)
		{
			// A missing ini counts as empty, so a write creates it.
			List<string> lines = new List<string>(File.Exists(iniPath) ? File.ReadAllLines(iniPath) : new string[0]);
			bool inSection = false;
			// The index just after the last [Custom Commands] header seen; -1 means there is no
			// such section.
			int entryAt = -1;
			// A matching key in the section is trimmed and compared case-insensitively up to its
			// first '='. Its line is removed and i steps back, so the following line is not
			// skipped.
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i].Trim();
				if (line.StartsWith("["))
				{
					// Any header resets the state, so same-named keys in other sections stay.
					inSection = String.Equals(line, section, StringComparison.OrdinalIgnoreCase);
					if (inSection)
						entryAt = i + 1;
				}
				else if (inSection && String.Equals(line.Split('=')[0].Trim(), toolsProductName, StringComparison.OrdinalIgnoreCase))
					lines.RemoveAt(i--);
			}
			if (entry != null)
			{
				// Without the section, a header and the entry are appended. Otherwise the entry
				// becomes the section's first line: a header at index 0 gives entryAt 1, ahead of
				// Other=x.bas.
				if (entryAt < 0)
					lines.Add(section);
				lines.Insert(entryAt < 0 ? lines.Count : entryAt, entry);
			}
			File.WriteAllLines(iniPath, lines);
		}
	}
}

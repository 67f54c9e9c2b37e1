/*
 * Integrates the tool with a host application at install time and removes that integration on
 * uninstall or rollback. The constructor resolves iniPath once, and every later step passes it to
 * Helper. Install checks the installdir and productName parameters, writes the macro file and
 * tools entry, makes sure wincomp.ini exists, and then runs the legacy uninstaller. Uninstall and
 * Rollback both run the same cleanup after their base calls.
 */
using System;
using System.IO;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using Microsoft.Win32;
using Sfrep.Install;


namespace WincompCustomInstaller
{
	/// <summary>
	/// This is a customized installer for the winComp tool.  This
	/// installer copies all the necessary files, creates .bas files
	/// and ensures all the ini files are configured accordingly.
	/// </summary>
	[RunInstaller(true)]
	public class WincompCustomInstaller : System.Configuration.Install.Installer
	{
        /// <summary>
        /// Install and the cleanup path share these names, so the cleanup acts on the same names
        /// Install wrote.
        /// </summary>
        private const string exeFileName = "wincomp.exe";
        private const string basFileName = "wincomp.bas";
        private const string section =     "Custom Commands";
        private const string keyCombo =    "Ctrl+Shift+C";
        private const string toolsProductName = "Comparables";

		private System.ComponentModel.IContainer components;
        /// <summary>
        /// This is set once in the constructor and read by both install and cleanup, so it keeps
        /// one value for the installer's lifetime.
        /// </summary>
        private readonly string iniPath;

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            // Be sure we call the base class to do it's thing
            base.Uninstall(savedState);
            
            RollbackAndUninstallHelper();
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            // Be sure we call the base class to do it's thing
            base.Rollback(savedState);

            RollbackAndUninstallHelper();
        }

        /// <summary>
        /// Helper method called from both Rollback and Uninstall to cleanup all winComp settings and integration.
        /// </summary>
        private void RollbackAndUninstallHelper()
        {
            // The tools entry is cleared before the macro file is removed, using the same names
            // Install wrote them with.
            Helper.ClearIntegrationToolsEntry(iniPath, toolsProductName);
            Helper.RemoveIntegrationBasFile(iniPath, basFileName);
        }

		public override void Install(System.Collections.IDictionary stateSaver)
		{
			// Be sure we call the base class to do it's thing
			base.Install(stateSaver);

            // Get the install directory
            string appDir = Context.Parameters["installdir"];
            string productName = Context.Parameters["productName"];

            // A missing or empty value for either parameter stops the install before the macro
            // file or tools entry is written.
            if (appDir == null || appDir.Length == 0)
                throw new SfrepInstallException("Invalid installation directory.");
            else if (productName == null || productName.Length == 0)
                throw new SfrepInstallException("The product name is invalid.");
            
            //Remove the trailing back slash - most of the code that uses appDir will 
            //add in a backslash and another one is impermissible
            appDir = Helper.RemoveTrailingSlash( appDir );
            
            // Write the .bas & .ini files
            Helper.WriteIntegrationBasFile( iniPath, appDir, exeFileName, basFileName, productName );
            Helper.WriteIntegrationToolsEntry( iniPath, basFileName, toolsProductName, keyCombo );
            CreateOrCopyIni();
            
            // Uninstall the old version.
            LegacyWiseUninstaller uninstaller = new LegacyWiseUninstaller("WinComp Comparables Database", appDir);
            // The legacy copy is removed last, after the new integration is in place. If this
            // throws, the framework rolls back, which runs the same cleanup as Uninstall.
            uninstaller.DoUninstall();
		}

        /// <summary>
        /// private helper method to help support special case installations.
        /// 
        /// Specifically if the C: drive is read only.
        /// In that case windir refers to the system directory.
        /// </summary>
        private void CreateOrCopyIni()
        {
            string appraiseDir = Helper.GetAppraiseDir();
            string appDir = Helper.GetAppDir();

            // For example, if appraiseDir is C:\Appraise, dstIni becomes C:\Appraise\wincomp.ini.
            string dstIni = String.Format("{0}\\{1}", appraiseDir, "wincomp.ini");
            string srcIni = String.Format("{0}\\{1}", appDir, "wincomp.ini");

            // An existing settings file is never changed, so its contents survive a reinstall. A
            // missing one is copied from the application folder or created empty.
            if ( !File.Exists ( dstIni ) )
            {
                if ( !Directory.Exists(appraiseDir) )
                    Directory.CreateDirectory(appraiseDir);

                if ( File.Exists( srcIni ) )
                    File.Copy(srcIni, dstIni, true); //overwrite any file
                else
                {
                    //create an empty wincomp.ini
                    // Disposing releases the handle at once and leaves a zero-length file.
                    File.CreateText(dstIni).Dispose();
                }
            }
        }

		public WincompCustomInstaller()
		{
            // This call is required by the Designer.
			InitializeComponent();
            // This is resolved before any install method runs, because Install, Uninstall and
            // Rollback all read it.
            iniPath = Helper.GetTraIniPath();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are released only on an explicit dispose, and the base class always gets
			// its turn.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}

/*
 * Acts as an installer custom action that reads its options from Context.Parameters: the flags DI,
 * PI and LA, and the values PN, MN and PF, which build the executable path and the shortcut
 * locations. Install first deletes any existing desktop and Programs-group shortcuts, then
 * recreates the ones requested and can start the program. Uninstall asks the user whether to keep
 * user data and then runs Cleanup; Rollback runs Cleanup but keeps user data. Helper failures are
 * caught and ignored, so these steps never fail the installation.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Configuration.Install;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;
using Logic;

namespace WinUI
{
	[RunInstaller(true)]
	public class InstallerOptions : Installer
	{
		private System.ComponentModel.IContainer components;

		public InstallerOptions()
		{
			InitializeComponent();
		}

		[SecurityPermission(SecurityAction.Demand)]
		public override void Install(System.Collections.IDictionary stateSaver)
		{
			base.Install(stateSaver);

			// Any exception is swallowed here, so a shortcut or launch error cannot abort the
			// installation.
			try
			{
				// A flag is true only when its parameter equals "1", ignoring case; a missing
				// parameter compares unequal and gives false.
				bool DesktopIcon = (string.Compare(Context.Parameters["DI"], "1", true) == 0);
				bool ProgramsGroup = (string.Compare(Context.Parameters["PI"], "1", true) == 0);
				bool LaunchApp = (string.Compare(Context.Parameters["LA"], "1", true) == 0);
				string Company = Context.Parameters["PN"];
				string Product = Context.Parameters["MN"];
				// The folder order is Product, then Company. For example, PF "C:\Apps", MN "M" and
				// PN "P" give C:\Apps\M\P\TorsaNex.exe.
				string ExePath = Path.Combine(Path.Combine(Path.Combine(Context.Parameters["PF"], Product), Company), "TorsaNex.exe");
				string DesktopDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				string ProgramsGroupDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), Product);

				// Old shortcuts are removed first so that a reinstall with an option turned off
				// leaves no stale link behind.
				DeleteShortcut(DesktopDir, Company, false);
				DeleteShortcut(ProgramsGroupDir, Company, true);

				if (DesktopIcon)
					CreateShortcut(DesktopDir, Company, ExePath);

				if (ProgramsGroup)
					CreateShortcut(ProgramsGroupDir, Company, ExePath);

				if (LaunchApp)
					Launch(ExePath);
			}
			catch (Exception)
			{
			}
		}

		[SecurityPermission(SecurityAction.Demand)]
		public override void Commit(System.Collections.IDictionary savedState)
		{
			base.Commit(savedState);
		}

		[SecurityPermission(SecurityAction.Demand)]
		public override void Uninstall(System.Collections.IDictionary savedState) 
		{
			base.Uninstall(savedState);

			// The default button is No, so pressing Enter keeps the settings and logs.
			bool RemoveAllSettings = MessageBox.Show("Would you like to remove all user settings, session logs and error logs from your system?", "User Data", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
			Cleanup(RemoveAllSettings);
		}

		[SecurityPermission(SecurityAction.Demand)]
		public override void Rollback(System.Collections.IDictionary savedState)
		{
			base.Rollback(savedState);
			// Rollback removes files and shortcuts but never the user's settings or logs.
			Cleanup(false);
		}

		#region Private Helper Methods

		private void Launch(string _ExePath)
		{
			Impersonator _Impersonator = new Impersonator();
			// The program is started under the token from Impersonator, and the previous identity
			// is restored afterwards, also when the start fails.
			var _Context = _Impersonator.GetToken().Impersonate();
			try
			{
				// The program receives the argument "Install", and its working directory is the
				// folder that holds the executable.
				Process.Start(new ProcessStartInfo(_ExePath, "Install") { WorkingDirectory = Path.GetDirectoryName(_ExePath) });
			}
			finally
			{
				_Context.Undo();
			}
		}

		private void DeleteShortcut(string _Directory, string _Name, bool _RemoveFolderIfEmpty)
		{
			try
			{
				string ShortcutPath = Path.Combine(_Directory, _Name + ".lnk");

				if (File.Exists(ShortcutPath))
					File.Delete(ShortcutPath);

				// The folder is removed only when it holds no files; if subfolders remain,
				// Directory.Delete throws and the catch ignores it.
				if (_RemoveFolderIfEmpty && Directory.GetFiles(_Directory).Length == 0)
					Directory.Delete(_Directory);
			}
			catch (Exception)
			{
			}
		}

		private void CreateShortcut(string _Directory, string _Name, string _ExePath)
		{
			try
			{
				// The Programs-group folder may have just been removed by DeleteShortcut, so it is
				// created again before saving.
				if (!Directory.Exists(_Directory))
					Directory.CreateDirectory(_Directory);

				using (ShellLink Shortcut = new ShellLink())
				{
					Shortcut.Description = _Name;
					Shortcut.IconPath = _ExePath;
					Shortcut.IconIndex = 0;
					Shortcut.Target = _ExePath;
					Shortcut.WorkingDirectory = Path.GetDirectoryName(_ExePath);
					Shortcut.Save(Path.Combine(_Directory, _Name + ".lnk"));
				}
			}
			catch (Exception)
			{
			}
		}

		private void Cleanup(bool RemoveAllSettings)
		{
			try
			{
				string Company = Context.Parameters["PN"];
				string Product = Context.Parameters["MN"];
				string InstallDir = Path.Combine(Path.Combine(Context.Parameters["PF"], Product), Company);
				string DesktopDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				string ProgramsGroupDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), Product);

				//attempt to close all running instances...
				Process[] RunningApps = Process.GetProcessesByName("TorsaNex");

				// Each instance is only asked to close its main window, with a 100 ms pause after
				// each request; none is forced to end.
				if (RunningApps != null && RunningApps.Length > 0)
					for (int i = RunningApps.Length - 1; i >= 0; i--)
						try
						{
							RunningApps[i].CloseMainWindow();
							System.Threading.Thread.Sleep(100);
						}
						catch (Exception)
						{
						}
				
				//delete desktop and program group shortcuts

				DeleteShortcut(DesktopDir, Company, false);
				DeleteShortcut(ProgramsGroupDir, Company, true);

				//delete all files from the installation directory
				foreach (string Pathname in Directory.GetFiles(InstallDir))
					try
					{
						File.Delete(Pathname);
					}
					catch (Exception)
					{
					}

				if (RemoveAllSettings)
				{
					// Both paths are under ApplicationData\PN; if either delete throws, the outer
					// catch ends Cleanup without further deletions.
					File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Company, "Settings.xml"));
					Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Company, "Logs"), true);
				}
			}
			catch (Exception)
			{
			}
		}

		#endregion

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}

/*
 * Installs or uninstalls a custom Explorer menu DLL, either from the command line or through a
 * small window. Main parses the arguments into static state (DLL path and install option). When
 * both are given it calls RegisterAssemblies or UnregisterAssemblies directly; otherwise it shows
 * the form, whose buttons call the same methods. Both operations need MiniXMenus.dll beside the
 * chosen DLL and do their work through an AssemblyRegistrar created in a separate AppDomain, which
 * is unloaded afterwards. The form restores its bounds and last DLL path from a SOAP-serialized
 * settings file and saves them again when it closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Windows.Forms;
namespace MiniXMenusInstaller
{
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Selects which operation Main runs without showing the window; None, the static default,
		/// means the form opens instead.
		/// </summary>
		private enum InstallOptions
		{
			None,
			Install,
			Uninstall
		}
		/// <summary>
		/// Holds what is persisted between runs: the window bounds and the DLL path. SoapFormatter
		/// requires the Serializable attribute.
		/// </summary>
		[Serializable]
		private class Settings
		{
			private Rectangle m_Bounds;
			private string m_DllPath;
			public Rectangle Bounds
			{
				get
				{
					return this.m_Bounds;
				}
				set
				{
					this.m_Bounds = value;
				}
			}
			public string DllPath
			{
				get
				{
					return this.m_DllPath;
				}
				set
				{
					this.m_DllPath = value;
				}
			}
			public Settings(Rectangle bounds, string dllPath)
			{
				this.m_DllPath = dllPath;
				this.m_Bounds = bounds;
			}
		}
		/// <summary>
		/// Limits deserialization of the settings file to the types a Settings graph contains,
		/// matched by full type name only, with the assembly name ignored. Any other type makes
		/// Deserialize throw, which ReadSettings swallows, so the window then opens with its
		/// default placement.
		/// </summary>
		private sealed class SettingsBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(Form1.Settings).FullName)
				{
					return typeof(Form1.Settings);
				}
				if (typeName == typeof(Rectangle).FullName)
				{
					return typeof(Rectangle);
				}
				if (typeName == typeof(string).FullName)
				{
					return typeof(string);
				}
				throw new SerializationException("Unexpected type in settings file.");
			}
		}
		/// <summary>
		/// The file that ReadSettings and WriteSettings keep the window's bounds and DLL path in.
		/// </summary>
		private const string c_SettingsFile = "MiniXMenusInstallerSettings.xml";
		private System.Windows.Forms.Button Button_Install;
		private System.Windows.Forms.Button Button_Browse;
		private System.Windows.Forms.Button Button_Uninstall;
		private System.Windows.Forms.TextBox TextBox_DLL;
		private System.Windows.Forms.OpenFileDialog Dialog_Open;
		private System.Windows.Forms.Button Button_Explorer;
		private System.Windows.Forms.TextBox TextBox_Info;
		private System.Windows.Forms.LinkLabel LinkLabel_About;
		private System.Windows.Forms.Label Label_DLL;
		/// <summary>
		/// Static so that Main can set it from the arguments before any form exists;
		/// TextBox_DLL_TextChanged then keeps it in step with the text box.
		/// </summary>
		private static string s_DllPath;
		private static Form1.InstallOptions s_InstallOption;
		/// <summary>
		/// Holds the directory captured by ReadSettings, so WriteSettings saves to the folder it
		/// read from even after RegisterAssemblies has changed the current directory.
		/// </summary>
		private string m_SettingsFolder;
		private static bool s_ShowUI;
		private System.ComponentModel.Container components;
		public Form1()
		{
			InitializeComponent();
			this.InitializeControls();
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeControls()
		{
			// Must run after InitializeComponent, because it appends to the title set there,
			// giving "Mini-XMenus Installer - .NET 2.0".
			this.Text = string.Format("{0} - {1}", this.Text, ".NET 2.0");
		}
		private static string DllPath
		{
			get
			{
				return Form1.s_DllPath;
			}
			set
			{
				Form1.s_DllPath = value;
			}
		}
		/// <summary>
		/// Opens the folder of the DLL in the text box. Explorer itself is launched when the box is
		/// empty or has no directory part; for example, "menu.dll" gives an empty directory name.
		/// </summary>
		private void Button_Explorer_Click(object sender, System.EventArgs e)
		{
			string path = this.TextBox_DLL.Text;
			if (path != null && path.Length > 0)
			{
				path = Path.GetDirectoryName(path);
			}
			if (path == null || path.Length == 0)
			{
				path = "explorer.exe";
			}
			System.Diagnostics.Process.Start(path);
		}
		private void Button_Install_Click(object sender, System.EventArgs e)
		{
			Form1.RegisterAssemblies();
		}
		private void Button_Uninstall_Click(object sender, System.EventArgs e)
		{
			Form1.UnregisterAssemblies();
		}
		/// <summary>
		/// Prefills the dialog from the current text. If that text is not a usable path, the Path
		/// calls throw and the dialog starts with no file name. A chosen file is written to the
		/// text box, whose TextChanged handler updates DllPath.
		/// </summary>
		private void Button_Browse_Click(object sender, System.EventArgs e)
		{
			string dllPath = this.TextBox_DLL.Text;
			bool hasPath = dllPath != null && dllPath.Length > 0;
			if (hasPath)
			{
				try
				{
					this.Dialog_Open.FileName = Path.GetFileName(dllPath);
					this.Dialog_Open.InitialDirectory = ((dllPath == null) ? null : Path.GetDirectoryName(dllPath));
				}
				catch (System.Exception)
				{
					hasPath = false;
				}
			}
			if (!hasPath)
			{
				this.Dialog_Open.FileName = null;
			}
			this.Dialog_Open.DefaultExt = ".dll";
			this.Dialog_Open.Filter = "Class Libraries (*.dll)|*.dll|All files (*.*)|*.*";
			this.Dialog_Open.FilterIndex = 1;
			this.Dialog_Open.Title = "Select a custom Explorer menu DLL:";
			if (this.Dialog_Open.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				this.TextBox_DLL.Text = this.Dialog_Open.FileName;
			}
		}
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			this.WriteSettings();
			base.OnClosing(e);
		}
		/// <summary>
		/// Shows the path taken from the arguments or the settings, and puts the caret at its end
		/// so a long path shows its file name.
		/// </summary>
		protected override void OnLoad(System.EventArgs e)
		{
			string dllPath = Form1.DllPath;
			if (dllPath != null)
			{
				this.TextBox_DLL.Text = dllPath;
				this.TextBox_DLL.SelectionLength = 0;
				this.TextBox_DLL.SelectionStart = dllPath.Length;
			}
			base.OnLoad(e);
		}
		private void LinkLabel_About_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			string productVersion = System.Windows.Forms.Application.ProductVersion;
			string message = string.Format("Mini-XMenus Menu Installer\nVersion {0}\n\nCopyright (c) 2006-7 LorveNor LLC    \nAll rights reserved worldwide", productVersion);
			System.Windows.Forms.MessageBox.Show(message, "About", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
		}
		private void OpenExplorer()
		{
			System.Diagnostics.Process.Start(System.Windows.Forms.Application.StartupPath);
		}
		private void TextBox_DLL_TextChanged(object sender, System.EventArgs e)
		{
			Form1.DllPath = this.TextBox_DLL.Text;
		}
		/// <summary>
		/// Called only after an uninstall succeeds, in both window and command-line modes.
		/// </summary>
		private static void RestartExplorer()
		{
			MiniTools.UI.Explorer.MtExplorer.Restart();
			if (Form1.ShowUI)
			{
				System.Windows.Forms.MessageBox.Show("Windows Explorer is being restarted.\nThis may take a few seconds or minutes...\n\nOnce Explorer has been restarted,\nyour custom Explorer menu items should be removed.    ", "Restarting Explorer");
			}
		}
		private static void ShowHelp()
		{
			System.Console.WriteLine("MINI-XMENUS INSTALLER\r\nInstalls/uninstalls custom Explorer menus created with Mini-XMenus\r\n\r\nUsage: MenusInstaller [ExplorerMenu.dll] [/i|/u]\r\n\r\n\twhere:\r\n\tExplorerMenu.dll = path of custom Explorer menu DLL\r\n\t/i = install the Explorer menus\r\n\t/u = uninstall the Explorer menus\r\n");
		}
		private static Form1.InstallOptions InstallOption
		{
			get
			{
				return Form1.s_InstallOption;
			}
			set
			{
				Form1.s_InstallOption = value;
			}
		}
		/// <summary>
		/// Arguments are read in order, and later ones override earlier ones. For example,
		/// "menu.dll /i /u" uninstalls. "/i" and "/u" match case-insensitively. An argument that is
		/// neither a switch nor an existing file is ignored.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			bool showUI = true;
			if (args != null)
			{
				foreach (string arg in args)
				{
					if (string.Compare(arg, "/i", true) == 0)
					{
						Form1.InstallOption = Form1.InstallOptions.Install;
					}
					else if (string.Compare(arg, "/u", true) == 0)
					{
						Form1.InstallOption = Form1.InstallOptions.Uninstall;
					}
					else if (string.Compare(arg, "/?") == 0)
					{
						Form1.ShowHelp();
						showUI = false;
					}
					else if (File.Exists(arg))
					{
						Form1.DllPath = arg;
					}
				}
			}
			// A path and an option together run the work and skip the window. An option without an
			// existing file path still opens the window.
			if (Form1.DllPath != null)
			{
				if (Form1.InstallOption == Form1.InstallOptions.Install)
				{
					showUI = false;
					Form1.RegisterAssemblies();
				}
				else if (Form1.InstallOption == Form1.InstallOptions.Uninstall)
				{
					Form1.UnregisterAssemblies();
					showUI = false;
				}
			}
			// Any operation above ran before this assignment, while s_ShowUI still held its
			// default false. It therefore showed no message boxes and no confirmation prompt.
			Form1.s_ShowUI = showUI;
			if (showUI)
			{
				Form1 form = new Form1();
				// Called before Run so the restored bounds apply before the form is shown, and so
				// OnLoad sees a DllPath filled from the settings.
				form.ReadSettings();
				System.Windows.Forms.Application.Run(form);
			}
		}
		/// <summary>
		/// A null errorMessage means success. Every failure, including an exception, becomes a
		/// message string that includes the path. The result is reported only when ShowUI is set.
		/// </summary>
		private static void RegisterAssemblies()
		{
			string dllPath = Form1.DllPath;
			string errorMessage = null;
			try
			{
				if (File.Exists(dllPath))
				{
					string directoryName = Path.GetDirectoryName(dllPath);
					// After an install the current directory is the DLL's folder, which is why
					// m_SettingsFolder is captured in ReadSettings.
					Directory.SetCurrentDirectory(directoryName);
					string xmenusPath = Path.Combine(directoryName, "MiniXMenus.dll");
					if (File.Exists(xmenusPath))
					{
						System.AppDomain appDomain = System.AppDomain.CreateDomain("Registrar");
						// The domain is unloaded even when the registrar cannot be created or throws,
						// so the libraries loaded in it are released.
						try
						{
							// The registrar type is loaded into the new domain from the
							// installer's own assembly, named by the executable's file name
							// without its extension. Calls on the returned proxy run inside that
							// domain.
							string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);
							AssemblyRegistrar assemblyRegistrar = (AssemblyRegistrar)appDomain.CreateInstanceAndUnwrap(fileNameWithoutExtension, "MiniXMenusInstaller.AssemblyRegistrar");
							errorMessage = assemblyRegistrar.Register(xmenusPath, dllPath);
						}
						finally
						{
							System.AppDomain.Unload(appDomain);
						}
					}
					else
					{
						errorMessage = "MiniXMenus.dll must be in the same folder\nas the custom menu DLL.";
					}
				}
				else
				{
					errorMessage = "Custom menu DLL does not exist.";
				}
			}
			catch (System.Exception ex)
			{
				errorMessage = string.Format("{0}\nPath: {1}", ex.Message, dllPath);
			}
			if (Form1.ShowUI)
			{
				if (errorMessage == null)
				{
					System.Windows.Forms.MessageBox.Show("Your custom Explorer menu has been installed.     \nOpen Explorer to test your new menu items.", "Explorer Menu Installed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
					return;
				}
				System.Windows.Forms.MessageBox.Show(errorMessage, "Menu Install Failed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}
		/// <summary>
		/// Reads from the current directory. Any failure, such as a missing, corrupt or unexpected
		/// file, is ignored and leaves the defaults. A DllPath given on the command line takes
		/// precedence over the saved one, and an empty saved path is never applied.
		/// </summary>
		private void ReadSettings()
		{
			System.IO.Stream stream = null;
			try
			{
				this.m_SettingsFolder = Directory.GetCurrentDirectory();
				if (File.Exists(Form1.c_SettingsFile))
				{
					stream = File.Open(Form1.c_SettingsFile, FileMode.Open);
					SoapFormatter soapFormatter = new SoapFormatter();
					soapFormatter.Binder = new Form1.SettingsBinder();
					Form1.Settings settings = (Form1.Settings)soapFormatter.Deserialize(stream);
					if (Form1.DllPath == null || Form1.DllPath.Length == 0)
					{
						string dllPath = settings.DllPath;
						if (dllPath != null && dllPath.Length > 0)
						{
							Form1.DllPath = settings.DllPath;
						}
					}
					// Without Manual, the CenterScreen position set in InitializeComponent would
					// override the location in the restored Bounds.
					this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
					this.Bounds = settings.Bounds;
				}
			}
			catch (System.Exception)
			{
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}
		/// <summary>
		/// FileMode.Create replaces any earlier file. Failures are ignored, so a failed save does
		/// not block closing the form.
		/// </summary>
		private void WriteSettings()
		{
			System.IO.Stream stream = null;
			try
			{
				string path = Path.Combine(this.m_SettingsFolder, Form1.c_SettingsFile);
				stream = File.Open(path, FileMode.Create);
				SoapFormatter soapFormatter = new SoapFormatter();
				soapFormatter.Serialize(stream, new Form1.Settings(this.Bounds, Form1.DllPath));
			}
			catch (System.Exception)
			{
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}
		private static bool ShowUI
		{
			get
			{
				return Form1.s_ShowUI;
			}
		}
		/// <summary>
		/// The confirmation prompt appears only in window mode, and Cancel returns before anything
		/// is touched. Otherwise this works like RegisterAssemblies, but calls Unregister.
		/// </summary>
		private static void UnregisterAssemblies()
		{
			if (Form1.ShowUI && System.Windows.Forms.MessageBox.Show("This will remove your custom Explorer menu items and\nrestart Windows Explorer, which may take a few minutes.    \n\nDo you want to continue?", "Restart Explorer?", System.Windows.Forms.MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.Cancel)
			{
				return;
			}
			string dllPath = Form1.DllPath;
			string errorMessage = null;
			try
			{
				if (File.Exists(dllPath))
				{
					string directoryName = Path.GetDirectoryName(dllPath);
					string xmenusPath = Path.Combine(directoryName, "MiniXMenus.dll");
					if (File.Exists(xmenusPath))
					{
						System.AppDomain appDomain = System.AppDomain.CreateDomain("Registrar");
						try
						{
							string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);
							AssemblyRegistrar assemblyRegistrar = (AssemblyRegistrar)appDomain.CreateInstanceAndUnwrap(fileNameWithoutExtension, "MiniXMenusInstaller.AssemblyRegistrar");
							errorMessage = assemblyRegistrar.Unregister(xmenusPath, dllPath);
						}
						finally
						{
							System.AppDomain.Unload(appDomain);
						}
					}
					else
					{
						errorMessage = "MiniXMenus.dll must be in the same folder\nas the custom menu DLL.";
					}
				}
				else
				{
					errorMessage = "Custom menu DLL does not exist.";
				}
			}
			catch (System.Exception ex)
			{
				errorMessage = string.Format("{0}\nPath: {1}", ex.Message, dllPath);
			}
			// Explorer is restarted only on success, and also without UI. The success message
			// appears only in window mode.
			if (errorMessage == null)
			{
				Form1.RestartExplorer();
				if (Form1.ShowUI)
				{
					System.Windows.Forms.MessageBox.Show("Your custom Explorer menu has been uninstalled.    ", "Explorer Menu Uninstalled", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
					return;
				}
			}
			else if (Form1.ShowUI)
			{
				System.Windows.Forms.MessageBox.Show(errorMessage, "Menu Uninstall Failed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}
		/// <summary>
		/// Builds and lays out the controls and wires their events. It must run before
		/// InitializeControls, and its TextChanged hook on TextBox_DLL is what keeps DllPath in
		/// step with typing.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MiniXMenusInstaller.Form1));
			this.Button_Install = new System.Windows.Forms.Button();
			this.Button_Browse = new System.Windows.Forms.Button();
			this.TextBox_DLL = new System.Windows.Forms.TextBox();
			this.Label_DLL = new System.Windows.Forms.Label();
			this.Button_Uninstall = new System.Windows.Forms.Button();
			this.Dialog_Open = new System.Windows.Forms.OpenFileDialog();
			this.Button_Explorer = new System.Windows.Forms.Button();
			this.TextBox_Info = new System.Windows.Forms.TextBox();
			this.LinkLabel_About = new System.Windows.Forms.LinkLabel();
			base.SuspendLayout();
			this.Button_Install.Anchor = (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom);
			this.Button_Install.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Button_Install.Location = new System.Drawing.Point(8, 152);
			this.Button_Install.Name = "Button_Install";
			this.Button_Install.Size = new System.Drawing.Size(112, 32);
			this.Button_Install.TabIndex = 3;
			this.Button_Install.Text = "Install Menus";
			this.Button_Install.Click += new System.EventHandler(this.Button_Install_Click);
			this.Button_Browse.Anchor = (System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top);
			this.Button_Browse.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Button_Browse.Location = new System.Drawing.Point(460, 88);
			this.Button_Browse.Name = "Button_Browse";
			this.Button_Browse.TabIndex = 2;
			this.Button_Browse.Text = "Browse...";
			this.Button_Browse.Click += new System.EventHandler(this.Button_Browse_Click);
			this.TextBox_DLL.Anchor = (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.TextBox_DLL.Location = new System.Drawing.Point(8, 88);
			this.TextBox_DLL.Multiline = true;
			this.TextBox_DLL.Name = "TextBox_DLL";
			this.TextBox_DLL.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.TextBox_DLL.Size = new System.Drawing.Size(448, 56);
			this.TextBox_DLL.TabIndex = 1;
			this.TextBox_DLL.Text = "";
			this.TextBox_DLL.TextChanged += new System.EventHandler(this.TextBox_DLL_TextChanged);
			this.Label_DLL.Location = new System.Drawing.Point(8, 72);
			this.Label_DLL.Name = "Label_DLL";
			this.Label_DLL.Size = new System.Drawing.Size(240, 23);
			this.Label_DLL.TabIndex = 11;
			this.Label_DLL.Text = "Explorer Menus DLL:";
			this.Button_Uninstall.Anchor = (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom);
			this.Button_Uninstall.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Button_Uninstall.Location = new System.Drawing.Point(248, 152);
			this.Button_Uninstall.Name = "Button_Uninstall";
			this.Button_Uninstall.Size = new System.Drawing.Size(112, 32);
			this.Button_Uninstall.TabIndex = 5;
			this.Button_Uninstall.Text = "Uninstall Menus";
			this.Button_Uninstall.Click += new System.EventHandler(this.Button_Uninstall_Click);
			this.Button_Explorer.Anchor = (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Bottom);
			this.Button_Explorer.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Button_Explorer.Location = new System.Drawing.Point(128, 152);
			this.Button_Explorer.Name = "Button_Explorer";
			this.Button_Explorer.Size = new System.Drawing.Size(112, 32);
			this.Button_Explorer.TabIndex = 4;
			this.Button_Explorer.Text = "Open Explorer";
			this.Button_Explorer.Click += new System.EventHandler(this.Button_Explorer_Click);
			this.TextBox_Info.Anchor = (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.TextBox_Info.BackColor = System.Drawing.Color.LightSteelBlue;
			this.TextBox_Info.Location = new System.Drawing.Point(8, 8);
			this.TextBox_Info.Multiline = true;
			this.TextBox_Info.Name = "TextBox_Info";
			this.TextBox_Info.ReadOnly = true;
			this.TextBox_Info.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.TextBox_Info.Size = new System.Drawing.Size(528, 56);
			this.TextBox_Info.TabIndex = 50;
			this.TextBox_Info.TabStop = false;
			this.TextBox_Info.Text = "This program installs/uninstalls custom Explorer menu items that you've defined in your own DLL using the Mini-XMenus .NET component.  Note that MiniXMenus.dll must be in the same folder as your custom DLL selected below.";
			this.LinkLabel_About.Anchor = (System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom);
			this.LinkLabel_About.Location = new System.Drawing.Point(484, 164);
			this.LinkLabel_About.Name = "LinkLabel_About";
			this.LinkLabel_About.Size = new System.Drawing.Size(48, 23);
			this.LinkLabel_About.TabIndex = 51;
			this.LinkLabel_About.TabStop = true;
			this.LinkLabel_About.Text = "About";
			this.LinkLabel_About.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.LinkLabel_About.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_About_LinkClicked);
			base.AutoScaleBaseSize = new System.Drawing.Size(6, 16);
			base.ClientSize = new System.Drawing.Size(544, 192);
			base.Controls.Add(this.LinkLabel_About);
			base.Controls.Add(this.TextBox_Info);
			base.Controls.Add(this.TextBox_DLL);
			base.Controls.Add(this.Button_Explorer);
			base.Controls.Add(this.Button_Uninstall);
			base.Controls.Add(this.Button_Install);
			base.Controls.Add(this.Button_Browse);
			base.Controls.Add(this.Label_DLL);
			this.Font = new System.Drawing.Font("Tahoma", 9.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			base.Name = "Form1";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Mini-XMenus Installer";
			base.ResumeLayout(false);
		}
	}
}

using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.Xml;
using System.Diagnostics;
using System.IO;

namespace InstallWebPart
{

	#region InstallWebPart class
    
	/// <summary>
	/// Summary description for InstallWebPart.
	/// </summary>
	[RunInstaller(true)]
	public class InstallWebPart : System.Configuration.Install.Installer
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Constructor
		public InstallWebPart()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}
		#endregion

		#region Install method
		/// <summary>
		/// Installs the web part assembly and registers Web Part stuff
		/// </summary>
		/// <param name="savedState"></param>
		public override void Install(IDictionary savedState)
		{
			// The base call runs first so the standard install state is recorded before the
			// package is added.
			base.Install(savedState);

			//First make sure that the add of the web part happens successfully --
			//if it does not rollback the installation process to get going again
			if (!InstallCrawlNetWebPart())
			{
				// Removes the package, puts the config file back from its .bak and fails the
				// install, so the installer host reports it.
				Uninstall(savedState);
				string trustConfig = ProgramFilesFolder() + "\\Common Files\\Microsoft Shared\\web server extensions\\12\\CONFIG\\wss_minimaltrust.config";
				if (File.Exists(trustConfig + ".bak")) File.Copy(trustConfig + ".bak", trustConfig, true);
				throw new InstallException("The crawl web part pack could not be installed.");
			}
		}
		#endregion
		#region Uninstall method
		/// <summary>
		/// This method is responsible for performing any actions that need to be taken in order to uninstall the web part
		/// </summary>
		/// <param name="savedState"></param>
		public override void Uninstall(IDictionary savedState)
		{
			//call base
			base.Uninstall(savedState);

			//get target dir
			string targetDir = Context.Parameters["targetdir"].ToString();

			//see if path ends in slash
			if(!targetDir.EndsWith("\\")) targetDir += "\\";

			//get a process
			Process p = new Process();

			//tell that sum bitch to call STSADM.EXE
			p.StartInfo.FileName = targetDir + "STSADM.EXE";

			//pass the commands needed to remove the web part pack
			p.StartInfo.Arguments = " -o deletewppack " +
				" -name crawlwebpart.cab";

			//masquerade
			p.StartInfo.WindowStyle=ProcessWindowStyle.Hidden;
			//run it
			p.Start();

			//wait for it to finish
			p.WaitForExit();
				
			p.Close();

		}

		#endregion
		#region InstallCrawlNetWebPart method
		/// <summary>
		/// Returns false instead of throwing so Install can remove the package and put the config
		/// back from its .bak.
		/// </summary>
		private bool InstallCrawlNetWebPart()
		{
			//scrap up a shell and do this shit, lastly add row to wss_minimaltrust.config
			try
			{
				//figure out where we will want to add a reference
				string targetDir = Context.Parameters["targetdir"].ToString();

				//see if path ends in slash
				if(!targetDir.EndsWith("\\")) targetDir += "\\";

				//create a process
				Process p = new Process();
				//tell it what executable to kick off
				p.StartInfo.FileName = targetDir + "STSADM.EXE";
				//set STSADM.EXE commands necessary to add the web part pack --give it the path that it needs
				p.StartInfo.Arguments = String.Format(" -o addwppack "
					+ " -filename \"{0}crawlwebpart.cab\"", targetDir);
					
				//masquerade
				p.StartInfo.WindowStyle=ProcessWindowStyle.Hidden;
				//do it, bitch
				p.Start();

				//wait for it to finish
				p.WaitForExit();
				
				// A failed addwppack stops here, before the config is changed.
				if (p.ExitCode != 0) throw new InstallException("STSADM.EXE could not add crawlwebpart.cab.");
				p.Close();
                
				//Open WSS_MinimalTrust.config
				XmlDocument xmld = new XmlDocument();
				// Leaving the resolver unset means no DTD or external entity referenced by the
				// config file is fetched while loading it.
				xmld.XmlResolver = null;
				XmlNode xmlnode;
				XmlElement xmlelem;
				XmlAttribute xmlatt;

				string progFiles = ProgramFilesFolder();

				xmld.Load(progFiles + "\\Common Files\\Microsoft Shared\\web server extensions\\12\\CONFIG\\wss_minimaltrust.config");
				if (!File.Exists(progFiles + "\\Common Files\\Microsoft Shared\\web server extensions\\12\\CONFIG\\wss_minimaltrust.config" + ".bak"))
					xmld.Save(progFiles + "\\Common Files\\Microsoft Shared\\web server extensions\\12\\CONFIG\\wss_minimaltrust.config" + ".bak");

				// The copy is taken before any permission is added and only by the first run, so
				// the .bak holds the file as it was before the first install; running the installer
				// again keeps it.
				xmlnode = xmld.SelectSingleNode("//SecurityClass[@Name='SqlClientPermission']");	
				
				if(xmlnode == null)
				{

					// A SecurityClass entry maps the short class name used by IPermission elements
					// below to its full type name, so these entries must exist before the
					// IPermission entries can be resolved.
					xmlelem = xmld.CreateElement("SecurityClass");
					xmlatt = xmld.CreateAttribute("Name");
					xmlatt.Value = "SqlClientPermission";
					xmlelem.Attributes.Append(xmlatt);

					xmlatt = xmld.CreateAttribute("Description");
					xmlatt.Value = "System.Data.SqlClient.SqlClientPermission, System.Data, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
					xmlelem.Attributes.Append(xmlatt);
					xmld.SelectSingleNode("//SecurityClasses").AppendChild(xmlelem);
				} 
				else
				{
					xmlnode = null;
				}

				xmlnode = xmld.SelectSingleNode("//SecurityClass[@Name='FileIOPermission']");	
				
				if(xmlnode == null)
				{

					xmlelem = xmld.CreateElement("SecurityClass");
					xmlatt = xmld.CreateAttribute("Name");
					xmlatt.Value = "FileIOPermission";
					xmlelem.Attributes.Append(xmlatt);

					xmlatt = xmld.CreateAttribute("Description");
					xmlatt.Value = "System.Security.Permissions.FileIOPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
					xmlelem.Attributes.Append(xmlatt);
					xmld.SelectSingleNode("//SecurityClasses").AppendChild(xmlelem);
				} 
				else
				{
					xmlnode = null;
				}

				xmlnode = xmld.SelectSingleNode("//SecurityClass[@Name='SharePointPermission']");	
				
				if(xmlnode == null)
				{

					xmlelem = xmld.CreateElement("SecurityClass");
					xmlatt = xmld.CreateAttribute("Name");
					xmlatt.Value = "SharePointPermission";
					xmlelem.Attributes.Append(xmlatt);

					xmlatt = xmld.CreateAttribute("Description");
					xmlatt.Value = "Microsoft.SharePoint.Security.SharePointPermission, Microsoft.SharePoint.Security, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c";
					xmlelem.Attributes.Append(xmlatt);
					xmld.SelectSingleNode("//SecurityClasses").AppendChild(xmlelem);
				} 
				else
				{
					xmlnode = null;
				}

				// Each permission is added only when SPRestricted holds no IPermission of that class,
				// so repeated installs add no duplicates.
				xmlnode = xmld.SelectSingleNode("//NamedPermissionSets/PermissionSet[@Name='SPRestricted']/IPermission[@class='SqlClientPermission']");	
				
				if(xmlnode == null)
				{

					xmlelem = xmld.CreateElement("IPermission");
					xmlatt = xmld.CreateAttribute("class");
					xmlatt.Value = "SqlClientPermission";
					xmlelem.Attributes.Append(xmlatt);

					xmlatt = xmld.CreateAttribute("version");
					xmlatt.Value = "1";
					xmlelem.Attributes.Append(xmlatt);

					xmlatt = xmld.CreateAttribute("Unrestricted");
					xmlatt.Value = "True";
					xmlelem.Attributes.Append(xmlatt);

					// SelectSingleNode returns null when the file has no SPRestricted set, and the
					// resulting exception is caught below, so Install then falls back to
					// uninstalling the package.
					xmld.SelectSingleNode("//NamedPermissionSets/PermissionSet[@Name='SPRestricted']").AppendChild(xmlelem);
				} 
				else
				{
					xmlnode = null;
				}

				xmlnode = xmld.SelectSingleNode("//NamedPermissionSets/PermissionSet[@Name='SPRestricted']/IPermission[@class='SharePointPermission']");	
				
				if(xmlnode == null)
				{

					xmlelem = xmld.CreateElement("IPermission");
					xmlatt = xmld.CreateAttribute("class");
					xmlatt.Value = "SharePointPermission";
					xmlelem.Attributes.Append(xmlatt);

					xmlatt = xmld.CreateAttribute("version");
					xmlatt.Value = "1";
					xmlelem.Attributes.Append(xmlatt);

					xmlatt = xmld.CreateAttribute("ObjectModel");
					xmlatt.Value = "True";
					xmlelem.Attributes.Append(xmlatt);

					xmld.SelectSingleNode("//NamedPermissionSets/PermissionSet[@Name='SPRestricted']").AppendChild(xmlelem);
				} 
				else
				{
					xmlnode = null;
				}

				xmlnode = xmld.SelectSingleNode("//NamedPermissionSets/PermissionSet[@Name='SPRestricted']/IPermission[@class='FileIOPermission']");	
				
				if(xmlnode == null)
				{

					xmlelem = xmld.CreateElement("IPermission");
					xmlatt = xmld.CreateAttribute("class");
					xmlatt.Value = "FileIOPermission";
					xmlelem.Attributes.Append(xmlatt);

					xmlatt = xmld.CreateAttribute("version");
					xmlatt.Value = "1";
					xmlelem.Attributes.Append(xmlatt);

					// Only what the web parts read: crawlconfig.xml in the system directory, which
					// they find through Environment.SystemDirectory.
					xmlatt = xmld.CreateAttribute("Read");
					xmlatt.Value = System.Environment.SystemDirectory + "\\crawlconfig.xml";
					xmlelem.Attributes.Append(xmlatt);

					xmlatt = xmld.CreateAttribute("PathDiscovery");
					xmlatt.Value = System.Environment.SystemDirectory;
					xmlelem.Attributes.Append(xmlatt);

					xmld.SelectSingleNode("//NamedPermissionSets/PermissionSet[@Name='SPRestricted']").AppendChild(xmlelem);
				} 
				else
				{
					xmlnode = null;
				}
			
				//save will popup a "Access to the path 'wss_minimaltrust.config' is denied" unless app is run in administrator mode.
				xmld.Save(progFiles + "\\Common Files\\Microsoft Shared\\web server extensions\\12\\CONFIG\\wss_minimaltrust.config");

				// Pages are copied only after the config is saved, so a save failure leaves the
				// layouts folder untouched.
				CopyFiles(targetDir + "ConfigPages", progFiles + "\\Common Files\\Microsoft Shared\\web server extensions\\12\\TEMPLATE\\LAYOUTS" );
				return true;
			}

			catch(Exception any)
			{
				// Written to the install log; no message box, so an unattended install does not wait.
				Context.LogMessage(any.ToString());
				return false;
			}

		}
		/// <summary>
		/// The folder holding the server's config. ProgramFiles points to the folder matching the
		/// bitness of this process, so a 32-bit installer on a 64-bit machine would find the x86
		/// folder; ProgramW6432, set on 64-bit Windows, names the right one.
		/// </summary>
		private static string ProgramFilesFolder()
		{
			return System.Environment.GetEnvironmentVariable("ProgramW6432") ?? System.Environment.GetEnvironmentVariable("ProgramFiles");
		}
		/// <summary>
		/// Copies a folder tree recursively, overwriting existing files; a missing source folder is
		/// silently skipped, though the target folder is still created first.
		/// </summary>
		private void CopyFiles(string varFromDirectory, string varToDirectory)
		{
			Directory.CreateDirectory(varToDirectory);
			if(!Directory.Exists(varFromDirectory)) return;

			string[] directories = Directory.GetDirectories(varFromDirectory);
			if(directories.Length > 0)
			{
				foreach(string d in directories)
				{
					// The substring keeps the leading separator, so for d = "C:\a\ConfigPages\img"
					// the target becomes varToDirectory + "\img".
					CopyFiles(d, varToDirectory + d.Substring(d.LastIndexOf(Path.DirectorySeparatorChar)));
				}
			}
			string[] files = Directory.GetFiles(varFromDirectory);
			if(files.Length > 0)
			{
				foreach(string f in files)
				{
					File.Copy( f, varToDirectory + f.Substring(f.LastIndexOf(Path.DirectorySeparatorChar)), true );
				}
			}
		}
		#endregion InstallCrawlNetWebPart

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

		#region dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#endregion InstallWebPart Class
    
	}

}

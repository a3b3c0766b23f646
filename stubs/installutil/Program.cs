// Stand-in for the Windows installer host that runs custom actions; not the product itself.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using System.Text.RegularExpressions;

namespace InstallUtil
{
    /// <summary>
    /// InstallUtil.exe [/u] /name=value ... Assembly.dll: creates each public installer class of the
    /// assembly that is marked RunInstaller(true), gives it the name=value pairs as they are in its
    /// Context.Parameters, and calls Install, or Uninstall with /u.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            bool uninstall = false;
            string assemblyPath = null;
            InstallContext context = new InstallContext();
            foreach (string arg in args)
            {
                Match parameter = Regex.Match(arg, "^/(\\w+)=(.*)$", RegexOptions.Singleline);
                if (arg == "/u")
                {
                    uninstall = true;
                }
                else if (parameter.Success)
                {
                    context.Parameters[parameter.Groups[1].Value] = parameter.Groups[2].Value;
                }
                else
                {
                    assemblyPath = arg;
                }
            }
            if (assemblyPath == null)
            {
                Console.Error.WriteLine("usage: InstallUtil.exe [/u] /name=value ... Assembly.dll");
                return 1;
            }

            try
            {
                foreach (Type type in Assembly.LoadFrom(assemblyPath).GetExportedTypes())
                {
                    RunInstallerAttribute runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                    if (!typeof(Installer).IsAssignableFrom(type) || runInstaller == null || !runInstaller.RunInstaller)
                    {
                        continue;
                    }
                    Installer installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = context;
                    if (uninstall)
                    {
                        installer.Uninstall(new Hashtable());
                    }
                    else
                    {
                        installer.Install(new Hashtable());
                    }
                    Console.WriteLine("{0}: {1} done.", type.FullName, uninstall ? "Uninstall" : "Install");
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
            return 0;
        }
    }
}

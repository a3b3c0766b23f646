// Stand-in for STSADM.EXE, the SharePoint host's administration tool; not the product itself. It
// keeps the web part packs it is given in the folder wppacks beside itself.
using System;
using System.IO;

namespace STSADM
{
    /// <summary>
    /// STSADM.EXE -o addwppack -filename file | STSADM.EXE -o deletewppack -name name
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            string operation = null, filename = null, name = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "-o":
                        operation = args[i + 1].ToLowerInvariant();
                        break;
                    case "-filename":
                        filename = args[i + 1];
                        break;
                    case "-name":
                        name = args[i + 1];
                        break;
                }
            }

            string packs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wppacks");
            if (operation == "addwppack" && filename != null)
            {
                if (!File.Exists(filename))
                {
                    Console.Error.WriteLine("The file {0} does not exist.", filename);
                    return 1;
                }
                // A Windows path names the file after its last backslash.
                string packName = filename.Substring(filename.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                Directory.CreateDirectory(packs);
                File.Copy(filename, Path.Combine(packs, packName), true);
                Console.WriteLine("Web part pack {0} added.", packName);
            }
            else if (operation == "deletewppack" && name != null)
            {
                if (!File.Exists(Path.Combine(packs, name)))
                {
                    Console.Error.WriteLine("The web part pack {0} is not installed.", name);
                    return 1;
                }
                File.Delete(Path.Combine(packs, name));
                Console.WriteLine("Web part pack {0} deleted.", name);
            }
            else
            {
                Console.Error.WriteLine("usage: STSADM.EXE -o addwppack -filename file | -o deletewppack -name name");
                return 1;
            }
            Console.WriteLine("Operation completed successfully.");
            return 0;
        }
    }
}

using System;
using System.IO;
using Xunit;

// The tests share the machine's one crawlconfig.xml and the running host: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrawlTests
{
    /// <summary>
    /// What start.sh set up: the install package and the SharePoint root it installed into.
    /// </summary>
    public static class Host
    {
        public static readonly string Home = Environment.GetEnvironmentVariable("CRAWL_HOME") ?? "/tmp/crawlhost";

        /// <summary>
        /// A new folder holding the install package as start.sh made it.
        /// </summary>
        public static string FreshPackage()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            foreach (string name in new string[] { "CrawlConfigDB.dat", "STSADM.EXE", "crawlwebpart.cab" })
            {
                File.Copy(Path.Combine(Home, "package", name), Path.Combine(folder, name));
            }
            Copy(Path.Combine(Home, "package", "ConfigPages"), Path.Combine(folder, "ConfigPages"));
            return folder;
        }

        /// <summary>
        /// A new copy of the SharePoint root as the stand-in ships it, for ProgramFiles.
        /// </summary>
        public static string FreshProgramFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProgramFiles"), folder);
            return folder;
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }
    }
}

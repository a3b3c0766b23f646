/*
 * Runs the two installer custom actions in-process, as the host would call them, and checks what
 * they leave on disk, in the shared config and in the database. Create builds each installer with
 * an InstallContext holding targetdir and any extra key/value parameters. The InstallCrawlDB tests
 * save and restore the system crawlconfig.xml around each run, because the install rewrites that
 * shared file. The InstallWebPart tests point the ProgramFiles variables at a scratch folder, then
 * read the trust config, its .bak copy and the LAYOUTS pages under it.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using CrawlSetting;
using InstallDB;
using Xunit;

namespace CrawlTests
{
    /// <summary>
    /// The two custom actions, called as the installer host calls them.
    /// </summary>
    public class InstallerTests
    {
        private static readonly string ConfigFile = Environment.SystemDirectory + "\\crawlconfig.xml";
        private static readonly string TrustFile = "\\Common Files\\Microsoft Shared\\web server extensions\\12\\CONFIG\\wss_minimaltrust.config";

        /// <summary>
        /// Parameters come in name/value pairs, so ("dbname", "X", "server", "Y") sets two entries;
        /// an odd count would index past the end of the array. The package folder is passed as
        /// targetdir with a trailing slash added.
        /// </summary>
        private static T Create<T>(string package, params string[] parameters) where T : Installer, new()
        {
            T installer = new T();
            installer.Context = new InstallContext();
            installer.Context.Parameters["targetdir"] = package + "/";
            for (int i = 0; i < parameters.Length; i += 2)
            {
                installer.Context.Parameters[parameters[i]] = parameters[i + 1];
            }
            return installer;
        }

        [Fact]
        public void InstallCrawlDB_RestoresDatabaseAndWritesConfig()
        {
            string package = Host.FreshPackage();
            // Read before the install so the finally block can put back what other tests and the
            // web pages depend on.
            string startConfig = File.ReadAllText(ConfigFile);
            try
            {
                // The database name and password hold a quote, a bracket, an ampersand and a
                // backslash so that both the XML and the connection-string escaping are exercised.
                Create<InstallCrawlDB>(package, "dbname", "Crawl'Test]DB", "server", "127.0.0.1", "user", "sa", "pwd", "p&w\"d\\").Install(new Hashtable());

                // Inside the XML attribute, ' becomes &apos;, " becomes &quot; and & becomes
                // &amp;; the backslash and ] stay as typed.
                Assert.Contains("database=&quot;Crawl&apos;Test]DB&quot;;user id=sa;password=&apos;p&amp;w&quot;d\\&apos;;", File.ReadAllText(ConfigFile));
                string connection = Utility.GetParameterString(Environment.SystemDirectory, "//server[@type=\"dest\"]", "cnnstring");
                // Once read back, the database value, which holds a single quote, is wrapped in
                // double quotes, and the password, which holds a double quote, is wrapped in
                // single quotes. The pooling settings are appended after them.
                Assert.Equal("server=127.0.0.1;database=\"Crawl'Test]DB\";user id=sa;password='p&w\"d\\';Pooling=true;Max Pool Size=500;", connection);
                using (SqlConnection database = new SqlConnection(connection))
                {
                    database.Open();
                    // The restored database must already have these three tables, each with no
                    // rows.
                    foreach (string table in new string[] { "Config", "CrawlTask", "links" })
                    {
                        Assert.Equal(0L, new SqlCommand("select count(*) from " + table, database).ExecuteScalar());
                    }
                }
                // The SQL script the install generates in the package folder must be gone once it
                // succeeds.
                Assert.False(File.Exists(Path.Combine(package, "crawldbinst.sql")));
            }
            finally
            {
                File.WriteAllText(ConfigFile, startConfig);
            }
        }

        [Fact]
        public void InstallCrawlDB_FailsWhenTheRestoreFails()
        {
            string package = Host.FreshPackage();
            // With the backup file removed, the restore has nothing to read, so the install must
            // fail.
            File.Delete(Path.Combine(package, "CrawlConfigDB.dat"));
            string startConfig = File.ReadAllText(ConfigFile);
            try
            {
                Assert.Throws<InstallException>(() => Create<InstallCrawlDB>(package, "dbname", "CrawlFailDB", "server", "127.0.0.1", "user", "sa", "pwd", "crawl").Install(new Hashtable()));

                // Even when it fails, the install must not leave its script behind.
                Assert.False(File.Exists(Path.Combine(package, "crawldbinst.sql")));
            }
            finally
            {
                File.WriteAllText(ConfigFile, startConfig);
            }
        }

        [Fact]
        public void InstallCrawlDB_UninstallRemovesLeftoverScript()
        {
            string package = Host.FreshPackage();
            File.WriteAllText(Path.Combine(package, "crawldbinst.sql"), "use master");

            // Uninstall needs only targetdir to find and delete the script.
            Create<InstallCrawlDB>(package).Uninstall(new Hashtable());

            Assert.False(File.Exists(Path.Combine(package, "crawldbinst.sql")));
        }

        [Fact]
        public void InstallWebPart_AddsPackTrustAndPagesOnce()
        {
            string package = Host.FreshPackage();
            string programFiles = Host.FreshProgramFiles();
            // A 32-bit installer on 64-bit Windows: ProgramFiles is the x86 folder.
            Environment.SetEnvironmentVariable("ProgramFiles", programFiles + " (x86)");
            // The trust file and the pages are expected under ProgramW6432, the 64-bit folder, not
            // under the " (x86)" path.
            Environment.SetEnvironmentVariable("ProgramW6432", programFiles);
            XmlDocument original = new XmlDocument();
            original.Load(programFiles + TrustFile);

            try
            {
                Create<InstallWebPart.InstallWebPart>(package).Install(new Hashtable());
                // A second install must not add the trust entries again or overwrite the .bak
                // copy.
                Create<InstallWebPart.InstallWebPart>(package).Install(new Hashtable());
            }
            finally
            {
                // ProgramW6432 is cleared so later tests, which set only ProgramFiles, resolve to
                // their own folder. ProgramFiles itself is left as set.
                Environment.SetEnvironmentVariable("ProgramW6432", null);
            }

            Assert.True(File.Exists(Path.Combine(package, "wppacks", "crawlwebpart.cab")));
            XmlDocument backup = new XmlDocument();
            backup.Load(programFiles + TrustFile + ".bak");
            // After two installs the backup still equals the file as it was before the first one.
            Assert.Equal(original.OuterXml, backup.OuterXml);
            XmlDocument trust = new XmlDocument();
            trust.Load(programFiles + TrustFile);
            foreach (string name in new string[] { "SqlClientPermission", "FileIOPermission", "SharePointPermission" })
            {
                // Each name appears exactly once, both as a security class and as a permission in
                // the SPRestricted set.
                Assert.Equal(1, trust.SelectNodes("//SecurityClasses/SecurityClass[@Name='" + name + "']").Count);
                Assert.Equal(1, trust.SelectNodes("//PermissionSet[@Name='SPRestricted']/IPermission[@class='" + name + "']").Count);
            }
            XmlElement fileAccess = (XmlElement)trust.SelectSingleNode("//IPermission[@class='FileIOPermission']");
            // Joining the three attributes with "|" checks them together: Read names the config
            // file, PathDiscovery names the system directory, and Unrestricted is absent, which
            // GetAttribute returns as empty.
            Assert.Equal(ConfigFile + "|" + Environment.SystemDirectory + "|", fileAccess.GetAttribute("Read") + "|" + fileAccess.GetAttribute("PathDiscovery") + "|" + fileAccess.GetAttribute("Unrestricted"));
            string layouts = programFiles + "/Common Files/Microsoft Shared/web server extensions/12/TEMPLATE/LAYOUTS/";
            foreach (string page in new string[] { "CrawlConfig.aspx", "CrawlConfigAdd.aspx", "CrawlConfigEdit.aspx", "CrawledLog.aspx" })
            {
                Assert.True(File.Exists(layouts + page), page);
            }
        }

        [Fact]
        public void InstallWebPart_FailureRemovesPackAndRestoresConfig()
        {
            string package = Host.FreshPackage();
            string programFiles = Host.FreshProgramFiles();
            Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
            XmlDocument original = new XmlDocument();
            original.Load(programFiles + TrustFile);
            // A file where the LAYOUTS folder is to be: the install fails after the config is saved.
            Directory.CreateDirectory(programFiles + "/Common Files/Microsoft Shared/web server extensions/12/TEMPLATE");
            File.WriteAllText(programFiles + "/Common Files/Microsoft Shared/web server extensions/12/TEMPLATE/LAYOUTS", "");

            // The failure must surface as an InstallException, not as the raw file-system error.
            Assert.Throws<InstallException>(() => Create<InstallWebPart.InstallWebPart>(package).Install(new Hashtable()));

            Assert.False(File.Exists(Path.Combine(package, "wppacks", "crawlwebpart.cab")));
            XmlDocument trust = new XmlDocument();
            trust.Load(programFiles + TrustFile);
            // The rollback must leave the trust file exactly as it was, not just with the entries
            // removed.
            Assert.Equal(original.OuterXml, trust.OuterXml);
        }

        [Fact]
        public void InstallWebPart_UninstallRemovesPack()
        {
            string package = Host.FreshPackage();
            Environment.SetEnvironmentVariable("ProgramFiles", Host.FreshProgramFiles());
            Create<InstallWebPart.InstallWebPart>(package).Install(new Hashtable());

            // A fresh installer instance does the uninstall, so it cannot rely on state held from
            // the install call.
            Create<InstallWebPart.InstallWebPart>(package).Uninstall(new Hashtable());

            Assert.False(File.Exists(Path.Combine(package, "wppacks", "crawlwebpart.cab")));
        }
    }
}

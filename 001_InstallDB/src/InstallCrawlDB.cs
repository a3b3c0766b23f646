/*
 * Installs a crawl database as a setup custom action, with every setting read from
 * Context.Parameters (targetdir, dbname, server, user, pwd). Install calls InstallDB, which calls
 * CreateSql to write a SQL script into the target directory and crawlconfig.xml into the Windows
 * system directory. InstallDB then runs that script through osql. Any failure on that path is
 * logged and reported as false, after which Install calls Uninstall to remove the script and
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration.Install;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Data.Common;
namespace InstallDB
{
    /// <summary>
    /// RunInstaller(true) lets installutil or a setup project's custom actions find and run this
    /// installer.
    /// </summary>
    [RunInstaller(true)]
    public class InstallCrawlDB : Installer
    {
        /// <summary>
        /// Created by InitializeComponent in the constructor and released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public InstallCrawlDB()
        {
            InitializeComponent();
        }

        //安装
        public override  void  Install(  IDictionary  savedState)
        {
            base.Install(savedState);
            // When InstallDB returns false, Uninstall deletes the script and the install fails, so
            // the installer host reports it and rolls back.
            bool installed = InstallDB();
            //删除掉文件
            if (!installed)
            {
                Uninstall(savedState);
                throw new InstallException("The crawl database could not be installed.");
            }
            // Reached only after a successful InstallDB, which has already deleted the script, so
            // the existence check below normally returns early.
            string sPath, sqlPath;
            sPath = Context.Parameters["targetdir"].ToString();

            // Normalising the trailing backslash means both C:\App and C:\App\ give
            // C:\App\crawldbinst.sql.
            if (!sPath.EndsWith("\\"))
                sPath = sPath + "\\";

            sqlPath = string.Format("{0}crawldbinst.sql", sPath);

            System.IO.FileInfo fi = new System.IO.FileInfo(sqlPath);

            if (!fi.Exists)
            {
                return;
            }
            fi.Delete();
            
        }
        //卸载
        public override  void  Uninstall(  IDictionary  savedState)
        {
            // Besides real uninstalls, this runs after a failed Install; it only removes the
            // script file and leaves the database and crawlconfig.xml in place.
            base.Uninstall(savedState);
            //获取目录
            string sPath = Context.Parameters["targetdir"].ToString();          

            if (!sPath.EndsWith("\\"))
                sPath = sPath + "\\";

            string sqlPath = string.Format("{0}crawldbinst.sql", sPath);

            System.IO.FileInfo fi = new System.IO.FileInfo(sqlPath);
            
            if (!fi.Exists)
            {
                return;
            }
            fi.Delete();
            
        }

        //安装数据库
        private bool InstallDB()
        {
            //编写sql脚本
            try
            {
                // A missing parameter makes ToString throw here or below; the catch turns that
                // into false like any other failure.
                String sPath = Context.Parameters["targetdir"].ToString();
                if (!sPath.EndsWith("\\"))
                    sPath = sPath + "\\";

                String sqlPath = string.Format("{0}crawldbinst.sql", sPath);

                //创建脚本
                CreateSql(sqlPath);

                // CreateSql runs first so the file named by -i exists; its write errors arrive as
                // InstallException and end in the catch below.
                System.Diagnostics.Process sc = new System.Diagnostics.Process();
                sc.StartInfo.FileName =  "osql.exe";
                // Every value goes through QuoteArgument, so a password or path with spaces or
                // quotes stays a single argument; osql.exe is found through the normal executable
                // search path.
                sc.StartInfo.Arguments = string.Format(" -b -U {0} -P {1} -S {2} -i {3}", QuoteArgument(Context.Parameters["user"].ToString()), QuoteArgument(Context.Parameters["pwd"].ToString()), QuoteArgument(Context.Parameters["server"].ToString()), QuoteArgument(sqlPath));
                sc.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;



                sc.Start();
                // osql runs hidden; with -b it exits with a non-zero code after a failed login or
                // a script error, and that fails the install.
                sc.WaitForExit();
                // ExitCode is read before Close because Close releases the process handle, and
                // ExitCode can no longer be read after that.
                int exitCode = sc.ExitCode;
                sc.Close();
                if (exitCode != 0)
                {
                    // Thrown inside the try, so the catch below logs it and the method returns
                    // false.
                    throw new InstallException(string.Format("osql.exe exited with code {0}.", exitCode));
                }

                // Deleted only on success; after a failure the script stays until Install calls
                // Uninstall.
                System.IO.FileInfo fi = new System.IO.FileInfo(sqlPath);
                if (fi.Exists)
                {
                    fi.Delete();
                }

                return true;
            }
            catch( Exception e)
            {
                // Written to the install log; no message box, so an unattended install does not wait.
                Context.LogMessage(e.ToString());
                return false; 
            }


        }

        /// <summary>
        /// Wraps a value in double quotes following Windows command-line parsing, where backslashes
        /// are literal unless they precede a quote.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Backslashes before a quote are doubled and the quote is escaped, e.g. a\"b becomes
            // a\\\"b.
            string escaped = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
            // Trailing backslashes are doubled so they do not escape the closing quote, e.g.
            // C:\dir\ ends up as "C:\dir\\".
            escaped = Regex.Replace(escaped, "(\\\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        //创建脚本
        private void CreateSql(String paths)
        {
            StreamWriter STR;

            string dbName = Context.Parameters["dbname"].ToString();
            string DBPath = Context.Parameters["targetdir"].ToString();
            if (!DBPath.EndsWith("\\"))
                DBPath = DBPath + "\\";

            // Quote doubling and bracket escaping keep the name intact inside SQL, e.g. o'x
            // becomes 'o''x' and a]b becomes [a]]b].
            string dbNameLiteral = dbName.Replace("'", "''");
            string dbNameIdent = "[" + dbName.Replace("]", "]]") + "]";
            string DBPathLiteral = DBPath.Replace("'", "''");

            try
            {

                StringBuilder sb = new StringBuilder();
                // The script drops any database with this name, creates it empty, sets up the
                // DBdisk dump device, and then restores CrawlConfigDB.dat from the target
                // directory over the new database.
                sb.Append("use master \r\n");
                sb.Append("\r\n");
                sb.Append("if exists (select * from sysdatabases where name='" + dbNameLiteral + "') \r\n");
                sb.Append(" BEGIN \r\n");
                sb.Append(" drop database " + dbNameIdent + "\r\n");
                sb.Append(" END\r\n");
                sb.Append("\r\n");
                sb.Append("\r\n");
                // After the drop above this test is true, so the database is created fresh before
                // the restore.
                sb.Append("if not exists (select * from sysdatabases where name='" + dbNameLiteral + "') \r\n");
                sb.Append(" BEGIN \r\n");
                sb.Append(" create database " + dbNameIdent + "\r\n");
                sb.Append(" END\r\n");
                sb.Append("\r\n");
                sb.Append("if exists (select * from sysdevices where name='DBdisk') \r\n");
                sb.Append(" BEGIN \r\n");
                sb.Append(" EXEC sp_dropdevice 'DBdisk' \r\n");
                sb.Append(" END \r\n");
                sb.Append("Else \r\n");
                sb.Append(" BEGIN \r\n");
                sb.Append(" EXEC sp_addumpdevice 'disk','DBdisk', '" + DBPathLiteral + "CrawlConfigDB.dat' \r\n");
                sb.Append(" END \r\n");
                sb.Append("\r\n");
                // WITH REPLACE lets the restore overwrite the database that was just created.
                sb.Append("restore database " + dbNameIdent + " \r\n");
                sb.Append("from disk='" + DBPathLiteral + "CrawlConfigDB.dat'\r\n");
                sb.Append("with replace");

                // StreamWriter(path) overwrites any earlier script and writes UTF-8.
                STR = new StreamWriter(paths);
                STR.Write(sb.ToString());
                STR.Close();



                sb = new StringBuilder();


                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                sb.Append("<root>");
                // Each value is quoted as the connection string rules need (a ; or = in the password
                // puts it in quotes), then the whole is XML-escaped because it sits inside an
                // attribute; a & in the password is written as &amp;.
                StringBuilder cnn = new StringBuilder();
                DbConnectionStringBuilder.AppendKeyValuePair(cnn, "server", Context.Parameters["server"].ToString());
                DbConnectionStringBuilder.AppendKeyValuePair(cnn, "database", dbName);
                DbConnectionStringBuilder.AppendKeyValuePair(cnn, "user id", Context.Parameters["user"].ToString());
                DbConnectionStringBuilder.AppendKeyValuePair(cnn, "password", Context.Parameters["pwd"].ToString());
                // The pooling settings are fixed text appended after escaping, so they need no
                // quoting.
                sb.Append("<server type=\"dest\" " + "cnnstring=\"" + System.Security.SecurityElement.Escape(cnn.ToString()) + ";Pooling=true;Max Pool Size=500;" + "\">");
                sb.Append("</server>");
                sb.Append("</root>");

                // Overwrites any existing crawlconfig.xml in the system directory; the file is not
                // removed by Uninstall.
                STR = new StreamWriter(Environment.SystemDirectory + "\\crawlconfig.xml");
                STR.Write(sb.ToString());
                STR.Close();
            }
            catch (Exception e)
            {
                // The original exception is kept as InnerException, and InstallDB logs it through
                // e.ToString().
                throw new InstallException("The install script or crawlconfig.xml could not be written.", e);
            }
           
            
        }

        /// <summary>
        /// Standard component disposal: the container is released only on explicit disposal and
        /// only once it exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}

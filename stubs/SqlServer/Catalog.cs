// Stand-in for SQL Server, not the product itself: the databases it keeps.
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// An error that goes back to the client as a TDS ERROR token.
    /// </summary>
    public class SqlError : Exception
    {
        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }

        public int Number { get; private set; }
    }

    /// <summary>
    /// The databases: one SQLite file each in the data folder, listed by name in master's
    /// sysdatabases, beside the dump devices of master's sysdevices.
    /// </summary>
    public class Catalog
    {
        private readonly string folder;
        private readonly object changeLock = new object();

        public Catalog(string folder)
        {
            this.folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(this.folder);
            using (SqliteConnection master = Open("master", true))
            {
                Execute(master, "create table if not exists sysdatabases (name nvarchar(128) collate nocase primary key);" +
                    "create table if not exists sysdevices (name nvarchar(128) collate nocase primary key, phyname nvarchar(260));" +
                    "insert or ignore into sysdatabases (name) values ('master')", null, null);
            }
        }

        public bool Exists(string name)
        {
            using (SqliteConnection master = Open("master", false))
            using (SqliteCommand command = Command(master, "select count(*) from sysdatabases where name=@p0", name, null))
            {
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Opens a database's file; each request opens its own, so a dropped or restored database
        /// is never read through an old handle.
        /// </summary>
        public SqliteConnection Open(string name, bool create)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = FileOf(name);
            builder.Mode = create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite;
            builder.Pooling = false;
            SqliteConnection connection = new SqliteConnection(builder.ToString());
            connection.Open();
            return connection;
        }

        public void CreateDatabase(string name)
        {
            lock (changeLock)
            {
                if (Exists(name))
                {
                    throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
                }
                // A new database starts as an empty file here, unlike SQL Server, which copies a
                // new database from model.
                Replace(name, null);
            }
        }

        public void DropDatabase(string name)
        {
            lock (changeLock)
            {
                if (!Exists(name) || string.Equals(name, "master", StringComparison.OrdinalIgnoreCase))
                {
                    throw new SqlError(3701, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.");
                }
                MasterExecute("delete from sysdatabases where name=@p0", name, null);
                // No check is made for sessions still using the database, unlike SQL Server, which
                // refuses to drop a database in use.
                File.Delete(FileOf(name));
            }
        }

        public void AddDumpDevice(string name, string path)
        {
            lock (changeLock)
            {
                try
                {
                    MasterExecute("insert into sysdevices (name, phyname) values (@p0, @p1)", name, path);
                }
                catch (SqliteException)
                {
                    throw new SqlError(15061, "Device with name '" + name + "' already exists.");
                }
            }
        }

        public void DropDevice(string name)
        {
            lock (changeLock)
            {
                if (MasterExecute("delete from sysdevices where name=@p0", name, null) == 0)
                {
                    throw new SqlError(15012, "The device '" + name + "' does not exist. Use sp_helpdevice to show available devices.");
                }
            }
        }

        /// <summary>
        /// Empties the database, making it if it is missing, and runs the backup file's SQL into it.
        /// The path is a Windows path: a backslash separates its folders.
        /// </summary>
        public void Restore(string name, string path)
        {
            // The backup file is read as SQL text and run here, unlike SQL Server, whose RESTORE
            // reads its own backup format.
            string file = path.Replace('\\', '/');
            if (!File.Exists(file))
            {
                throw new SqlError(3201, "Cannot open backup device '" + path + "'. Operating system error 2(The system cannot find the file specified.).");
            }
            lock (changeLock)
            {
                Replace(name, File.ReadAllText(file));
            }
        }

        private string FileOf(string name)
        {
            return Path.Combine(folder, Uri.EscapeDataString(name.ToLowerInvariant()) + ".db");
        }

        private void Replace(string name, string script)
        {
            File.Delete(FileOf(name));
            using (SqliteConnection database = Open(name, true))
            {
                if (script != null)
                {
                    Execute(database, script, null, null);
                }
            }
            MasterExecute("insert or ignore into sysdatabases (name) values (@p0)", name, null);
        }

        private int MasterExecute(string sql, string p0, string p1)
        {
            using (SqliteConnection master = Open("master", false))
            {
                return Execute(master, sql, p0, p1);
            }
        }

        private static int Execute(SqliteConnection connection, string sql, string p0, string p1)
        {
            using (SqliteCommand command = Command(connection, sql, p0, p1))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, string p0, string p1)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.Parameters.AddWithValue("@p0", (object)p0 ?? DBNull.Value);
            command.Parameters.AddWithValue("@p1", (object)p1 ?? DBNull.Value);
            return command;
        }
    }
}

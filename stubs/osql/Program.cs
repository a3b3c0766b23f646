// Stand-in for osql.exe, SQL Server's command-line query tool; not the product itself. It runs a
// script file against a server through System.Data.SqlClient, one batch per GO line.
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace osql
{
    /// <summary>
    /// osql -U user -P password -S server -i file: prints each error message, and exits with 1
    /// when there was one.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.Pooling = false;
            string file = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "-U":
                        builder.UserID = args[i + 1];
                        break;
                    case "-P":
                        builder.Password = args[i + 1];
                        break;
                    case "-S":
                        builder.DataSource = args[i + 1];
                        break;
                    case "-i":
                        file = args[i + 1];
                        break;
                }
            }
            if (file == null || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: osql -U user -P password -S server -i file");
                return 1;
            }

            int exitCode = 0;
            try
            {
                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                    foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        if (batch.Trim().Length == 0)
                        {
                            continue;
                        }
                        try
                        {
                            new SqlCommand(batch, connection).ExecuteNonQuery();
                        }
                        catch (SqlException e)
                        {
                            PrintErrors(e);
                            exitCode = 1;
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                PrintErrors(e);
                exitCode = 1;
            }
            return exitCode;
        }

        private static void PrintErrors(SqlException e)
        {
            foreach (SqlError error in e.Errors)
            {
                Console.WriteLine("Msg {0}, Level {1}, State {2}, Server {3}, Line {4}", error.Number, error.Class, error.State, error.Server, error.LineNumber);
                Console.WriteLine(error.Message);
            }
        }
    }
}

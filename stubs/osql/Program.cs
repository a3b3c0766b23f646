// Stand-in for osql.exe, SQL Server's command-line query tool; not the product itself. It runs a
// script file against a server through System.Data.SqlClient, one batch per GO line.
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace osql
{
    /// <summary>
    /// osql [-b] -U user -P password -S server -i file: prints each error message. It exits with 1
    /// when the login fails, and with -b at the first batch that fails; else with 0.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.Pooling = false;
            string file = null;
            bool abortOnError = false, complete = true;
            for (int i = 0; i < args.Length; i += 2)
            {
                // -b stands alone; every other option is followed by its value.
                if (args[i] == "-b")
                {
                    abortOnError = true;
                    i--;
                    continue;
                }
                complete = i + 1 < args.Length;
                switch (complete ? args[i] : "")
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
            if (file == null || !complete)
            {
                Console.Error.WriteLine("usage: osql [-b] -U user -P password -S server -i file");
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
                            if (abortOnError)
                            {
                                return 1;
                            }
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

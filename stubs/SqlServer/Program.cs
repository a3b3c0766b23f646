// Stand-in for SQL Server, not the product itself: it listens for TDS on a TCP port and hands the
// T-SQL that this project sends to SQLite, one SQLite file per database in a data folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    /// <summary>
    /// SqlServer [--address 127.0.0.1] [--port 1433] [--data folder]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string address = "127.0.0.1";
            int port = 1433;
            string data = "data";
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--address":
                        address = value;
                        break;
                    case "--port":
                        port = int.Parse(value);
                        break;
                    case "--data":
                        data = value;
                        break;
                    default:
                        Console.Error.WriteLine("usage: SqlServer [--address 127.0.0.1] [--port 1433] [--data folder]");
                        return 2;
                }
            }

            Catalog catalog = new Catalog(data);
            TcpListener listener = new TcpListener(IPAddress.Parse(address), port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on {0}:{1}, databases in {2}", address, port, Path.GetFullPath(data));
            while (true)
            {
                TdsSession session = new TdsSession(listener.AcceptTcpClient(), catalog);
                Thread thread = new Thread(session.Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }
}

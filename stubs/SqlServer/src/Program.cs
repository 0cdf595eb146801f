// Stand-in for Microsoft SQL Server, which can't be had on these machines (MariaDB can).
// A small TDS 7.4 server on 127.0.0.1 that Mono's System.Data.SqlClient connects to; each login
// is checked against MariaDB's users and gets its own MariaDB connection, and each batch, RPC
// (sp_executesql, stored procedures) and transaction request runs there after translation of
// the T-SQL MariaDB lacks (Translator.cs). Not a product: only what the platform's SQL needs.
//
//   mono SqlServer.exe [--port 1433] [--mariadb-host 127.0.0.1] [--mariadb-port 3306]
// Settings may also come from the environment: MSSQL_PORT, MARIADB_HOST, MARIADB_PORT.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        public static string MariaDbHost = "127.0.0.1";
        public static int MariaDbPort = 3306;

        private static int Main(string[] args)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("MSSQL_PORT"), out int p) ? p : 1433;
            MariaDbHost = Environment.GetEnvironmentVariable("MARIADB_HOST") ?? MariaDbHost;
            if (int.TryParse(Environment.GetEnvironmentVariable("MARIADB_PORT"), out int mp)) MariaDbPort = mp;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--mariadb-host": MariaDbHost = args[i + 1]; break;
                    case "--mariadb-port": MariaDbPort = int.Parse(args[i + 1]); break;
                    default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
                }
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", MariaDB at " + MariaDbHost + ":" + MariaDbPort);
            int spid = 50;
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var session = new Session(client, Interlocked.Increment(ref spid));
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}

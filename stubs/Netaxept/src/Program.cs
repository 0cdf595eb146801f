// Start of the Netaxept stand-in (see NetaxeptServer.cs):
//   Netaxept.exe [--port 18462] --merchant ID:TOKEN [--merchant ...] [--authorized ID:TRANSACTIONID:AMOUNT:CURRENCY ...]
// AMOUNT is in minor units (10000 = 100.00). --authorized puts in a transaction the way the hosted
// terminal and Process AUTH would have left it.
using System;
using System.IO;
using System.Threading;

namespace Stubs.Netaxept
{
    internal static class Program
    {
        static void Main(string[] args)
        {
            var server = new NetaxeptServer();
            int port = 18462;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string[] v = args[i + 1].Split(':');
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--merchant": server.AddMerchant(v[0], v[1]); break;
                    case "--authorized": server.AddAuthorized(v[0], v[1], long.Parse(v[2]), v[3]); break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            server.Start(port, AppDomain.CurrentDomain.BaseDirectory);
            Console.WriteLine("Netaxept stand-in on https://127.0.0.1:{0}/Netaxept.svc (certificate {1})", server.Port,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "netaxept-standin.cer"));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

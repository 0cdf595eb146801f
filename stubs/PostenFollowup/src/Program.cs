// Start of the Posten/Auriga gateway stand-in (see PostenServer.cs):
//   PostenFollowup.exe [--port 18461] --merchant ID:SECRETWORD [--merchant ...]
//                      [--authorized ID:TRANSACTIONID:CUSTOMERREFNO:AMOUNT:CURRENCY:PAYMENTMETHOD ...]
// AMOUNT is in minor units (10000 = 100.00). --authorized puts in a transaction the way the payment
// page leaves it after the customer's card entry.
using System;
using System.Threading;

namespace Stubs.PostenFollowup
{
    internal static class Program
    {
        static void Main(string[] args)
        {
            var server = new PostenServer();
            int port = 18461;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string[] v = args[i + 1].Split(':');
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--merchant": server.AddMerchant(v[0], v[1]); break;
                    case "--authorized": server.AddAuthorized(v[0], v[1], v[2], long.Parse(v[3]), v[4], v[5]); break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            server.Start(port);
            Console.WriteLine("Posten/Auriga stand-in on http://127.0.0.1:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

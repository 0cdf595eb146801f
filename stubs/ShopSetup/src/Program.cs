// A stand-in for the setup wizard's "Create new eShop" job (002/032 SetupWizardSummary), which is a WinForms
// program: it asks the Fusion server's eShop adapter to create a shop (eShop.System/CreateEshop, with the same
// parameters the wizard sends) and writes the web root's Config/eShopConnection.config for the user the server
// made, as the wizard does. A web root whose connection file already logs on is left as it is.
// Usage: mono ShopSetup.exe <web root> [name=value ...]   (names: the CreateEshop parameters, plus "admin" for the
// Fusion administrator's password)
using System;
using System.Collections.Generic;
using System.IO;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.Stubs.ShopSetup
{
    internal static class Program
    {
        // The messaging transport's threads would keep the process alive, so it ends here explicitly,
        // after stopping the transport: its read thread, blocked on the open connection, could hang the exit.
        private static void Main(string[] args)
        {
            int result = Run(args);
            Transport.Stop(500);
            Environment.Exit(result);
        }

        private static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: ShopSetup.exe <web root> [name=value ...]");
                return 2;
            }
            string configFile = Path.Combine(args[0], "Config", "eShopConnection.config");
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["erp"] = "Business", ["url"] = "http://127.0.0.1/", ["fullname"] = "Evvilix Shop", ["storename"] = "Evvilix Shop",
                ["email"] = "admin@shop.example", ["storeemail"] = "shop@shop.example", ["admin"] = "",
            };
            for (int i = 1; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                if (eq > 0)
                    parameters[args[i].Substring(0, eq)] = args[i].Substring(eq + 1);
            }

            var existing = File.Exists(configFile) ? new ConfigFile<FusionConnectionConfig>(configFile).LoadConfiguration() : null;
            // One client for the whole run: the messaging transport is shared by the process.
            using (var client = new FusionClient("localhost"))
            {
                if (!client.Connect())
                {
                    Console.Error.WriteLine(client.Errors.LatestErrorString);
                    return 1;
                }
                if (existing != null)
                {
                    if (client.Logon(existing.User, existing.PlainTextPassword))
                    {
                        Console.WriteLine("The shop of user " + existing.User + " exists; " + configFile + " kept.");
                        return 0;
                    }
                    Console.WriteLine("The shop's user " + existing.User + " cannot log on (" + client.Errors.LatestErrorString + "); creating a shop.");
                }
                if (!client.Logon("Administrator", parameters["admin"]))
                {
                    Console.Error.WriteLine("Cannot log on to the Fusion server as Administrator: " + client.Errors.LatestErrorString);
                    return 1;
                }
                var body = new MessageBody();
                foreach (var parameter in parameters)
                {
                    if (parameter.Key != "admin")
                        body[parameter.Key] = parameter.Value;
                }
                IMessage response = client.SendRequestMessage(body, "eShop.System", "CreateEshop", 360000);
                if (response == null || response.Head.ErrorCode != 0 || response.Body == null || response.Body["installsuccess"] as string != "true")
                {
                    Console.Error.WriteLine("CreateEshop failed: " + (response == null ? "no answer" : "(" + response.Head.ErrorCode + ") " + response.Head.ErrorMessage));
                    return 1;
                }

                var connection = new FusionConnectionConfig { FusionServer = "localhost", User = (string)response.Body["userid"] };
                connection.PlainTextPassword = (string)response.Body["password"];
                Directory.CreateDirectory(Path.GetDirectoryName(configFile));
                if (!new ConfigFile<FusionConnectionConfig>(configFile).SaveConfiguration(connection))
                {
                    Console.Error.WriteLine("Cannot write " + configFile);
                    return 1;
                }
                Console.WriteLine("Created the shop of user " + connection.User + " (client " + response.Body["client"] + ", repository " + response.Body["repository"] + "); wrote " + configFile);
                return 0;
            }
        }
    }
}

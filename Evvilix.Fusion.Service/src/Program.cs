/*
 * Chooses how the executable runs from its first non-null argument, matched without regard to case
 * once leading dashes, slashes and spaces are trimmed. "restart" stops and restarts the installed
 * service through the service controller. "console" runs the server in this process with an
 * interactive statistics menu. Any other argument, or none, hands control to the service host. An
 * unhandled-exception handler is installed before any branch and writes the message, source and
 * stack trace to the Application event log and to the console. Both the console and service paths
 * start and stop the server through FusionContext.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Evvilix.Fusion.Server;
using Evvilix.Sys.Lib.Messaging;
using System.IO;

namespace Evvilix.Fusion.Service
{
    internal static class Program
    {
        private static void Main(params String[] args)
        {
            // Registered before anything else, so an exception from any branch below, including
            // the argument parsing, is reported.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            if (args != null && args.Length > 0)
            {
                // First throws if every argument is null, because no element matches the
                // predicate. For example "--Console" trims to "Console" and matches the console
                // branch below.
                String mode = args.First(arg => arg != null).TrimStart('-', '/', ' ');
                if (String.Equals(mode, "restart", StringComparison.OrdinalIgnoreCase))
                {
                    _RestartService();
                    // Returning here keeps the process from reaching the service host at the end
                    // of Main.
                    return;
                }

                if (String.Equals(mode, "console", StringComparison.OrdinalIgnoreCase))
                {
                    _StartAsConsole();
                    return;
                }
            }
            
            // make sure the server is running in same dir as when we tested on
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            // Reached only when no recognized mode was given. Run blocks until the service control
            // manager stops every service passed in.
            ServiceBase.Run(new ServiceBase[]
            {
                new FusionService()
            });
        }
        
        /// <summary>
        /// Writes with the service's display name as source, which differs from the dotted source
        /// set in FusionService. It uses event ID 101 and category 1, the same values as the
        /// restart entries.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            var msg = String.Format("Exception: {0}\n{1}\n{2}", ex.Message, ex.Source, ex.StackTrace);
            using (var log = new EventLog("Application"))
            {
                log.Source = "Evvilix Fusion Service";
                log.WriteEntry(msg, EventLogEntryType.Error, 101, 1);
            }

            // Also echoed to standard output, so a console run shows the failure on screen.
            Console.WriteLine(msg);
        }

        #region Console run

        /// <summary>
        /// Runs the server in the foreground until X is pressed, then stops it the same way the
        /// service's OnStop does.
        /// </summary>
        private static void _StartAsConsole()
        {
            try
            {
                // Set before the server starts, so endpoint counts build up from the first
                // request. The E and C menu keys read and reset this table.
                Transport.EnableEndpointStatistics = true; // Track all endpoints
                FusionContext.InitFusionServer();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: {0}\n{1}\n{2}", ex.Message, ex.Source, ex.StackTrace);
                // On a failed start only the messaging transport is shut down, not FusionContext.
                // The prompt afterwards keeps the error on screen until Enter is pressed.
                Transport.Stop(1000);

                Console.Write("Press enter");
                Console.ReadLine();

                return;
            }
            // Reads the file version resource of the running executable, not its assembly version.
            Console.WriteLine("Fusion Server Console v" + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            Console.WriteLine("(C)EXAMPLE SOFTWARE AS");

            // Starting at Enter means the first pass matches no case and goes straight to the
            // prompt. Each later pass handles the key read at the end of the previous one.
            var key = ConsoleKey.Enter;
            do
            {
                Console.WriteLine();

                // Keys with no case here do nothing except reprint the prompt.
                switch (key)
                {
                    case ConsoleKey.S:
                        Console.WriteLine();
                        Console.WriteLine("Total active messages: " + Transport.TotalActiveMessages);
                        Console.WriteLine("Total queued messages: " + Transport.TotalQueuedMessages);
                        Console.WriteLine("Total processed messages: " + Transport.TotalMessagesProcessed);
                        Console.WriteLine("Total same thread processed messages: " + Transport.TotalSameThreadMessagesProcessed);
                        break;
                    case ConsoleKey.T:
                    {
                        Int32 maxThreads, maxIOThreads;
                        Int32 availableThreads, availableIOThreads;

                        ThreadPool.GetMaxThreads(out maxThreads, out maxIOThreads);
                        ThreadPool.GetAvailableThreads(out availableThreads, out availableIOThreads);

                        Console.WriteLine();
                        Console.WriteLine("Messages");
                        Console.WriteLine(" Active:      " + (Transport.TotalActiveMessages).ToString().PadLeft(8));
                        Console.WriteLine(" Queued:      " + (Transport.TotalQueuedMessages).ToString().PadLeft(8));
                        Console.WriteLine(" Total:       " + (Transport.TotalMessagesProcessed).ToString().PadLeft(8));
                        Console.WriteLine(" Same Thread: " + (Transport.TotalSameThreadMessagesProcessed).ToString().PadLeft(8));

                        Console.WriteLine();
                        Console.WriteLine("Threads");
                        // Active threads are derived as max minus available. For example, max 400
                        // with 395 available shows 5 active.
                        Console.WriteLine(" Active:      " + (maxThreads - availableThreads).ToString().PadLeft(8));
                        Console.WriteLine(" Available:   " + availableThreads.ToString().PadLeft(8));
                        Console.WriteLine(" Max:         " + (maxThreads).ToString().PadLeft(8));
                        Console.WriteLine();

                        Console.WriteLine("IO Threads");
                        // The same derivation applies to completion-port threads, using the second
                        // pair of out values.
                        Console.WriteLine(" Active:      " + (maxIOThreads - availableIOThreads).ToString().PadLeft(8));
                        Console.WriteLine(" Available:   " + availableIOThreads.ToString().PadLeft(8));
                        Console.WriteLine(" Max:         " + (maxIOThreads).ToString().PadLeft(8));
                    }
                        break;
                    case ConsoleKey.E:
                        Console.WriteLine();
                        // Max below throws on an empty sequence, so the count check must come
                        // first.
                        if (Transport.EndpointStatistics.Count > 0)
                        {
                            // Column widths come from the longest endpoint name plus 2 and the
                            // widest count plus 1. For example, names "a" and "query" give 7, so
                            // "query:" pads to 7; counts 5 and 120 give 4.
                            Int32 maxEndpointLength = Transport.EndpointStatistics.Keys.Max(x => x.Length) + 2;
                            Int32 maxStatLength = Transport.EndpointStatistics.Values.Max(x => x.ToString().Length) + 1;

                            // Endpoints are listed with the highest count first.
                            foreach (var stat in Transport.EndpointStatistics.OrderByDescending(x => x.Value))
                                Console.WriteLine((stat.Key + ":").PadRight(maxEndpointLength) + " " + stat.Value.ToString().PadLeft(maxStatLength));
                        }
                        else
                            Console.WriteLine("No requests recorded.");
                        break;
                    case ConsoleKey.C:
                        // Only the recorded counts are cleared; tracking stays enabled, so new
                        // requests keep being counted.
                        Transport.EndpointStatistics.Clear();
                        Console.WriteLine();
                        Console.WriteLine("Endpoint cleared.");
                        break;
                }

                Console.Write("\n(S)tats, (T)hreads, (E)ndpoint stats, (C)lear stats, E(X)it > ");
                // ReadKey echoes the pressed key. X ends the loop after this read, without
                // handling any case.
                key = Console.ReadKey().Key;
            } while (key != ConsoleKey.X);


            // Reached only through X, not after the failed-start return above.
            FusionContext.StopFusionServer();
        }
        
        #endregion

        #region Service restart

        /// <summary>
        /// Restarts the installed service by name without running any server code in this process.
        /// Every failure is logged to the Application event log and the remaining steps still run.
        /// </summary>
        private static void _RestartService()
        {
            // Restart the service and when its running record a event log entry
            using (var controller = new ServiceController("Evvilix Fusion Service"))
            {
                // Stop is requested only when the service accepts a stop and is not already
                // stopped. If Stop throws, the error is logged and the wait below still runs.
                if (controller.CanStop && controller.Status != ServiceControllerStatus.Stopped)
                {
                    try
                    {
                        controller.Stop();
                    }
                    catch (Exception e)
                    {
                        // All restart entries use a separate "Restart" source, so they are told
                        // apart from the service's own entries.
                        using (var log = new EventLog("Application"))
                        {
                            log.Source = "Evvilix Fusion Service Restart";
                            log.WriteEntry(e.Message, EventLogEntryType.Error, 101, 1);
                        }
                    }

                }

                try
                {
                    // Waits up to 120 seconds. On timeout WaitForStatus throws, and the catch
                    // below logs the message instead of the "stopped" entry.
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(120));

                    using (var log = new EventLog("Application"))
                    {
                        log.Source = "Evvilix Fusion Service Restart";
                        log.WriteEntry("The service is stopped now.", EventLogEntryType.Information, 101, 1);
                    }
                }
                catch (Exception e)
                {
                    using (var log = new EventLog("Application"))
                    {
                        log.Source = "Evvilix Fusion Service Restart";
                        log.WriteEntry(e.Message, EventLogEntryType.Error, 101, 1);
                    }
                }

                // Start is attempted only when the service is not reported as running. Otherwise
                // an error entry is written, but the wait for Running below still happens.
                if (controller.Status != ServiceControllerStatus.Running)
                {
                    try
                    {
                        controller.Start();
                    }
                    catch (Exception e)
                    {
                        using (var log = new EventLog("Application"))
                        {
                            log.Source = "Evvilix Fusion Service Restart";
                            log.WriteEntry(e.Message, EventLogEntryType.Error, 101, 1);
                        }
                    }
                }
                else
                {
                    using (var log = new EventLog("Application"))
                    {
                        log.Source = "Evvilix Fusion Service Restart";
                        log.WriteEntry("The service is still running.", EventLogEntryType.Error, 101, 1);
                    }
                }

                try
                {
                    // Waits up to another 120 seconds, so a full restart can take up to four
                    // minutes before giving up.
                    controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(120));

                    using (var log = new EventLog("Application"))
                    {
                        log.Source = "Evvilix Fusion Service Restart";
                        log.WriteEntry("The service has been restarted.", EventLogEntryType.Information, 101, 1);
                    }
                }
                catch (Exception e)
                {
                    using (var log = new EventLog("Application"))
                    {
                        log.Source = "Evvilix Fusion Service Restart";
                        log.WriteEntry(e.Message, EventLogEntryType.Error, 101, 1);
                    }
                }
            }
        }
        
        #endregion
    }
}

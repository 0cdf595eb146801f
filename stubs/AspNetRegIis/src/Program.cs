// Stand-in for aspnet_regiis.exe, the .NET Framework tool that registers ASP.NET with IIS, because
// neither exists on Linux. The setup wizard (032 WebServerTools) runs it with -ir (install ASP.NET
// without changing existing applications) and -sn <metabase path> (script maps of one application).
// Here the shops are served by xsp4, which needs no registration: the stand-in checks the
// arguments, says what IIS would have been told and ends with 0, or with 1 for arguments it does
// not know, as the tool does.
using System;

namespace AspNetRegIis
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "-ir")
            {
                Console.WriteLine("ASP.NET is registered (xsp4 serves the shops; nothing to change).");
                return 0;
            }
            if (args.Length == 2 && args[0] == "-sn")
            {
                Console.WriteLine("Script maps of {0} are registered (xsp4 serves the shops; nothing to change).", args[1]);
                return 0;
            }
            Console.Error.WriteLine("aspnet_regiis: unknown arguments: " + string.Join(" ", args));
            return 1;
        }
    }
}

// Makes Debian's xsp4 (mono-xsp4 4.2) start under Mono 6.8: writes a copy of xsp4.exe whose references to
// Mono.Security.Protocol.Tls point at this assembly (src/Tls.cs) instead, whose application host first makes the
// host object that Mono's System.Web lacks under xsp4 (src/Hosting.cs), whose listener stays in xsp4's own domain
// (so that an application restart ends no process), and puts that copy and this assembly in a private GAC. Run xsp4
// with MONO_GAC_PREFIX=<that folder> so both the server and the web application's domain load the copy (the script
// ./xsp4 beside this file does it).
// Usage: mono Xsp4Fix.exe <gac prefix folder> [<xsp4.exe>]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Xsp4Fix
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string prefix = Path.GetFullPath(args[0]);
            string source = args.Length > 1 ? args[1] : "/usr/lib/mono/4.5/xsp4.exe";

            AssemblyName self = typeof(Program).Assembly.GetName();
            var shim = new AssemblyNameReference(self.Name, self.Version) { PublicKeyToken = self.GetPublicKeyToken() };

            using (ModuleDefinition module = ModuleDefinition.ReadModule(source))
            {
                module.AssemblyReferences.Add(shim);
                foreach (TypeReference type in module.GetTypeReferences().Where(t => t.Namespace == "Mono.Security.Protocol.Tls"))
                    type.Scope = shim;
                // The application host (made in the web application's domain) first calls Hosting.Start (src/Hosting.cs).
                MethodDefinition ctor = module.GetType("Mono.WebServer.XSPApplicationHost").Methods.Single(m => m.IsConstructor && !m.IsStatic);
                ctor.Body.GetILProcessor().InsertBefore(ctor.Body.Instructions[0],
                    Instruction.Create(OpCodes.Call, module.ImportReference(typeof(Hosting).GetMethod(nameof(Hosting.Start)))));
                // With one application xsp4 moves its listener into the application's domain, so that unloading it
                // (HttpRuntime.UnloadAppDomain, a changed web.config) ends the process. Taken as "no single
                // application", the listener stays in xsp4's domain and the next request starts the application anew.
                MethodDefinition main = module.GetType("Mono.WebServer.XSP.Server").Methods.Single(m => m.Name == "DebugMain" && m.Parameters.Count == 4);
                Instruction single = main.Body.Instructions.Single(i => i.Operand is MethodReference m && m.Name == "GetSingleApp");
                main.Body.GetILProcessor().InsertAfter(single, Instruction.Create(OpCodes.Ldnull));
                main.Body.GetILProcessor().InsertAfter(single, Instruction.Create(OpCodes.Pop));

                AssemblyNameDefinition name = module.Assembly.Name;
                Replace(Path.Combine(GacFolder(prefix, name.Name, name.Version, name.PublicKeyToken), "xsp4.exe"), module.Write);
            }

            Replace(Path.Combine(GacFolder(prefix, self.Name, self.Version, self.GetPublicKeyToken()), self.Name + ".dll"),
                temp => File.Copy(typeof(Program).Assembly.Location, temp, true));
            return 0;
        }

        /// <summary>Writes a new file beside the old one, then renames it: running servers keep the old file they map.</summary>
        private static void Replace(string path, Action<string> write)
        {
            write(path + ".new");
            File.Delete(path);
            File.Move(path + ".new", path);
        }

        private static string GacFolder(string prefix, string name, Version version, byte[] token)
        {
            string folder = Path.Combine(prefix, "lib", "mono", "gac", name,
                version + "__" + string.Concat(token.Select(b => b.ToString("x2"))));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

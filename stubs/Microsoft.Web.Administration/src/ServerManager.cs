// Stand-in for Microsoft.Web.Administration (the IIS 7+ administration API), because neither the
// package nor IIS can be had here. It holds only the members the setup wizard (032 WebServerTools)
// calls. Sites, applications, virtual directories and application pools are kept in an XML file
// shaped like IIS's applicationHost.config: the path in IIS_APPLICATIONHOST_CONFIG, else
// ~/.config/iis/applicationHost.config. A missing file starts as a fresh IIS does: one
// "Default Web Site" (id 1, *:80:) in DefaultAppPool, rooted at wwwroot beside the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode
    {
        Integrated,
        Classic
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem,
        LocalService,
        NetworkService,
        SpecificUser,
        ApplicationPoolIdentity
    }

    public class ServerManager : IDisposable
    {
        public const string DefaultAppPool = "DefaultAppPool";

        public ServerManager()
        {
            Sites = new SiteCollection();
            ApplicationPools = new ApplicationPoolCollection();
            if (File.Exists(ConfigPath))
            {
                Load(XDocument.Load(ConfigPath));
            }
            else
            {
                ApplicationPools.Add(DefaultAppPool).AutoStart = true;
                Sites.Add("Default Web Site", Path.Combine(Path.GetDirectoryName(ConfigPath), "wwwroot"), 80).ServerAutoStart = true;
            }
        }

        public static string ConfigPath
        {
            get
            {
                return Environment.GetEnvironmentVariable("IIS_APPLICATIONHOST_CONFIG")
                       ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "iis", "applicationHost.config");
            }
        }

        public SiteCollection Sites { get; private set; }

        public ApplicationPoolCollection ApplicationPools { get; private set; }

        public void CommitChanges()
        {
            var host = new XElement("system.applicationHost",
                new XElement("applicationPools", ApplicationPools.Select(p => new XElement("add",
                    new XAttribute("name", p.Name),
                    new XAttribute("autoStart", p.AutoStart),
                    new XAttribute("managedPipelineMode", p.ManagedPipelineMode),
                    new XAttribute("managedRuntimeVersion", p.ManagedRuntimeVersion ?? ""),
                    new XElement("processModel",
                        new XAttribute("identityType", p.ProcessModel.IdentityType),
                        new XAttribute("idleTimeout", p.ProcessModel.IdleTimeout)),
                    new XElement("recycling", new XElement("periodicRestart",
                        new XAttribute("time", p.Recycling.PeriodicRestart.Time)))))),
                new XElement("sites", Sites.Select(s => new XElement("site",
                    new XAttribute("name", s.Name),
                    new XAttribute("id", s.Id),
                    new XAttribute("serverAutoStart", s.ServerAutoStart),
                    new XElement("applicationDefaults", new XAttribute("applicationPool", s.ApplicationDefaults.ApplicationPoolName ?? "")),
                    new XElement("bindings", s.Bindings.Select(b => new XElement("binding",
                        new XAttribute("protocol", b.Protocol),
                        new XAttribute("bindingInformation", b.BindingInformation)))),
                    s.Applications.Select(a => new XElement("application",
                        new XAttribute("path", a.Path),
                        new XAttribute("applicationPool", a.ApplicationPoolName ?? ""),
                        a.VirtualDirectories.Select(v => new XElement("virtualDirectory",
                            new XAttribute("path", v.Path),
                            new XAttribute("physicalPath", v.PhysicalPath ?? ""))))))))
            );
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            new XDocument(new XElement("configuration", host)).Save(ConfigPath);
        }

        private void Load(XDocument doc)
        {
            XElement host = doc.Root.Element("system.applicationHost");
            foreach (XElement p in host.Element("applicationPools").Elements("add"))
            {
                ApplicationPool pool = ApplicationPools.Add((string)p.Attribute("name"));
                pool.AutoStart = (bool)p.Attribute("autoStart");
                pool.ManagedPipelineMode = (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), (string)p.Attribute("managedPipelineMode"));
                pool.ManagedRuntimeVersion = (string)p.Attribute("managedRuntimeVersion");
                pool.ProcessModel.IdentityType = (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), (string)p.Element("processModel").Attribute("identityType"));
                pool.ProcessModel.IdleTimeout = (TimeSpan)p.Element("processModel").Attribute("idleTimeout");
                pool.Recycling.PeriodicRestart.Time = (TimeSpan)p.Element("recycling").Element("periodicRestart").Attribute("time");
            }
            foreach (XElement s in host.Element("sites").Elements("site"))
            {
                var site = new Site { Name = (string)s.Attribute("name"), Id = (long)s.Attribute("id"), ServerAutoStart = (bool)s.Attribute("serverAutoStart") };
                site.ApplicationDefaults.ApplicationPoolName = (string)s.Element("applicationDefaults").Attribute("applicationPool");
                foreach (XElement b in s.Element("bindings").Elements("binding"))
                {
                    site.Bindings.Add((string)b.Attribute("bindingInformation"), (string)b.Attribute("protocol"));
                }
                foreach (XElement a in s.Elements("application"))
                {
                    var app = new Application { Path = (string)a.Attribute("path"), ApplicationPoolName = (string)a.Attribute("applicationPool") };
                    foreach (XElement v in a.Elements("virtualDirectory"))
                    {
                        app.VirtualDirectories.Add((string)v.Attribute("path"), (string)v.Attribute("physicalPath"));
                    }
                    site.Applications.Items.Add(app);
                }
                Sites.Items.Add(site);
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Base of the collections: enumerable, items kept in a list.
    /// </summary>
    public abstract class ElementCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();

        public int Count
        {
            get { return Items.Count; }
        }

        public void Clear()
        {
            Items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SiteCollection : ElementCollection<Site>
    {
        /// <summary>
        /// Adds a site with the next free id, an http binding on all addresses at the port and a
        /// root application whose root virtual directory is the physical path.
        /// </summary>
        public Site Add(string name, string physicalPath, int port)
        {
            if (Items.Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("A site with the name '" + name + "' already exists.");
            }
            var site = new Site { Name = name, Id = Items.Count == 0 ? 1 : Items.Max(s => s.Id) + 1 };
            site.ApplicationDefaults.ApplicationPoolName = ServerManager.DefaultAppPool;
            site.Bindings.Add("*:" + port + ":", "http");
            site.Applications.Add("/", physicalPath);
            Items.Add(site);
            return site;
        }
    }

    public class Site
    {
        public Site()
        {
            Bindings = new BindingCollection();
            Applications = new ApplicationCollection(this);
            ApplicationDefaults = new ApplicationDefaults();
        }

        public string Name { get; set; }
        public long Id { get; set; }
        /// <summary>
        /// This is false unless set, in this stub. IIS gives a new site serverAutoStart true.
        /// </summary>
        public bool ServerAutoStart { get; set; }
        public BindingCollection Bindings { get; private set; }
        public ApplicationCollection Applications { get; private set; }
        public ApplicationDefaults ApplicationDefaults { get; private set; }
    }

    public class ApplicationDefaults
    {
        public string ApplicationPoolName { get; set; }
    }

    public class BindingCollection : ElementCollection<Binding>
    {
        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            var binding = new Binding { BindingInformation = bindingInformation, Protocol = bindingProtocol };
            Items.Add(binding);
            return binding;
        }
    }

    public class Binding
    {
        /// <summary>
        /// "address:port:host", e.g. "*:80:shop.example".
        /// </summary>
        public string BindingInformation { get; set; }
        public string Protocol { get; set; }

        public bool IsIPPortHostBinding
        {
            get
            {
                return (string.Equals(Protocol, "http", StringComparison.OrdinalIgnoreCase) || string.Equals(Protocol, "https", StringComparison.OrdinalIgnoreCase))
                       && BindingInformation != null && BindingInformation.Split(':').Length == 3;
            }
        }

        public override string ToString()
        {
            return BindingInformation;
        }
    }

    public class ApplicationCollection : ElementCollection<Application>
    {
        private readonly Site m_Site;

        internal ApplicationCollection(Site site)
        {
            m_Site = site;
        }

        public Application this[string path]
        {
            get { return Items.FirstOrDefault(a => string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase)); }
        }

        public Application Add(string path, string physicalPath)
        {
            if (this[path] != null)
            {
                throw new ArgumentException("An application with the path '" + path + "' already exists.");
            }
            var app = new Application { Path = path, ApplicationPoolName = m_Site.ApplicationDefaults.ApplicationPoolName };
            app.VirtualDirectories.Add("/", physicalPath);
            Items.Add(app);
            return app;
        }
    }

    public class Application
    {
        public Application()
        {
            VirtualDirectories = new VirtualDirectoryCollection();
        }

        public string Path { get; set; }
        public string ApplicationPoolName { get; set; }
        public VirtualDirectoryCollection VirtualDirectories { get; private set; }
    }

    public class VirtualDirectoryCollection : ElementCollection<VirtualDirectory>
    {
        public VirtualDirectory this[string path]
        {
            get { return Items.FirstOrDefault(v => string.Equals(v.Path, path, StringComparison.OrdinalIgnoreCase)); }
        }

        public VirtualDirectory Add(string path, string physicalPath)
        {
            var vdir = new VirtualDirectory { Path = path, PhysicalPath = physicalPath };
            Items.Add(vdir);
            return vdir;
        }
    }

    public class VirtualDirectory
    {
        public string Path { get; set; }
        public string PhysicalPath { get; set; }
    }

    public class ApplicationPoolCollection : ElementCollection<ApplicationPool>
    {
        public ApplicationPool Add(string name)
        {
            var pool = new ApplicationPool { Name = name };
            Items.Add(pool);
            return pool;
        }
    }

    public class ApplicationPool
    {
        /// <summary>
        /// A new pool here has AutoStart false, LocalSystem identity, a zero idle timeout and a
        /// zero periodic restart time, the C# defaults. IIS gives a new pool autoStart true,
        /// ApplicationPoolIdentity, a 20-minute idle timeout and a 29-hour periodic restart.
        /// </summary>
        public ApplicationPool()
        {
            ManagedRuntimeVersion = "v4.0";
            ProcessModel = new ApplicationPoolProcessModel();
            Recycling = new ApplicationPoolRecycling();
        }

        public string Name { get; set; }
        public bool AutoStart { get; set; }
        public ManagedPipelineMode ManagedPipelineMode { get; set; }
        public string ManagedRuntimeVersion { get; set; }
        public ApplicationPoolProcessModel ProcessModel { get; private set; }
        public ApplicationPoolRecycling Recycling { get; private set; }
    }

    public class ApplicationPoolProcessModel
    {
        public ProcessModelIdentityType IdentityType { get; set; }
        public TimeSpan IdleTimeout { get; set; }
    }

    public class ApplicationPoolRecycling
    {
        public ApplicationPoolRecycling()
        {
            PeriodicRestart = new ApplicationPoolPeriodicRestart();
        }

        public ApplicationPoolPeriodicRestart PeriodicRestart { get; private set; }
    }

    public class ApplicationPoolPeriodicRestart
    {
        public TimeSpan Time { get; set; }
    }
}

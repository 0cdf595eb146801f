/*
 * Keeps one Fusion server connection for an eShop web application. It loads connection settings
 * from a config file under the application base folder, logs on, fetches the shop configuration
 * and finds the configured site that matches the current HTTP request. ConnectAndAuthenticate is
 * the entry point: a new session marks the configuration expired, and the parameterless overload
 * refetches it through GetConfigurationFromFusion, which also drops the cached site. A ten-minute
 * timer and pushed ConfigurationChanged messages drive the same paths in the background.
 * eShopSession wraps a client for one web user and sends logon and administrator configuration
 * requests through it.
 */
using System;
using System.IO;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;
using Evvilix.Sys.Lib.Convert;
using System.Text.RegularExpressions;
using System.Web;
using System.Timers;

namespace Evvilix.eShop.Lib
{
    /// <summary>
    /// Handle eShop Web connection and eShop context.
    /// </summary>
    public class eShopClient : FusionClient
    {
        /// <summary>
        /// Timeout value for getting and setting configuration.
        /// </summary>
        public const int TimeoutSendReceiveConfiguration = 100000;

        #region Member Variables and "Constructor"

        /// <summary>
        /// Full path of eShopConnection.config in the Config folder of the application base
        /// directory; ConnectionConfig reads and writes it.
        /// </summary>
        private readonly string m_configurationFile;
        /// <summary>
        /// Serializes the Configuration getter and setter; the setter replaces the configuration
        /// and recomputes the site while holding it.
        /// </summary>
        private readonly object m_configurationLock = new object();
        /// <summary>
        /// Serializes connect and logon, so the keep-alive timer and request threads cannot open
        /// two connections or sessions at the same time.
        /// </summary>
        private readonly object ConnectAndAuthenticateLock = new object();
        /// <summary>
        /// Serializes configuration requests, so a fetch started by a pushed message and one
        /// started by a logon run one after the other.
        /// </summary>
        private readonly object GetConfigurationFromFusionLock = new object();
        /// <summary>
        /// Cached site for the current configuration; null means not resolved yet, and it is reset
        /// when a new session starts or a new configuration arrives.
        /// </summary>
        private Site m_site;
        private readonly string m_domainBaseFolder;

        private eShopConfiguration m_configuration;
        /// <summary>
        /// Set when a new session starts and cleared only after a configuration fetch succeeds;
        /// volatile because the timer thread and request threads touch it, and
        /// ConnectAndAuthenticate reads it outside any lock.
        /// </summary>
        private volatile bool m_configurationExpired;

        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public eShopClient()
            : base(null)
        {
            // Every config and log path below is built from this folder.
            m_domainBaseFolder = AppDomain.CurrentDomain.BaseDirectory;

            m_configurationFile = FileUtil.JoinPath(m_domainBaseFolder, "Config\\eShopConnection.config");

            // Logging is initialized from Logging.config first, so the Debug and Trace elements
            // looked up below come from that file.
            Logging.Initialize(FileUtil.JoinPath(m_domainBaseFolder, "Config\\Logging.config"));

            var logPath = FileUtil.JoinPath(m_domainBaseFolder, "Log");
            // Each application id gets its own log subfolder, with an Archive folder inside it.
            logPath = FileUtil.JoinPath(logPath, HttpRuntime.AppDomainAppId);

            // Either element may be missing from the logging configuration; then its paths are
            // left as configured.
            var debugElement = (IOElement)Logging.GetElement("Debug");
            if (debugElement != null)
            {
                debugElement.File = FileUtil.JoinPath(logPath, "debug.html");
                debugElement.ArchivePath = FileUtil.JoinPath(logPath, "Archive");
            }
            var traceElement = (IOElement)Logging.GetElement("Trace");
            if (traceElement != null)
            {
                traceElement.File = FileUtil.JoinPath(logPath, "trace.html");
                traceElement.ArchivePath = FileUtil.JoinPath(logPath, "Archive");
            }

            // Pushed messages from the server go to ContextMessageHandler, which refetches the
            // configuration on ConfigurationChanged.
            ClientEndpoint.OnReceiveMessage += ContextMessageHandler;
            // Created already enabled and with AutoReset, so it fires every ten minutes from
            // construction onward; nothing in this class stops it.
            m_keepAliveSessionTimer = new Timer
            {
                Interval = TimeSpan.FromMinutes(10).TotalMilliseconds,
                AutoReset = true,
                Enabled = true
            };

            m_keepAliveSessionTimer.Elapsed += (sender, e) =>
            {
                // Runs on a timer thread; it asks for session revalidation and then goes through
                // the same connect, logon and configuration path as a request would.
                ConnectAndAuthenticate(true);
            };
        }

        #endregion

        #region Public Methods and Properties

        /// <summary>
        /// Gets the Active <see cref="Site"/>.
        /// </summary>
        public Site Site
        {
            get
            {
                // Resolved lazily from the cached configuration and the current request; a failed
                // resolution is not cached, so every read retries and logs again.
                if (m_site == null)
                {
                    m_site = _FetchSite(m_configuration);
                    if (m_site == null)
                    {
                        Logging.Log(LogContent.Exception, "Couldn't fetch site for the current Url. Check the <Sites> node in configuration.", Severity.Critical);
                    }
                }
                return m_site;
            }
        }

        /// <summary>
        /// Gets or Sets the <see cref="Configuration"/> for a client by setting the <see cref="Configuration"/> manually.
        /// </summary>
        public eShopConfiguration Configuration
        {
            get
            {
                lock (m_configurationLock)
                {
                    return m_configuration;
                }
            }
            set
            {
                lock (m_configurationLock)
                {
                    m_configuration = value;
                    // The site is recomputed at once against the new configuration while still
                    // under the lock; a null configuration clears it.
                    m_site = m_configuration != null ? _FetchSite(m_configuration) : null;
                }
            }
        }

        /// <summary>
        /// Gets the base directory for the application domain.
        /// </summary>
        public string BaseDirectory
        {
            get { return m_domainBaseFolder; }
        }

        /// <summary>
        /// Gets true if the configuration file is set and exists.
        /// </summary>
        public bool HasConfigurationFile
        {
            get
            {
                // Once ConnectionConfig has loaded or saved settings, this answers true without
                // checking the disk, even if the file was removed afterwards.
                if (m_connectionConfig != null)
                {
                    // Already fetched and not changed
                    return true;
                }
                return File.Exists(m_configurationFile);
            }
        }

        // read or change configuration for the ConnectionConfig class
        private FusionConnectionConfig m_connectionConfig;
        
        /// <summary>
        /// Gets or sets the <see cref="FusionConnectionConfig"/> for the client configuration loaded from the file eShopConnection.config.
        /// </summary>
        public FusionConnectionConfig ConnectionConfig
        {
            get
            {
                // Loaded from disk on first use and cached; later reads return the cached object
                // until the setter replaces it.
                if (m_connectionConfig == null)
                {
                    // Reload configuration from disk
                    var conf = new ConfigFile<FusionConnectionConfig>(m_configurationFile);
                    m_connectionConfig = conf.LoadConfiguration();
                    if (m_connectionConfig == null)
                    {
                        // Prefers the loader's own error text; otherwise the message names only
                        // the file, not its full path.
                        string error = conf.Error ?? String.Format("Unable to read configuration from '{0}'",
                            FileUtil.GetFileName(m_configurationFile));
                        throw new eShopException(error, "eShopConnection.config");
                    }
                }
                return m_connectionConfig;
            }
            set
            {
                // Save configuration
                var conf = new ConfigFile<FusionConnectionConfig>(m_configurationFile);
                // The file is written first and the cache is updated only after a successful save,
                // so a failed write keeps the previous settings in use.
                if (!conf.SaveConfiguration(value))
                {
                    string error = conf.Error ?? String.Format("Unable to write configuration to '{0}'",
                        FileUtil.GetFileName(m_configurationFile));
                    throw new eShopException(error, "eShopConnection.config");
                }
                m_connectionConfig = value;
            }
        }

        /// <summary>
        /// Get the <see cref="Configuration.GeneralConfiguration"/> guest web user.
        /// </summary>
        public string GuestWebUser
        {
            get
            {
                // A non-empty value on the active URL overrides the general configuration; this
                // reads Site, so it relies on a site being resolved for the current request.
                Url activeurl = Site.ActiveUrl;
                if (activeurl != null)
                {
                    if (!string.IsNullOrEmpty(activeurl.GuestWebUser))
                    {
                        return activeurl.GuestWebUser;
                    }
                }
                return Configuration.GeneralConfiguration.GuestWebUser;
            }
        }

        /// <summary>
        /// Get the <see cref="Configuration.GeneralConfiguration"/> new user template value.
        /// </summary>
        public string NewUserTemplate
        {
            get
            {
                // Same rule as GuestWebUser: the active URL's value wins when non-empty, otherwise
                // the general setting is used.
                Url activeurl = Site.ActiveUrl;
                if (activeurl != null)
                {
                    if (!string.IsNullOrEmpty(activeurl.NewUserTemplate))
                    {
                        return activeurl.NewUserTemplate;
                    }
                }
                return Configuration.GeneralConfiguration.NewUserTemplate;
            }
        }

        /// <summary>
        /// Get the <see cref="Configuration.GeneralConfiguration"/> new user import profile value.
        /// </summary>
        public int NewUserImportProfile
        {
            get
            {
                Url activeurl = Site.ActiveUrl;
                if (activeurl != null)
                {
                    if (!string.IsNullOrEmpty(activeurl.NewUserImportProfile))
                    {
                        try
                        {
                            // The URL holds the profile as text; a value of 12 gives 12, while
                            // text that does not convert throws, is caught and falls through to
                            // the general setting.
                            return Convert.ToInt32(activeurl.NewUserImportProfile);
                        }
                        catch
                        {
                        }
                    }
                }
                return Configuration.GeneralConfiguration.NewUserImportProfile;
            }
        }

        /// <summary>
        /// Connects to the Fusion server and creates a authenticated session for the configured guest web user.
        /// </summary>
        public bool ConnectAndAuthenticate(string userName, string password)
        {
            // Each step runs only when needed, so an existing connection and session are reused
            // and repeated calls do little work.
            lock (ConnectAndAuthenticateLock)
            {
                if (!IsConnectedToFusion)
                {
                    // Server address, encryption and formatter all come from
                    // eShopConnection.config through ConnectionConfig, which throws if the file
                    // cannot be read.
                    if (Connect(ConnectionConfig.FusionServer, ConnectionConfig.Encryption, ConnectionConfig.Formatter))
                    {
                        Logging.Assert(true, "Connection OK. Connected to " + DestinationFusionServer);
                    }
                    else
                    {
                        Logging.Log(LogContent.Exception, "Unable to connect to Fusion Server.", Severity.Critical);
                        // Returns without trying to log on; a later call, such as the next timer
                        // tick, tries again.
                        return false;
                    }
                }

                if (!IsAuthenticated)
                {
                    // A new session drops the cached site and marks the configuration for a fetch
                    // under the new login. The previous configuration stays readable until replaced.
                    m_site = null;
                    m_configurationExpired = true;
                    // The site and expiry flag were reset before this attempt, so even a failed
                    // logon leaves the site cleared and the configuration marked for refetch.
                    if (Logon(userName, password))
                    {
                        Logging.Assert(true, "Authentication OK. Authenticated as " + ConnectionConfig.User);
                    }
                    else
                    {
                        Logging.Log(LogContent.Exception, "Authentication failed.", Severity.Critical);
                        return false;
                    }
                }
                // True means connected and authenticated; the configuration can still be stale
                // until the parameterless overload refetches it.
                return true;
            }
        }

        /// <summary>
        /// Connects to the Fusion server and creates an authenticated session for the configured guest web user.
        /// </summary>
        public bool ConnectAndAuthenticate()
        {
            // Uses the user and plain-text password from eShopConnection.config.
            bool success = ConnectAndAuthenticate(ConnectionConfig.User, ConnectionConfig.PlainTextPassword);
            // The configuration is fetched only when none is cached or a new session marked it.
            // Otherwise a successful logon alone is enough.
            if (success && (Configuration == null || m_configurationExpired))
            {
                // No requested configuration.
                success = GetConfigurationFromFusion(false);
                if (success)
                {
                    // Cleared only on success, so a failed fetch is tried again on the next call.
                    m_configurationExpired = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Connects to the Fusion server and creates an authenticated session for the configured guest web user.
        /// </summary>
        public bool ConnectAndAuthenticate(bool forceSessionRevalidation)
        {
            if (forceSessionRevalidation)
            {
                // RevalidateSessionId is only ever set here; this class never clears it.
                RevalidateSessionId = true;
            }
            return ConnectAndAuthenticate();
        }

        private readonly Timer m_keepAliveSessionTimer;
        
        /// <summary>
        /// Get the <see cref="Evvilix.eShop.Lib.Configuration.eShopConfiguration"/> from the Fusion server.
        /// </summary>
        /// <param name="force"></param>
        public bool GetConfigurationFromFusion(bool force)
        {
            lock (GetConfigurationFromFusionLock)
            {
                // A null body sends the request without parameters; only a forced fetch adds
                // reload set to true.
                IMessageBody b = null;
                if (force)
                {
                    // We want to re-load configuration initially
                    b = new MessageBody();
                    b["reload"] = true;
                }

                // Waits at most TimeoutSendReceiveConfiguration for the reply; a null response
                // means none arrived.
                IMessage response = SendRequestMessage(b, "eShop.Configuration", "GetConfiguration", TimeoutSendReceiveConfiguration);
                if (response == null)
                {
                    Logging.Log(LogContent.Exception, "Configuration fetching failed. No response from Fusion Server", Severity.Critical);
                    return false;
                }
                if (response.Head.ErrorCode == 0)
                {
                    // Successfully fetched config.
                    if (response.Body != null)
                    {
                        // A config entry that is missing or of another type sets the configuration
                        // to null, which fails the check below; dropping m_site makes the next
                        // Site read resolve against the new configuration.
                        m_configuration = response.Body["config"] as eShopConfiguration;
                        m_site = null;
                    }
                }
                else
                {
                    Logging.Log(LogContent.Exception, "Configuration fetching failed. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage, Severity.Critical);
                    return false;
                }
                // An error-free reply without a body keeps any cached configuration and returns
                // true; it fails only if nothing was cached.
                if (m_configuration == null)
                {
                    Logging.Log(LogContent.Exception, "No configuration received.", Severity.Critical);
                    return false;
                }
                return true;
            }
        }

        #endregion

        #region Private and Internal Methods and Properties

        private void ContextMessageHandler(IMessage message)
        {
            // Every other pushed method is ignored; a failed refetch is only logged.
            if (message.Head.Method == "ConfigurationChanged") // url and vdir can also be changed here
            {
                if (!GetConfigurationFromFusion(false))
                {
                    Logging.Log(LogContent.Exception, "Fatal error, configuration is missing");
                }
            }
        }

        /// <summary>
        /// Returns the first site with a URL matching the request's port, first path segment and
        /// host, and marks that URL active; null without an HttpContext, without a configuration or
        /// when nothing matches. Also called by eShopSession.Site with the administrator
        /// configuration.
        /// </summary>
        internal Site _FetchSite(eShopConfiguration config)
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
            {
                Logging.LogError(Severity.Critical, "Unable to fetch a site from configuration without an HttpContext");
                return null;
            }
            if (config == null)
            {
                Logging.Log(LogContent.Exception, "Unable to fetch a site because the configuration is missing", Severity.Critical);
                return null;
            }
            // Splits a configured URL into protocol, host, optional port and first path segment;
            // for protocol https, no port and first segment store, the port group is empty and
            // vdir is store.
            var regex = new Regex(@"^(?<prot>\w+)?://(?<host>[^/:]+)?(:(?<port>\d+))?(/(?<vdir>[^/]+))?");
            // VirtualDirectory
            string currentVirtualDirectory = HttpRuntime.AppDomainAppVirtualPath;
            Uri uri = context.Request.Url;

            // The application path starts with a slash while the regex captures the segment
            // without one; the root application becomes empty and then matches URLs with no path
            // segment.
            if (currentVirtualDirectory.StartsWith("/"))
                currentVirtualDirectory = currentVirtualDirectory.Substring(1);

            foreach (Site site in config.Sites)
            {
                if (site == null)
                {
                    continue;
                }
                foreach (Url url in site.Urls)
                {
                    if (url == null)
                    {
                        continue;
                    }
                    Match match = regex.Match(url.Value);
                    string host = match.Groups["host"].Value;
                    string vdir = match.Groups["vdir"].Value;
                    string protocol = match.Groups["prot"].Value;
                    string portstr = match.Groups["port"].Value;
                    var port = 0;

                    // Without an explicit port the default follows the protocol: https gives 443,
                    // http gives 80, and any other protocol leaves 0.
                    if (String.IsNullOrEmpty(portstr))
                    {
                        if (string.Compare(protocol, "https", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                        {
                            port = 443;
                        }
                        else if (string.Compare(protocol, "http", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                        {
                            port = 80;
                        }
                    }
                    else
                    {
                        port = portstr.Convert(0);
                    }
                    // Configuration may specify AllowSitesOnDifferentPorts to ignore port.
                    if (!config.GeneralConfiguration.AllowSitesOnDifferentPorts)
                        port = uri.Port; // Make sure this match the url in configuration
                    // Both comparisons ignore case; the host is checked only after port and folder
                    // agree.
                    if (port == uri.Port && string.Compare(vdir, currentVirtualDirectory, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        if (string.Compare(host, uri.Host, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                        {
                            // This changes the site object held in the configuration, so
                            // GuestWebUser and the other per-URL getters read this URL from now
                            // on.
                            site.ActiveUrl = url; // activate this url
                            return site;
                        }
                        // The literal host <this machine> matches a request for any host name, as
                        // long as port and folder matched.
                        if (string.Compare(host, "<this machine>", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                        {
                            site.ActiveUrl = url; // activate this url
                            return site;
                        }
                    }
                }
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Handle eShop context. Includes <see cref="eShopUser"/> and <see cref="Configuration.Site"/>.
    /// </summary>
    public class eShopSession : IDisposable
    {
        #region Constructor

        /// <param name="client"></param>
        public eShopSession(eShopClient client)
        {
            // Every request of this session is sent through this client.
            Client = client;
        }

        #endregion
       
        #region Properties

        /// <summary>
        /// Set by either Logon overload from the server reply; null until a logon succeeds.
        /// </summary>
        public eShopUser User { get; set; }

        public eShopClient Client { get; }

        /// <summary>
        /// Gets configuration (if the user has administrator rights)
        /// </summary>
        public eShopConfiguration WebAdminConfiguration { get; set; }
        
        public Site Site
        {
            // Prefers the administrator configuration when one was loaded, then the client's
            // configuration; only if neither resolves a site does it use the client's cached site.
            // Resolved again on each read.
            get { return Client._FetchSite(WebAdminConfiguration ?? Client.Configuration) ?? Client.Site; }
        }

        /// <summary>
        /// Taken from the SupportImportProfile value in the logon reply.
        /// </summary>
        public bool ImportProfileSupported { get; set; }
        #endregion

        #region Public Methods

        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <param name="salt"></param>
        /// <param name="isChainCustomer"></param>
        public bool Logon(string name, string password, string salt, bool isChainCustomer = false)
        {

            // Credential logon sends name, password and salt; IsChainCustomer is added only when
            // true.
            var body = new MessageBody();
            body["UserName"] = name;
            body["Password"] = password;
            body["Salt"] = salt;

            if(isChainCustomer)
                body["IsChainCustomer"] = true;

            IMessage response = Client.SendRequestMessage(body, "eShop.WebUser", "Authenticate", 15000);

            if (response == null)
            {
                Logging.Log(LogContent.Exception, "Logon failed. No response from Fusion Server");
                return false;
            }
            // This code gets its own message and critical severity; any other non-zero code is
            // logged without a severity.
            if (response.Head.ErrorCode == -9150)
            {
                Logging.Log(LogContent.Exception, "License troubles. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage, Severity.Critical);
                return false;
            }
            if (response.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Exception, "Logon failed failed. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage);
                return false;
            }
            // The reply has to carry a boolean SupportImportProfile; null or any other type makes
            // the unboxing cast throw.
            User = (eShopUser)response.Body["User"];
            ImportProfileSupported = (bool)response.Body["SupportImportProfile"];
            // Members of Administrators, matched case-insensitively, also load the working
            // configuration; its result is not checked, so logon returns true even if that fetch
            // fails.
            if (User != null && User.IsMemberOfGroup("Administrators"))
            {
                GetAdministratorConfiguration(true);
            }
            return true;
        }

        public bool GetAdminLogonInfo(out bool workingConfigExists)
        {
            // Returns true whenever the request succeeds; the flag becomes true only when the body
            // holds exactly the string true, so True or a boolean value leave it false.
            workingConfigExists = false;

            IMessage response = Client.SendRequestMessage(null, "eShop.WebUser", "GetAdminLogonInfo", 15000);


            if (response == null)
            {
                Logging.Log(LogContent.Exception, "Get admin info failed. No response from Fusion Server");
                return false;

            }

            if (response.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Exception, "GetAdmininfo failed. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage);
                return false;
            }

            string adminExists = response.Body["workingconfig"] as string;
            if (adminExists != null && adminExists == "true")
            {
                workingConfigExists = true;
            }

            return true;

        }

        /// <param name="guestWebUserNo"></param>
        public bool Logon(string guestWebUserNo = null)
        {
            var body = new MessageBody();
            // An explicit guest web user number wins; otherwise the site's guest user is used, or
            // an empty string when no site resolves.
            body["GuestWebUser"] = guestWebUserNo ?? GetGuestUser();
            IMessage response = Client.SendRequestMessage(body, "eShop.WebUser", "Authenticate", 15000);
            if (response == null)
            {
                Logging.Log(LogContent.Exception, "Logon failed. No response from Fusion Server");
                return false;
            }
            if (response.Head.ErrorCode == -9150)
            {
                Logging.Log(LogContent.Exception, "License troubles. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage, Severity.Critical);
                return false;
            }
            if (response.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Exception, "Logon failed. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage);
                return false;
            }
            User = (eShopUser)response.Body["User"];
            ImportProfileSupported = (bool)response.Body["SupportImportProfile"];

            return true;
        }

        private string GetGuestUser()
        {
            // Only the session's Site is tested here, while Client.GuestWebUser reads the client's
            // own site and general configuration.
            if (Site != null)
            {
                // We allways use webuser from default general configuration
                return Client.GuestWebUser;
            }
            return string.Empty;
        }

        /// <summary>
        /// Get <see cref="Configuration.eShopConfiguration"/> for administrator.
        /// </summary>
        /// <returns></returns>
        public eShopConfiguration GetAdministratorConfiguration(bool loadWorking)
        {
            var body = new MessageBody();
            // loadWorking asks for the working configuration; the reply's configType tells which
            // one came back.
            body["working"] = loadWorking;
            IMessage response = Client.SendRequestMessage(body, "eShop.Configuration", "GetConfiguration", eShopClient.TimeoutSendReceiveConfiguration);

            if (response == null)
            {
                Logging.Log(LogContent.Exception, "Configuration fetching failed. No response from Fusion Server", Severity.Critical);
                return null;
            }
            if (response.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Exception, "Configuration fetching failed. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage, Severity.Critical);
                return null;
            }

            if (response.Body != null)
            {
                // When the body is null the previous administrator configuration is kept and
                // checked below.
                WebAdminConfiguration = response.Body["config"] as eShopConfiguration;
                var configtype = response.Body["configType"] as string;
                if (configtype == "working")
                {
                    // Only ever set to true here; a reply of another type leaves an earlier true
                    // in place until SaveAdministratorConfiguration resets it.
                    CommitConfigurationRequired = true;
                }
            }
            if (WebAdminConfiguration == null)
            {
                Logging.Log(LogContent.Exception, "No configuration received.", Severity.Critical);
                return null;
            }
            // A missing site is logged, but the configuration is still returned.
            if (Site == null)
            {
                Logging.Log(LogContent.Exception, "Configuration received, but there is no site defined for " + HttpContext.Current.Request.Url, Severity.Critical);
            }
            return WebAdminConfiguration;
        }

        public bool CommitConfigurationRequired { get; set; }

        public bool SaveAdministratorConfiguration(bool commit)
        {
            IMessageBody b = new MessageBody();
            // A save with commit false goes to the working configuration; commit true sends
            // working as false.
            b["working"] = !commit;
            b["config"] = WebAdminConfiguration;

            IMessage response = Client.SendRequestMessage(b, "eShop.Configuration", "SaveConfiguration", eShopClient.TimeoutSendReceiveConfiguration);
            if (response == null)
            {
                Logging.Log(LogContent.Exception, "Customer/Working configuration saving failed. No response from Fusion Server");
                return false;
            }
            if (response.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Exception, "Customer/Working configuration saving failed. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage);
                return false;
            }

            // Check if saved config is to be reloaded, before the changes was saved
            if (response.Body.Get("ChangedByServer", false))
            {
                // When the server changed what was saved, the configuration is reloaded so
                // WebAdminConfiguration matches it: the working copy after a working save, the
                // other one after a commit.
                GetAdministratorConfiguration(!commit);
            }
            // After a commit nothing is pending; after a working save a commit is now required.
            CommitConfigurationRequired = !commit;
            return true;
        }

        /// <summary>
        /// Releases nothing, and the client is left open.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}

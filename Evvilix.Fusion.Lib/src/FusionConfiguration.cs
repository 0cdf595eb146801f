/*
 * Holds server-wide settings such as session timeout, port, mail server details and culture, and
 * reads and writes them as an XML file through ConfigFile<FusionConfiguration>. The constructor
 * supplies defaults. LoadConfiguration falls back to those defaults when ConfigFile returns null,
 * and on first use it writes them to disk.
 */
namespace Evvilix.Fusion.Lib
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Convert;
    using Evvilix.Sys.Lib.Log;
    using Evvilix.Sys.Lib.Utils;
    using Evvilix.Sys.Lib.Xml;
    using System.Xml.Serialization;

    [Guid("3026FA8F-F355-455a-92ED-FE72536C0571")]
    public class FusionConfiguration
    {
        /// <summary>
        /// XmlSerializer builds instances through this constructor and then overwrites only the
        /// elements present in the file, so a missing element keeps these defaults. Members not set
        /// here stay null.
        /// </summary>
        public FusionConfiguration()
        {
            this.Port = 0x1a88;
            this.SessionTimeout = 60;
            this.MailServer = "localhost";
            this.MailServerPort = 25;
        }

        [XmlElement]
        public int SessionTimeout { get; set; }

        [XmlElement]
        public int Port { get; set; }

        [XmlElement]
        public string MailServer { get; set; }

        [XmlElement]
        public int? MailServerPort { get; set; }

        [XmlElement]
        public string MailServerUserName { get; set; }

        [XmlElement]
        public string MailServerUserPassword { get; set; }

        [XmlElement]
        public bool? MailServerEnableSsl { get; set; }

        [XmlElement]
        public string Culture { get; set; }

        [XmlElement]
        public string DefaultCulture { get; set; }

        public void SaveConfiguration(string configFile = null)
        {
            // A null or empty path falls back to a relative path, which resolves against the
            // current working directory. Unlike LoadConfiguration, this method does not create the
            // directory itself.
            if (string.IsNullOrEmpty(configFile))
            {
                configFile = ".\\Config\\FusionServer.config";
            }

            ConfigFile<FusionConfiguration> cf = new ConfigFile<FusionConfiguration>(configFile);
            cf.SaveConfiguration(this);
        }

        public static FusionConfiguration LoadConfiguration(string configFile = null)
        {
            if (string.IsNullOrEmpty(configFile))
            {
                configFile = ".\\Config\\FusionServer.config";
            }

            ConfigFile<FusionConfiguration> cf = new ConfigFile<FusionConfiguration>(configFile);
            FusionConfiguration config = cf.LoadConfiguration();
            // A null result from ConfigFile is replaced by a default instance, so callers never
            // receive null.
            if (config == null)
            {
                config = new FusionConfiguration();
            }

            // Only a missing file triggers a write. In that case the directory is created from the
            // absolute path and the loaded or default settings are saved, so the next load finds a
            // file. An existing file that yielded null is left untouched.
            if (!FileUtil.FileExist(configFile))
            {
                string fullname = Path.GetFullPath(configFile);
                FileUtil.CreateDirectory(FileUtil.GetDirectoryName(fullname));
                cf.SaveConfiguration(config);
            }

            return config;
        }
    }
}

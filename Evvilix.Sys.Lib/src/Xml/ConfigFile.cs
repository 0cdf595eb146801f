/*
 * Reads and writes one object of type T as XML in a file through XmlSerializer. Failures are not
 * thrown but recorded in Error, which each call clears first.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Xml
{
    public class ConfigFile<T>
    {
        public ConfigFile(string configFile)
        {
            ConfigurationFile = configFile;
        }

        public string Error { get; private set; }

        public string ConfigurationFile { get; private set; }

        public T LoadConfiguration()
        {
            try
            {
                Error = null;
                // A missing file leaves Error null and returns the default of T. A failed read
                // returns the same value, so only Error tells the two cases apart.
                if (FileUtil.FileExist(ConfigurationFile))
                {
                    // true lets the reader pick the encoding from a byte order mark.
                    using (var sr = new StreamReader(ConfigurationFile, true))
                    {
                        var serializer = new XmlSerializer(typeof(T));
                        return (T)serializer.Deserialize(sr);
                    }
                }
            }
            catch (Exception ex)
            {
                Error = ex.InnerException != null ? $"{ex.Message} : {ex.InnerException.Message}" : ex.Message;
            }
            return default;
        }

        public bool SaveConfiguration(T config)
        {
            try
            {
                Error = null;
                // false overwrites an existing file instead of appending, and the output is UTF-8.
                using (var sw = new StreamWriter(ConfigurationFile, false, Encoding.UTF8, 8192))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    // An empty namespace list stops the serializer from adding its default xsi and
                    // xsd declarations to the root.
                    var ns = new XmlSerializerNamespaces(new System.Xml.XmlQualifiedName[] { System.Xml.XmlQualifiedName.Empty });
                    serializer.Serialize(sw, config, ns);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Error = ex.InnerException != null ? $"{ex.Message} : {ex.InnerException.Message}" : ex.Message;
            }
            return false;
        }
    }
}

/*
 * Holds maintenance-mode settings stored as XML in App_Data\Maintenance.xml under the application
 * base directory. Instance loads the file the first time it is read and keeps the result in a
 * static field. A missing or unreadable file gives an object with default values. Save writes the
 * current object back over the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Evvilix.eShop.Web.Base
{
    public class MaintenanceData
    {
        private DateTime _until;
        private const string MAINTENANCE_DATA_FILE = @"App_Data\Maintenance.xml";

        private static MaintenanceData _instance;

        public static MaintenanceData Instance
        {
            get { return GetInstance(); }
        }

        internal MaintenanceData()
        {
        }

        /// <summary>
        /// The setter stores the value as UTC, so values read from XML or set by callers are held
        /// in UTC. Local and Unspecified kinds are treated as local time.
        /// </summary>
        [XmlElement]
        public DateTime Until { get => _until; set => _until = value.ToUniversalTime(); }

        [XmlAttribute]
        public bool Enabled { get; set; }

        [XmlElement]
        public bool EnableCountdown { get; set; }

        [XmlElement]
        public string Title { get; set; }

        [XmlElement]
        public string Description { get; set; }

        [XmlElement]
        public string ContactPhone { get; set; }

        [XmlElement]
        public string ContactEmail { get; set; }

        [XmlElement]
        public string EstimatedMinutes { get; set; }

        /// <summary>
        /// There is no lock, so concurrent first calls may each load the file. Once set, the cached
        /// object is kept, and later edits to the file are not read again.
        /// </summary>
        private static MaintenanceData GetInstance()
        {
            if (_instance == null)
            {
                try
                {
                    string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MAINTENANCE_DATA_FILE);
                    if (File.Exists(filePath))
                    {
                        // The true argument lets the reader detect the encoding from a byte order
                        // mark.
                        using (StreamReader reader = new StreamReader(filePath, true))
                        {
                            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MaintenanceData));
                            _instance = xmlSerializer.Deserialize(reader) as MaintenanceData;
                        }
                    }
                    else
                        _instance = new MaintenanceData();
                }
                catch
                {
                    _instance = new MaintenanceData();
                }
            }

            return _instance;
        }

        public void Save()
        {
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MAINTENANCE_DATA_FILE);
            // A read-only flag is cleared first so the overwrite below does not fail on it.
            if (File.Exists(filePath))
                File.SetAttributes(filePath, File.GetAttributes(filePath) & ~FileAttributes.ReadOnly);
            using (StreamWriter writer = new StreamWriter(filePath, false, System.Text.Encoding.UTF8, 8192))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(GetType());
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix keeps the xsi and xsd namespace declarations off the
                // root element.
                ns.Add(string.Empty, string.Empty);
                xmlSerializer.Serialize(writer, this, ns);
                writer.Flush();
            }
        }
    }
}

/*
 * Carries a named set of DataTables with a DataAction and a Condition. The table contents move
 * through XML only via the Data property, because Tables itself is not serialized. Reading Data
 * writes the DataSet into a fresh XmlDocument; assigning Data loads rows back into the same
 * DataSet.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Convert;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    public class DataBatch
    {
        /// <summary>
        /// Created once and never replaced, so Tables, AddBatchTable and Data all act on the same
        /// instance.
        /// </summary>
        private readonly DataSet m_BatchDataSet;

        public DataBatch()
        {
            m_BatchDataSet = new DataSet("Tables");
        }

        public DataBatch(string name, DataAction action): this()
        {
            Name = name;
            Action = action;
        }

        [XmlIgnore]
        public DataTableCollection Tables
        {
            get { return m_BatchDataSet.Tables; }
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public DataAction Action { get; set; }

        [XmlElement]
        public Condition Condition { get; set; }

        [XmlElement]
        public XmlDocument Data
        {
            get
            {
                var textWriter = new StringWriter();
                // The root name is reset on every read so the XML root is always Tables. The
                // schema is left out, so column types are inferred when the XML is loaded again.
                m_BatchDataSet.DataSetName = "Tables";
                m_BatchDataSet.WriteXml(textWriter, XmlWriteMode.IgnoreSchema);
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(textWriter.ToString());
                return xmlDoc;
            }
            set
            {
                // A null document is ignored. Otherwise the inner XML is read into the existing
                // set without clearing it first, and XmlReadMode.Auto infers a schema when none is
                // present.
                if (value != null)
                {
                    var reader = new StringReader(value.InnerXml);
                    m_BatchDataSet.ReadXml(reader, XmlReadMode.Auto);
                }
            }
        }

        public void AddBatchTable(DataTable dataTable)
        {
            // Null tables are skipped.
            if (dataTable != null)
            {
                m_BatchDataSet.Tables.Add(dataTable);
            }
        }
    }
}

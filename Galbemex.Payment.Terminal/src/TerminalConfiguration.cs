using System;
using System.ComponentModel;
using System.Data;
using System.IO;

namespace Galbemex.Payment.Terminal
{
    /// <summary>
    /// The terminal configuration: the general settings and the payment providers (terminal payment
    /// methods). It is kept as XML in TerminalContext.DataSourceFile. Columns found in the XML beyond
    /// the ones declared here (such as ServiceType or ErpPaymentMethod) are added when it is read,
    /// and are reached through the row's string indexer.
    /// </summary>
    [Serializable]
    [DesignerCategory("code")]
    public partial class TerminalConfiguration : DataSet
    {
        /// <summary>
        /// The form of a configuration file.
        /// </summary>
        public enum ConfigurationType
        {
            /// <summary>
            /// The terminal's own file, data only.
            /// </summary>
            Normal = 0,

            /// <summary>
            /// A copy to download and restore, carrying its schema.
            /// </summary>
            Backup = 1
        }

        public TerminalConfiguration()
        {
            this.DataSetName = "TerminalConfiguration";
            this.General = new GeneralDataTable();
            this.TerminalPaymentMethod = new TerminalPaymentMethodDataTable();
            this.Tables.Add(this.General);
            this.Tables.Add(this.TerminalPaymentMethod);
        }

        public GeneralDataTable General { get; private set; }

        public TerminalPaymentMethodDataTable TerminalPaymentMethod { get; private set; }

        /// <summary>
        /// Reads a configuration and migrates its payment methods to the current terminal version.
        /// </summary>
        public void ReadXml(Stream stream, ConfigurationType type)
        {
            this.ReadXml(stream, XmlReadMode.InferSchema);
            this._Loaded();
        }

        /// <summary>
        /// Reads a configuration file and migrates its payment methods to the current terminal version.
        /// </summary>
        public void ReadXml(string fileName, ConfigurationType type)
        {
            this.ReadXml(fileName, XmlReadMode.InferSchema);
            this._Loaded();
        }

        public void WriteXml(string fileName, ConfigurationType type = ConfigurationType.Normal)
        {
            this.WriteXml(fileName, type == ConfigurationType.Backup ? XmlWriteMode.WriteSchema : XmlWriteMode.IgnoreSchema);
        }

        public void WriteXml(TextWriter writer, ConfigurationType type)
        {
            this.WriteXml(writer, type == ConfigurationType.Backup ? XmlWriteMode.WriteSchema : XmlWriteMode.IgnoreSchema);
        }

        private void _Loaded()
        {
            this.AcceptChanges();
            Psp.Utils.UpgradeConfiguration(this);
            // Removes the payment methods the upgrade deleted.
            this.AcceptChanges();
        }

        #region General

        public class GeneralDataTable : DataTable
        {
            public GeneralDataTable() : base("General")
            {
                this.Columns.Add("RootURL", typeof(string));
                this.Columns.Add("ReturnURL", typeof(string));
                this.Columns.Add("CancelURL", typeof(string));
                this.Columns.Add("DemoMode", typeof(bool)).DefaultValue = false;
            }

            public GeneralRow this[int index]
            {
                get { return (GeneralRow)this.Rows[index]; }
            }

            public GeneralRow NewGeneralRow()
            {
                return (GeneralRow)this.NewRow();
            }

            protected override DataTable CreateInstance()
            {
                return new GeneralDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(GeneralRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new GeneralRow(builder);
            }
        }

        public class GeneralRow : DataRow
        {
            internal GeneralRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// The site's root URL. When set, the terminal builds its return addresses from it.
            /// </summary>
            public string RootURL
            {
                get { return this["RootURL"] as string; }
                set { this["RootURL"] = value; }
            }

            /// <summary>
            /// Where the customer is sent when the payment is done.
            /// </summary>
            public string ReturnURL
            {
                get { return this["ReturnURL"] as string; }
                set { this["ReturnURL"] = value; }
            }

            /// <summary>
            /// Where the customer is sent when the payment is cancelled.
            /// </summary>
            public string CancelURL
            {
                get { return this["CancelURL"] as string; }
                set { this["CancelURL"] = value; }
            }

            /// <summary>
            /// Uses the providers' test hosts.
            /// </summary>
            public bool DemoMode
            {
                get { return this["DemoMode"] as bool? ?? false; }
                set { this["DemoMode"] = value; }
            }
        }

        #endregion General

        #region TerminalPaymentMethod

        public class TerminalPaymentMethodDataTable : DataTable, System.Collections.Generic.IEnumerable<TerminalPaymentMethodRow>
        {
            public TerminalPaymentMethodDataTable() : base("TerminalPaymentMethod")
            {
                DataColumn id = this.Columns.Add("Id", typeof(int));
                id.AutoIncrement = true;
                id.AutoIncrementSeed = 1000;
                this.PrimaryKey = new[] { id };
                this.Columns.Add("Enabled", typeof(bool)).DefaultValue = false;
                this.Columns.Add("Uid", typeof(string));
                this.Columns.Add("Name", typeof(string));
                this.Columns.Add("MerchantId", typeof(string));
                this.Columns.Add("MerchantSecret", typeof(string));
                this.Columns.Add("RequestUrl", typeof(string));
                this.Columns.Add("FollowupUrl", typeof(string));
                this.Columns.Add("SupportedPaymentMethod", typeof(string));
                this.Columns.Add("SupportedCurrency", typeof(string));
                this.Columns.Add("AutoCapture", typeof(bool)).DefaultValue = false;
                this.Columns.Add("Version", typeof(int)).DefaultValue = 0;
            }

            public TerminalPaymentMethodRow this[int index]
            {
                get { return (TerminalPaymentMethodRow)this.Rows[index]; }
            }

            public TerminalPaymentMethodRow NewTerminalPaymentMethodRow()
            {
                return (TerminalPaymentMethodRow)this.NewRow();
            }

            public TerminalPaymentMethodRow FindById(int id)
            {
                return (TerminalPaymentMethodRow)this.Rows.Find(id);
            }

            public System.Collections.Generic.IEnumerator<TerminalPaymentMethodRow> GetEnumerator()
            {
                foreach (TerminalPaymentMethodRow row in this.Rows)
                {
                    yield return row;
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            protected override DataTable CreateInstance()
            {
                return new TerminalPaymentMethodDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(TerminalPaymentMethodRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new TerminalPaymentMethodRow(builder);
            }
        }

        /// <summary>
        /// A payment provider of the terminal: "bbs" (Nets Netaxept) or "posten" (Auriga ePayment).
        /// </summary>
        public class TerminalPaymentMethodRow : DataRow
        {
            internal TerminalPaymentMethodRow(DataRowBuilder builder) : base(builder) { }

            public int Id
            {
                get { return (int)this["Id"]; }
                set { this["Id"] = value; }
            }

            public bool Enabled
            {
                get { return this["Enabled"] as bool? ?? false; }
                set { this["Enabled"] = value; }
            }

            /// <summary>
            /// The provider: "bbs" or "posten".
            /// </summary>
            public string Uid
            {
                get { return this["Uid"] as string; }
                set { this["Uid"] = value; }
            }

            /// <summary>
            /// The name shown for the provider, also the title of its payment method.
            /// </summary>
            public string Name
            {
                get { return this["Name"] as string; }
                set { this["Name"] = value; }
            }

            public string MerchantId
            {
                get { return this["MerchantId"] as string; }
                set { this["MerchantId"] = value; }
            }

            public string MerchantSecret
            {
                get { return this["MerchantSecret"] as string; }
                set { this["MerchantSecret"] = value; }
            }

            /// <summary>
            /// The provider's hosted payment page.
            /// </summary>
            public string RequestUrl
            {
                get { return this["RequestUrl"] as string; }
                set { this["RequestUrl"] = value; }
            }

            /// <summary>
            /// The provider's web service.
            /// </summary>
            public string FollowupUrl
            {
                get { return this["FollowupUrl"] as string; }
                set { this["FollowupUrl"] = value; }
            }

            /// <summary>
            /// The provider's payment method code(s) offered on its page.
            /// </summary>
            public string SupportedPaymentMethod
            {
                get { return this["SupportedPaymentMethod"] as string; }
                set { this["SupportedPaymentMethod"] = value; }
            }

            /// <summary>
            /// The currency codes this provider takes, separated by comma; empty takes any.
            /// </summary>
            public string SupportedCurrency
            {
                get { return this["SupportedCurrency"] as string; }
                set { this["SupportedCurrency"] = value; }
            }

            /// <summary>
            /// Captures (SALE) at once instead of only authorizing.
            /// </summary>
            public bool AutoCapture
            {
                get { return this["AutoCapture"] as bool? ?? false; }
                set { this["AutoCapture"] = value; }
            }

            /// <summary>
            /// The terminal version the entry was last migrated to.
            /// </summary>
            public int Version
            {
                get { return this["Version"] as int? ?? 0; }
                set { this["Version"] = value; }
            }
        }

        #endregion TerminalPaymentMethod
    }
}

// Part of the Global server stand-in (stubs/GlobalServer): the customer (134) and contact (128) components,
// one record of the table Customer or Contact: fetch by key, new record with defaults and the next key,
// add, save. The property ids are this stand-in's own (the ERP's numbers for these fields are not known
// here); 045's model file (global.7.50.database.model.config) names the same ids as ColumnIds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Global_Srv
{
    public sealed class RecordComponent : Component
    {
        public const int Customer = 134, Contact = 128;

        private readonly string m_table;
        private readonly int m_keyId;
        private readonly Dictionary<int, string> m_columns;
        /// <summary>Ids whose value must name a row of another table: (table, key column).</summary>
        private readonly Dictionary<int, Tuple<string, string>> m_references;
        private bool m_exists;

        private RecordComponent(Db db, string table, int keyId, Dictionary<int, string> columns, Dictionary<int, Tuple<string, string>> references)
            : base(db)
        {
            m_table = table;
            m_keyId = keyId;
            m_columns = columns;
            m_references = references;
        }

        internal static RecordComponent ForCustomer(Db db) => new RecordComponent(db, "Customer", 3001,
            new Dictionary<int, string>
            {
                { 3001, "CustomerNo" }, { 3002, "Name" }, { 3003, "OrgNo" }, { 3004, "Address1" }, { 3005, "Address2" },
                { 3006, "Address3" }, { 3007, "PostCode" }, { 3008, "PostOffice" }, { 3009, "CountryNo" }, { 3010, "Phone" },
                { 3011, "EmailAddress" }, { 3012, "WWWAddress" }, { 3013, "LanguageNo" }, { 3014, "CurrencyNo" },
                { 3015, "Password" }, { 3016, "LastUpdate" },
            },
            new Dictionary<int, Tuple<string, string>>
            {
                { 3009, Tuple.Create("Country", "CountryNo") }, { 3014, Tuple.Create("Currency", "CurrencyNo") },
            });

        internal static RecordComponent ForContact(Db db) => new RecordComponent(db, "Contact", 3101,
            new Dictionary<int, string>
            {
                { 3101, "ContactNo" }, { 3102, "CustomerNo" }, { 3103, "Name" }, { 3104, "Title" }, { 3105, "Address1" },
                { 3106, "Address2" }, { 3107, "Address3" }, { 3108, "PostCode" }, { 3109, "PostOffice" }, { 3110, "CountryNo" },
                { 3111, "Phone" }, { 3112, "MobilePhone" }, { 3113, "EmailAddress" }, { 3114, "Password" }, { 3115, "LastUpdate" },
            },
            new Dictionary<int, Tuple<string, string>>
            {
                { 3102, Tuple.Create("Customer", "CustomerNo") }, { 3110, Tuple.Create("Country", "CountryNo") },
            });

        protected override bool Knows(int id) => m_columns.ContainsKey(id);

        protected override int Check(int id, object value)
        {
            // A reference of 0 or none means "no reference"; any other value must exist.
            if (m_references.TryGetValue(id, out var reference) && value != null && As<int>(value) != 0
                && Db.Scalar("SELECT COUNT(*) FROM " + reference.Item1 + " WHERE " + reference.Item2 + " = @p0", As<int>(value)) is object count
                && System.Convert.ToInt32(count) == 0)
                return Fail(ReturnCodes.NoDataFound, reference.Item1 + " " + value + " does not exist");
            return ReturnCodes.Success;
        }

        public int bcGetKeyField() => m_keyId;

        public int bcFetchEqual()
        {
            m_exists = false;
            var row = Db.Row("SELECT * FROM " + m_table + " WHERE " + m_columns[m_keyId] + " = @p0", As<int>(Get(m_keyId)));
            if (row == null)
                return Fail(ReturnCodes.NoDataFound, m_table + " " + Get(m_keyId) + " not found");
            Values.Clear();
            Changed.Clear();
            foreach (var column in m_columns)
                Values[column.Key] = row[column.Value];
            m_exists = true;
            return ReturnCodes.Success;
        }

        /// <summary>Starts a new record with the next free number; with defaults active, with the company's defaults.</summary>
        public int bcIncrementPrimaryKey()
        {
            Values.Clear();
            Changed.Clear();
            m_exists = false;
            Values[m_keyId] = System.Convert.ToInt32(Db.Scalar("SELECT COALESCE(MAX(" + m_columns[m_keyId] + "), 0) + 1 FROM " + m_table));
            Changed.Add(m_keyId);
            if (DefaultsActive)
            {
                var company = Db.Row("SELECT LocalCurrency FROM CompanyInformation");
                foreach (var column in m_columns)
                {
                    if (column.Value == "CurrencyNo" && company != null) Values[column.Key] = company["LocalCurrency"];
                    else if (column.Value == "LastUpdate") Values[column.Key] = DateTime.Now;
                    else continue;
                    Changed.Add(column.Key);
                }
            }
            return ReturnCodes.Success;
        }

        public int bcAddNew()
        {
            if (m_exists || !Values.ContainsKey(m_keyId))
                return Fail(ReturnCodes.DuplicateKey, "No new record to add");
            var ids = Changed.ToList();
            try
            {
                Db.Execute("INSERT INTO " + m_table + " (" + string.Join(", ", ids.Select(id => m_columns[id])) + ") VALUES ("
                    + string.Join(", ", ids.Select((id, i) => "@p" + i)) + ")", ids.Select(id => Values[id]).ToArray());
            }
            catch (Exception ex)
            {
                return Fail(ReturnCodes.DatabaseError, ex.Message);
            }
            m_exists = true;
            Changed.Clear();
            return ReturnCodes.Success;
        }

        public int bcSaveRecord()
        {
            if (!m_exists)
                return Fail(ReturnCodes.NoDataFound, "No fetched record to save");
            var ids = Changed.Where(id => id != m_keyId).ToList();
            if (ids.Count == 0)
                return ReturnCodes.Success;
            try
            {
                var values = ids.Select(id => Values[id]).ToList();
                values.Add(Values[m_keyId]);
                Db.Execute("UPDATE " + m_table + " SET " + string.Join(", ", ids.Select((id, i) => m_columns[id] + " = @p" + i))
                    + " WHERE " + m_columns[m_keyId] + " = @p" + ids.Count, values.ToArray());
            }
            catch (Exception ex)
            {
                return Fail(ReturnCodes.DatabaseError, ex.Message);
            }
            Changed.Clear();
            return ReturnCodes.Success;
        }
    }
}

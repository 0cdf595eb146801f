// A stand-in for the Global ERP's COM server Global_Srv.GlobalServerComponent, because the ERP and its
// Windows COM server can't be had here. It does the bc* calls the Fusion adapter for Global (045) and
// 041's ComServer make, on the company databases of the SQL Server stand-in:
//   bcGetEncryptionKey, bcLogon (password encrypted with the key, "CryptoServices" or CAPICOM form),
//   bcGetAvailableDataConnections, bcGetConnectionUserAndDatabase, bcGetSQLServerName and
//   bcBusinessComponent (customer 134, contact 128, article 107, price lookup 2160, stock survey 401,
//   sales order 25).
// The companies come from Global_Srv.config beside this assembly; a Global user is a SQL login of the
// company's server. The API key the caller passes is kept, not checked: this stand-in knows no licences.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Evvilix.Sys.Lib.Cryptography;

namespace Global_Srv
{
    [ComVisible(true)]
    [ProgId("Global_Srv.GlobalServerComponent")]
    public class GlobalServerComponent : IDisposable
    {
        private const string CryptoServicesPrefix = "6C783FE0-B7D2-11DD-8B01-CB9755D89593";
        private readonly string m_key = Guid.NewGuid().ToString("N");
        private Company m_company;
        private Db m_db;

        public string ApiKey { get; private set; }

        public string bcGetEncryptionKey() => m_key;

        public int bcLogon(string company, string login, string encryptedPassword, string apiKey)
        {
            m_db = null;
            m_company = Company.Find(company);
            if (m_company == null)
                return ReturnCodes.IllegalDatabase;
            var db = Open(m_company, login, encryptedPassword);
            if (db == null)
                return ReturnCodes.LogonFailure;
            m_db = db;
            ApiKey = apiKey;
            return ReturnCodes.Success;
        }

        public int bcGetAvailableDataConnections(string login, string encryptedPassword, out object[] clientIds, out object[] clientNames)
        {
            var companies = Company.All().Where(c => Open(c, login, encryptedPassword) != null).ToList();
            clientIds = companies.Select(c => (object)c.Id).ToArray();
            clientNames = companies.Select(c => (object)c.Name).ToArray();
            return companies.Count > 0 ? ReturnCodes.Success : ReturnCodes.LogonFailure;
        }

        public int bcGetConnectionUserAndDatabase(out string databaseAndOwner)
        {
            databaseAndOwner = m_db == null ? null : m_company.Database + "." + m_company.Owner;
            return m_db == null ? ReturnCodes.AccessDenied : ReturnCodes.Success;
        }

        public int bcGetSQLServerName(string company, out string sqlServerName)
        {
            sqlServerName = Company.Find(company)?.SqlServer;
            return sqlServerName == null ? ReturnCodes.IllegalDatabase : ReturnCodes.Success;
        }

        public object bcBusinessComponent(int componentId)
        {
            if (m_db == null)
                return null;
            switch (componentId)
            {
                case RecordComponent.Customer: return RecordComponent.ForCustomer(m_db);
                case RecordComponent.Contact: return RecordComponent.ForContact(m_db);
                case ArticleComponent.Id: return new ArticleComponent(m_db);
                case PriceLookUpComponent.Id: return new PriceLookUpComponent(m_db);
                case StockSurveyViewComponent.Id: return new StockSurveyViewComponent(m_db);
                case SalesOrderComponent.Id: return new SalesOrderComponent(m_db);
                default: return null;
            }
        }

        public void Dispose()
        {
            m_db = null;
        }

        /// <summary>Decrypts the password with this server's key and opens the company database with it; null when either fails.</summary>
        private Db Open(Company company, string login, string encryptedPassword)
        {
            string password;
            try
            {
                password = encryptedPassword != null && encryptedPassword.StartsWith(CryptoServicesPrefix, StringComparison.Ordinal)
                    ? CredentialEncryption.Decrypt(encryptedPassword.Substring(CryptoServicesPrefix.Length), m_key)
                    : RubCrypt.Decrypt(encryptedPassword, m_key);
            }
            catch
            {
                return null;
            }
            var db = new Db(new SqlConnectionStringBuilder
            {
                DataSource = company.SqlServer,
                InitialCatalog = company.Database,
                UserID = login ?? string.Empty,
                Password = password ?? string.Empty,
            }.ConnectionString);
            try
            {
                db.Scalar("SELECT 1");
                return db;
            }
            catch (SqlException)
            {
                return null;
            }
        }
    }

    /// <summary>A company of Global_Srv.config.</summary>
    internal sealed class Company
    {
        public string Id, Name, SqlServer, Database, Owner;

        public static IEnumerable<Company> All()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Company).Assembly.Location), "Global_Srv.config");
            return XDocument.Load(file).Root.Elements("Company").Select(e => new Company
            {
                Id = (string)e.Attribute("Id"),
                Name = (string)e.Attribute("Name"),
                SqlServer = (string)e.Attribute("SqlServer"),
                Database = (string)e.Attribute("Database"),
                Owner = (string)e.Attribute("Owner") ?? "dbo",
            });
        }

        /// <summary>A company is named by its name or its id.</summary>
        public static Company Find(string company) =>
            All().FirstOrDefault(c => string.Equals(c.Name, company, StringComparison.OrdinalIgnoreCase) || c.Id == company);
    }

    /// <summary>The return codes of the server's calls (the numbers 041's VafReturnCodes gives them).</summary>
    internal static class ReturnCodes
    {
        public const int Success = 0, IllegalDatabase = 2, DatabaseError = 3, NoDataFound = 4, DuplicateKey = 8,
            LogonFailure = 11, AccessDenied = 13, ErrorInParameters = 40, Failure = 99;

        public static string Text(int code)
        {
            switch (code)
            {
                case Success: return "Success";
                case IllegalDatabase: return "Wrong id of database";
                case DatabaseError: return "General database error";
                case NoDataFound: return "Not found element in list";
                case DuplicateKey: return "Key must be unique but it is not";
                case LogonFailure: return "Failure in logon user";
                case AccessDenied: return "Access denied";
                case ErrorInParameters: return "Wrong amount or type of passed parameters";
                default: return "Failure in ActiveServer";
            }
        }
    }
}

/*
 * Runs select, update, insert and delete requests against one of three configuration stores,
 * chosen by the Data string: the Base client list, or the merchant list of the Posten or Bbs
 * section named by Client. Base client edits carry over into the PSP configs. Inserting a client
 * creates its Posten or Bbs section with one default merchant. Renaming clones that section under
 * the new name, and deleting removes it. Client must be set before any Posten or Bbs request,
 * because it names the section those methods read and write. A Data value that matches none of the
 * three constants makes select return null and the edits return 0.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Xml.Linq;
using Galbemex.Payment;
using Galbemex.Payment.Base;
using Galbemex.Payment.Bbs;
using Galbemex.Payment.Posten;

namespace Galbemex.Payment.Admin
{
    public class CustomDataSourceView : DataSourceView
    {
        /// <summary>
        /// These three strings are the only Data values that route a request, matched
        /// case-sensitively. The same constants are compared with a client's Psp to decide which
        /// PSP config follows a Base change.
        /// </summary>
        const string BASE = "Base";
        const string BBS = "Bbs";
        const string POSTEN = "Posten";
        public CustomDataSourceView(IDataSource owner, string name)
            : base(owner, name)
        {
        }
        /// <summary>
        /// Data chooses the store for every Execute method. Client is the section name that the
        /// Posten and Bbs methods pass to GetSection.
        /// </summary>
        public string Data { private get; set; }
        public string Client { get; set; }
        /// <summary>
        /// These return true whatever Data holds, so a bound control offers editing even when Data
        /// matches nothing; the Execute methods then report 0 rows.
        /// </summary>
        public override bool CanDelete { get { return true; } }
        public override bool CanUpdate { get { return true; } }
        public override bool CanInsert { get { return true; } }
        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            switch (this.Data)
            {
                case BASE: return SelectBase();
                case POSTEN: return SelectPosten();
                case BBS: return SelectBbs();
            }
            return null;
        }
        /// <summary>
        /// The result is the affected-row count: 1 when the change was applied, 0 when it was
        /// refused, the target was not found, or Data matched nothing.
        /// </summary>
        protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            switch (this.Data)
            {
                case BASE: return UpdateBase(keys, values, oldValues);
                case POSTEN: return UpdatePosten(keys, values, oldValues);
                case BBS: return UpdateBbs(keys, values, oldValues);
            }
            return 0;
        }
        protected override int ExecuteInsert(IDictionary values)
        {
            switch (this.Data)
            {
                case BASE: return InsertBase(values);
                case POSTEN: return InsertPosten(values);
                case BBS: return InsertBbs(values);
            }
            return 0;
        }
        protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues)
        {
            switch (this.Data)
            {
                case BASE: return DeleteBase(keys, oldValues);
                case POSTEN: return DeletePosten(keys, oldValues);
                case BBS: return DeleteBbs(keys, oldValues);
            }
            return 0;
        }
        private static IEnumerable SelectBase()
        {
            return Base.Config.GetConfig().GetSection().Clients;
        }
        /// <summary>
        /// A change of Psp is refused: old "Bbs" and new "Posten" returns 0. The comparison trims
        /// and ignores case, so " bbs" against "Bbs" is allowed.
        /// </summary>
        private static int UpdateBase(IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            string oldPsp = oldValues["Psp"].ToString().Trim();
            string newPsp = values["Psp"].ToString().Trim();
            if (!oldPsp.Equals(newPsp, System.StringComparison.OrdinalIgnoreCase))
                return 0;
            Client client = Base.Config.GetConfig().GetSection().Clients[keys["Key"].ToString().Trim()];
            if (client == null) 
                return 0;
            // Only ASCII letters, digits and underscore survive, so "my shop-1" becomes "myshop1".
            // This cleaned name is stored and also used to name the PSP section.
            string newName = Regex.Replace(values["Name"].ToString().Trim(), @"[^A-Za-z0-9_]", ""); 
            client.Key = keys["Key"] == null ? null : keys["Key"].ToString().Trim();
            client.Name = values["Name"] == null ? null : newName;
            client.Psp = values["Psp"] == null ? null : values["Psp"].ToString().Trim();
            // A missing password becomes an empty string, while the other missing text fields
            // become null.
            client.Password = values["Password"] == null ? "" : values["Password"].ToString().Trim();
            client.Role = values["Role"] == null ? null : values["Role"].ToString().Trim();
            // Missing flags default to false; a present value must be a boxed bool for the cast to
            // work.
            client.Disabled = values["Disabled"] != null && (bool)values["Disabled"];
            client.Trace = values["Trace"] != null && (bool)values["Trace"];
            client.TestMode = values["TestMode"] != null && (bool)values["TestMode"];
            client.Disconnected = values["Disconnected"] != null && (bool)values["Disconnected"];
            // A rename only counts when the names differ ignoring case, so "Shop" to "shop" clones
            // nothing. The switch on Psp is case-sensitive, so the PSP section is cloned to the
            // new name only when Psp exactly equals "Posten" or "Bbs".
            string oldName = oldValues["Name"].ToString().Trim();
            if (!oldName.Equals(newName, System.StringComparison.OrdinalIgnoreCase))
                switch (values["Psp"].ToString().Trim())
                {
                    case POSTEN:
                        Posten.Config.GetConfig().CloneSection(oldName, newName, true);
                        break;
                    case BBS:
                        Bbs.Config.GetConfig().CloneSection(oldName,
                            newName, true);
                        break;
                }
            return 1;
        }
        /// <summary>
        /// The client is filled the same way as in UpdateBase, but no Key is assigned. It is added
        /// to the Base clients before its PSP section is built.
        /// </summary>
        private int InsertBase(IDictionary values)
        {
            Client client = new Client();
            string newName = Regex.Replace(values["Name"].ToString().Trim(), @"[^A-Za-z0-9_]", ""); 
            client.Name = values["Name"] == null ? null : newName;
            client.Psp = values["Psp"] == null ? null : values["Psp"].ToString().Trim();
            client.Password = values["Password"] == null ? "" : values["Password"].ToString().Trim();
            client.Role = values["Role"] == null ? null : values["Role"].ToString().Trim();
            client.Disabled = values["Disabled"] != null && (bool)values["Disabled"];
            client.Trace = values["Trace"] != null && (bool)values["Trace"];
            client.TestMode = values["TestMode"] != null && (bool)values["TestMode"];
            client.Disconnected = values["Disconnected"] != null && (bool)values["Disconnected"];
            Base.Config.GetConfig().GetSection().Clients.Add(client);

            // create client posten or bbs section
            Merchant merchant = new Merchant()
            {
                Id = "MERCHANT",
                Currency = "NOK"
            };
            // Each new section gets exactly one merchant, which the keep-one-merchant rule in
            // DeletePosten and DeleteBbs then preserves. Its secret word or password is set to
            // empty. Any other Psp creates no section, but the method still returns 1.
            switch (client.Psp)
            {
                case POSTEN:
                    Posten.Config.GetConfig().AddSection(client.Name);
                    Posten.Config.GetConfig().GetSection(client.Name).Merchants.Add(merchant);
                    Posten.Config.GetConfig().GetSection(client.Name).SecretWord.Value = "";
                    break;
                case BBS:
                    Bbs.Config.GetConfig().AddSection(client.Name);
                    Bbs.Config.GetConfig().GetSection(client.Name).Merchants.Add(merchant);
                    Bbs.Config.GetConfig().GetSection(client.Name).Password.Value = "";
                    break;
            }
            return 1;
        }
        /// <summary>
        /// Counts the clients that share the deleted client's Psp, compared case-sensitively and
        /// untrimmed. The last client of a Psp cannot be deleted: with two Bbs clients, one may go
        /// (count 2); with one, the method returns 0.
        /// </summary>
        private int DeleteBase(IDictionary keys, IDictionary oldValues)
        {
            int count = 0;
            foreach (object obj in Base.Config.GetConfig().GetSection().Clients)
            {
                if (((Client)obj).Psp.Equals(oldValues["Psp"].ToString()))
                    count++;
            }
            if (count <= 1)
                return 0;
            Base.Config.GetConfig().GetSection().Clients.Remove(keys["Key"].ToString().Trim());
            // The section removed is the one named by the client's old Name, matching the name
            // used when it was created or cloned.
            switch (oldValues["Psp"].ToString())
            {
                case POSTEN:
                    Posten.Config.GetConfig().RemoveSection(oldValues["Name"].ToString().Trim());
                    break;
                case BBS:
                    Bbs.Config.GetConfig().RemoveSection(oldValues["Name"].ToString().Trim());
                    break;
            }
            return 1;
        }

        private IEnumerable SelectPosten()
        {
            return Posten.Config.GetConfig().GetSection(Client).Merchants;
        }
        /// <summary>
        /// The merchant is found by its trimmed key in the Client section; a missing key yields 0
        /// and changes nothing.
        /// </summary>
        private int UpdatePosten(IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            Merchant merchant = Posten.Config.GetConfig().GetSection(Client).Merchants[keys["Key"].ToString().Trim()];
            if (merchant == null) 
                return 0;
            merchant.Currency = values["Currency"] == null ? null : values["Currency"].ToString().Trim();
            merchant.Id = values["Id"] == null ? null : values["Id"].ToString().Trim();
            merchant.Disabled = values["Disabled"] != null && (bool)values["Disabled"];
            return 1;
        }
        private int InsertPosten(IDictionary values)
        {
            Merchant merchant = new Merchant();
            merchant.Currency = values["Currency"] == null ? null : values["Currency"].ToString().Trim();
            merchant.Id = values["Id"] == null ? null : values["Id"].ToString().Trim();
            merchant.Disabled = values["Disabled"] != null && (bool)values["Disabled"];
            Posten.Config.GetConfig().GetSection(Client).Merchants.Add(merchant);
            return 1;
        }
        /// <summary>
        /// A section left with exactly one merchant refuses the delete and returns 0, so every
        /// section keeps at least one merchant.
        /// </summary>
        private int DeletePosten(IDictionary keys, IDictionary oldValues)
        {
            if (Posten.Config.GetConfig().GetSection(Client).Merchants.Count == 1)
                return 0;
            Posten.Config.GetConfig().GetSection(Client).Merchants.Remove(keys["Key"].ToString().Trim());
            return 1;
        }

        /// <summary>
        /// The Bbs methods mirror the Posten ones, acting on the Bbs config section named by
        /// Client.
        /// </summary>
        private IEnumerable SelectBbs()
        {
            return Bbs.Config.GetConfig().GetSection(Client).Merchants;
        }
        private int UpdateBbs(IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            Merchant merchant = Bbs.Config.GetConfig().GetSection(Client).Merchants[keys["Key"].ToString().Trim()];
            if (merchant == null) 
                return 0;
            merchant.Currency = values["Currency"] == null ? null : values["Currency"].ToString().Trim();
            merchant.Id = values["Id"] == null ? null : values["Id"].ToString().Trim();
            merchant.Disabled = values["Disabled"] != null && (bool)values["Disabled"];
            return 1;
        }
        private int InsertBbs(IDictionary values)
        {
            Merchant merchant = new Merchant();
            merchant.Currency = values["Currency"] == null ? null : values["Currency"].ToString().Trim();
            merchant.Id = values["Id"] == null ? null : values["Id"].ToString().Trim();
            merchant.Disabled = values["Disabled"] != null && (bool)values["Disabled"];            
            Bbs.Config.GetConfig().GetSection(Client).Merchants.Add(merchant);
            return 1;
        }
        private int DeleteBbs(IDictionary keys, IDictionary oldValues)
        {
            if (Bbs.Config.GetConfig().GetSection(Client).Merchants.Count == 1)
                return 0;
            Bbs.Config.GetConfig().GetSection(Client).Merchants.Remove(keys["Key"].ToString().Trim());
            return 1;
        }
    }
}

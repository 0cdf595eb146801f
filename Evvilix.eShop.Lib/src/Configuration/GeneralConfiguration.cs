/*
 * Holds the shop-wide settings: ERP client and repository, administrator and sender mail
 * addresses, mail template names, guest user data, cache lifetimes, and login and order flags.
 * With no XML attributes on its members, XmlSerializer writes each public property as an element,
 * except the XmlIgnore Guid. Join lays a custom configuration over this one: a string setting is
 * taken only when the custom value is not null, while every number, flag and enum is copied
 * unconditionally. GetObjectByGuid answers only for this object, since it owns no child nodes.
 */
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Utils;
using System.Xml.Serialization;

namespace Evvilix.eShop.Lib.Configuration
{
    [System.Serializable]
    public class GeneralConfiguration : IGuidSupport
    {
        private ErpClientType m_ClientType;
        private string m_strAdminEmail;
        private string m_strClient;
        private string m_strCustomerNoGuest;
        private string m_strDefaultCurrency;
        private string m_strGuestWebUser;
        private string m_strMailAttestConfirmedTemplate;
        private string m_strMailAttestDeniedTemplate;
        private string m_strMailAttestPendingTemplate;
        private string m_strMailUserPasswordTemplate;
        private string m_strNewUserTemplate;
        private string m_strOrderCopyEmail;
        private string m_strOrderSubject;
        private string m_strRepository;
        private string m_strSenderEmail;
        private string m_strSenderName;

        public GeneralConfiguration()
        {
            // Guid is XmlIgnore, and XmlSerializer builds objects through this constructor, so a
            // configuration read from XML gets a new Guid each time it is loaded.
            Guid = System.Guid.NewGuid().ToString();
            // These two are the only non-zero defaults set here; a deserialized file overrides
            // them when it carries its own elements.
            NewUserImportProfile = 5;
            GuestUserPriceMethod = PriceCalculationMethod.Standard;
        }

        public string Client {
            get
            {
                return this.m_strClient;
            }
            set
            {
                // Every string setting passes through Utilities.SetString on write, and the stored
                // result is what Join later tests against null.
                this.m_strClient = Utilities.SetString(value);
            }
        }

        /// <summary>
        /// An enum, so Join copies it even when the custom configuration holds the default value.
        /// </summary>
        public ErpClientType ClientType {
            get { return this.m_ClientType; }
            set { this.m_ClientType = value; }
        }

        public string Repository {
            get
            {
                return this.m_strRepository;
            }
            set
            {
                this.m_strRepository = Utilities.SetString(value);
            }
        }

        public string AdminEmail {
            get
            {
                return this.m_strAdminEmail;
            }
            set
            {
                this.m_strAdminEmail = Utilities.SetString(value);
            }
        }

        public string CustomerNoGuest 
        {
            get
            {
                return this.m_strCustomerNoGuest;
            }
            set
            {
                this.m_strCustomerNoGuest = Utilities.SetString(value);
            }
        }

        public string DefaultCurrency 
        {
            get
            {
                return this.m_strDefaultCurrency;
            }
            set
            {
                this.m_strDefaultCurrency = Utilities.SetString(value);
            }
        }

        public string GuestWebUser 
        {
            get
            {
                return this.m_strGuestWebUser;
            }
            set
            {
                this.m_strGuestWebUser = Utilities.SetString(value);
            }
        }

        public string MailUserPasswordTemplate {
            get
            {
                return this.m_strMailUserPasswordTemplate;
            }
            set
            {
                this.m_strMailUserPasswordTemplate = Utilities.SetString(value);
            }
        }

        public string MailAttestPendingTemplate {
            get
            {
                return this.m_strMailAttestPendingTemplate;
            }
            set
            {
                this.m_strMailAttestPendingTemplate = Utilities.SetString(value);
            }
        }

        public string MailAttestDeniedTemplate {
            get
            {
                return this.m_strMailAttestDeniedTemplate;
            }
            set
            {
                this.m_strMailAttestDeniedTemplate = Utilities.SetString(value);
            }
        }

        public string MailAttestConfirmedTemplate
        {
            get
            {
                return this.m_strMailAttestConfirmedTemplate;
            }
            set
            {
                this.m_strMailAttestConfirmedTemplate = Utilities.SetString(value);
            }
        }

        public string NewUserTemplate {
            get
            {
                return this.m_strNewUserTemplate;
            }
            set
            {
                this.m_strNewUserTemplate = Utilities.SetString(value);
            }
        }

        public string OrderSubject {
            get
            {
                return this.m_strOrderSubject;
            }
            set
            {
                this.m_strOrderSubject = Utilities.SetString(value);
            }
        }

        public string SenderEmail {
            get
            {
                return this.m_strSenderEmail;
            }
            set
            {
                this.m_strSenderEmail = Utilities.SetString(value);
            }
        }

        public string SenderName {
            get
            {
                return this.m_strSenderName;
            }
            set
            {
                this.m_strSenderName = Utilities.SetString(value);
            }
        }

        public string OrderCopyEmail {
            get
            {
                return this.m_strOrderCopyEmail;
            }
            set
            {
                this.m_strOrderCopyEmail = Utilities.SetString(value);
            }
        }

        /// <summary>
        /// The numeric and flag settings below are auto-properties with no range checks; unless
        /// set, they default to zero or false.
        /// </summary>
        public int ArticleNumberOfRows {
            get;
            set;
        }

        public int LoginMode {
            get;
            set;
        }

        public int ShowStockBalanceAs {
            get;
            set;
        }

        public int SortOrderArticle {
            get;
            set;
        }

        public bool AllowAbandonedCart {
            get;
            set;
        }

        public bool BlockLogin {
            get;
            set;
        }

        public bool BROnLine {
            get;
            set;
        }

        public bool DirectOrder {
            get;
            set;
        }

        public bool HtmlPart {
            get;
            set;
        }

        public bool OpenWebShop {
            get;
            set;
        }

        public bool OrderCopy {
            get;
            set;
        }

        public bool UseNTSecurity {
            get;
            set;
        }

        public int CachePriceLifeTime {
            get;
            set;
        }

        public int CacheStockLifeTime {
            get;
            set;
        }

        public bool CreateCustomerYesNo {
            get;
            set;
        }

        public CreditControl CreditControlFlags {
            get;
            set;
        }

        public bool OrderAttestation {
            get;
            set;
        }

        public int NewUserImportProfile {
            get;
            set;
        }

        /// <summary>
        /// Starts as PriceCalculationMethod.Standard; Join replaces it with the custom value
        /// unconditionally.
        /// </summary>
        public PriceCalculationMethod GuestUserPriceMethod {
            get;
            set;
        }
        /// <summary>
        /// Kept out of XML; only the constructor or a caller sets it.
        /// </summary>
        [XmlIgnore]
        public string Guid {
            get;
            set;
        }

        public bool AllowSitesOnDifferentPorts { get; set; }

        public bool UseHttps { get; set; }

        public int DefaultDeliveryDays { get; set; }

        public bool SkipDeliveryOnWeekends { get; set; }

        public bool UseGuestWebUserCache { get; set; }

        public bool OrderConfirmationDisableUserControlIncludes { get; set; }

        public bool SupportUnitAmount { get; set; }

        /// <summary>
        /// There are no nested objects to search, so any other guid returns null.
        /// </summary>
        public object GetObjectByGuid(string guid) {
            if (Guid == guid) {
                return this;
            }

            return null;
        }

        /// <summary>
        /// customConfig must not be null, because it is read without a check. Strings use ??, so a
        /// null custom value keeps ours: a null SenderName leaves the current name. Every
        /// value-type setting is overwritten, so a custom config that never set BlockLogin resets
        /// it to false, and one built by this constructor brings NewUserImportProfile 5 and
        /// Standard pricing back.
        /// </summary>
        public void Join(GeneralConfiguration customConfig) {
            // Because of ??, a custom configuration can change a string setting but never clear it
            // back to null.
            AdminEmail = customConfig.AdminEmail ?? AdminEmail;
            AllowAbandonedCart = customConfig.AllowAbandonedCart;
            ArticleNumberOfRows = customConfig.ArticleNumberOfRows;
            BlockLogin = customConfig.BlockLogin;
            BROnLine = customConfig.BROnLine;
            CachePriceLifeTime = customConfig.CachePriceLifeTime;
            CacheStockLifeTime = customConfig.CacheStockLifeTime;
            Client = customConfig.Client ?? Client;
            ClientType = customConfig.ClientType;
            CreateCustomerYesNo = customConfig.CreateCustomerYesNo;
            CreditControlFlags = customConfig.CreditControlFlags;
            CustomerNoGuest = customConfig.CustomerNoGuest ?? CustomerNoGuest;
            DefaultCurrency = customConfig.DefaultCurrency ?? DefaultCurrency;
            DirectOrder = customConfig.DirectOrder;
            GuestWebUser = customConfig.GuestWebUser ?? GuestWebUser;
            HtmlPart = customConfig.HtmlPart;
            LoginMode = customConfig.LoginMode;
            MailAttestConfirmedTemplate = customConfig.MailAttestConfirmedTemplate ?? MailAttestConfirmedTemplate;
            MailAttestDeniedTemplate = customConfig.MailAttestDeniedTemplate ?? MailAttestDeniedTemplate;
            MailAttestPendingTemplate = customConfig.MailAttestPendingTemplate ?? MailAttestPendingTemplate;
            MailUserPasswordTemplate = customConfig.MailUserPasswordTemplate ?? MailUserPasswordTemplate;
            NewUserImportProfile = customConfig.NewUserImportProfile;
            NewUserTemplate = customConfig.NewUserTemplate ?? NewUserTemplate;
            OpenWebShop = customConfig.OpenWebShop;
            OrderAttestation = customConfig.OrderAttestation;
            OrderCopy = customConfig.OrderCopy;
            OrderCopyEmail = customConfig.OrderCopyEmail ?? OrderCopyEmail;
            OrderSubject = customConfig.OrderSubject ?? OrderSubject;
            Repository = customConfig.Repository ?? Repository;
            SenderEmail = customConfig.SenderEmail ?? SenderEmail;
            SenderName = customConfig.SenderName ?? SenderName;
            UseNTSecurity = customConfig.UseNTSecurity;
            GuestUserPriceMethod = customConfig.GuestUserPriceMethod;
            UseHttps = customConfig.UseHttps;
            AllowSitesOnDifferentPorts = customConfig.AllowSitesOnDifferentPorts;
            DefaultDeliveryDays = customConfig.DefaultDeliveryDays;
            SkipDeliveryOnWeekends = customConfig.SkipDeliveryOnWeekends;
            UseGuestWebUserCache = customConfig.UseGuestWebUserCache;
            OrderConfirmationDisableUserControlIncludes = customConfig.OrderConfirmationDisableUserControlIncludes;
            // Each setting is assigned independently, so the order of these lines does not affect
            // the result.
            SupportUnitAmount = customConfig.SupportUnitAmount;
        }
    }
}

/*
 * Plain settings holder: every property is a read-write auto-property with no checks, so values
 * are kept exactly as assigned.
 */
using Evvilix.eShop.Lib.Configuration;


namespace Evvilix.eShop.Web.Admin.DataClasses
{
    public class BasicWizardData
    {
        /// <summary>
        /// Strings start as "" rather than null, and LoginMode starts at -1 rather than an int's
        /// default 0. The bools stay false, NewUserImportProfile stays 0 and GuestUserPriceMethod
        /// keeps the enum's zero value.
        /// </summary>
        public BasicWizardData()
        {
            LoginMode = -1;
            EmailUserLoginTemplate = "";
            EmailOrderCopyEmail = "";
            EmailOrderSubject = "";
            EmailSenderName = "";
            EmailSenderEMail = "";
            EmailAdminEMail = "";
            CultureDefault = "";
            Cultures = "";
            TemplateWebUser = "";
            GuestWebUser = "";
        }

        public int LoginMode { get; set; }

        public bool OpenWebShop { get; set; }

        public bool CreateCustomer { get; set; }

        public string GuestWebUser { get; set; }

        public string TemplateWebUser { get; set; }

        public string Cultures { get; set; }

        public string CultureDefault { get; set; }

        public string EmailAdminEMail { get; set; }

        public string EmailSenderEMail { get; set; }

        public string EmailSenderName { get; set; }

        public bool EmailHtmlPart { get; set; }

        public string EmailOrderSubject { get; set; }

        public bool EmailOrderCopy { get; set; }

        public string EmailOrderCopyEmail { get; set; }

        public string EmailUserLoginTemplate { get; set; }

        public int NewUserImportProfile { get; set; }

        public PriceCalculationMethod GuestUserPriceMethod { get; set; }
    }
}

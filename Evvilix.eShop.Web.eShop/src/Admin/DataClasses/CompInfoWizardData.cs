/*
 * Carries company details as string properties: contact data, four groups (About, Shipping,
 * Payment, Returns) each with the same Type, Title, Desc and Url quartet, and three logo values.
 * Each property only reads and writes its own backing field. There is no validation and no
 * coupling between properties, so callers may fill them in any order.
 */
namespace Evvilix.eShop.Web.Admin.DataClasses
{
    public class CompInfoWizardData
    {
        /// <summary>
        /// Every backing field starts as "", so a fresh instance never returns null. A setter
        /// stores whatever it is given, null included, so that guarantee lasts only until a caller
        /// assigns null.
        /// </summary>
        private string m_AboutDesc ="";
        private string m_AboutTitle = "";
        private string m_AboutType = "";
        private string m_AboutUrl = "";
        private string m_CompanyName = "";
        private string m_eMail = "";
        private string m_Logo = "";
        private string m_LogoBg = "";
        private string m_LogoEnd = "";
        private string m_PaymentDesc = "";
        private string m_PaymentTitle = "";
        private string m_PaymentType = "";
        private string m_PaymentUrl = "";
        private string m_Phone = "";
        private string m_ReturnsDesc = "";
        private string m_ReturnsTitle = "";
        private string m_ReturnsType = "";
        private string m_ReturnsUrl = "";
        private string m_ShippingDesc = "";
        private string m_ShippingTitle = "";
        private string m_ShippingType = "";
        private string m_ShippingUrl = "";


        /// <summary>
        /// The public name keeps its lowercase leading letter, and since C# names are
        /// case-sensitive, callers must use exactly eMail.
        /// </summary>
        public string eMail
        {
            get { return m_eMail; }
            set { m_eMail = value; }
        }

        public string Phone
        {
            get { return m_Phone; }
            set { m_Phone = value; }
        }

        public string CompanyName
        {
            get { return m_CompanyName; }
            set { m_CompanyName = value; }
        }

        /// <summary>
        /// This is the first of four parallel groups. Shipping, Payment and Returns below repeat
        /// the same Type, Title, Desc and Url order, each with separate fields, so changing one
        /// group never touches another.
        /// </summary>
        public string AboutType
        {
            get { return m_AboutType; }
            set { m_AboutType = value; }
        }

        public string AboutTitle
        {
            get { return m_AboutTitle; }
            set { m_AboutTitle = value; }
        }

        public string AboutDesc
        {
            get { return m_AboutDesc; }
            set { m_AboutDesc = value; }
        }

        public string AboutUrl
        {
            get { return m_AboutUrl; }
            set { m_AboutUrl = value; }
        }

        /// <summary>
        /// The Shipping group follows the same four-property pattern as About.
        /// </summary>
        public string ShippingType
        {
            get { return m_ShippingType; }
            set { m_ShippingType = value; }
        }

        public string ShippingTitle
        {
            get { return m_ShippingTitle; }
            set { m_ShippingTitle = value; }
        }

        public string ShippingDesc
        {
            get { return m_ShippingDesc; }
            set { m_ShippingDesc = value; }
        }

        public string ShippingUrl
        {
            get { return m_ShippingUrl; }
            set { m_ShippingUrl = value; }
        }

        public string PaymentType
        {
            get { return m_PaymentType; }
            set { m_PaymentType = value; }
        }

        public string PaymentTitle
        {
            get { return m_PaymentTitle; }
            set { m_PaymentTitle = value; }
        }

        public string PaymentDesc
        {
            get { return m_PaymentDesc; }
            set { m_PaymentDesc = value; }
        }

        public string PaymentUrl
        {
            get { return m_PaymentUrl; }
            set { m_PaymentUrl = value; }
        }

        public string ReturnsType
        {
            get { return m_ReturnsType; }
            set { m_ReturnsType = value; }
        }

        public string ReturnsTitle
        {
            get { return m_ReturnsTitle; }
            set { m_ReturnsTitle = value; }
        }

        public string ReturnsDesc
        {
            get { return m_ReturnsDesc; }
            set { m_ReturnsDesc = value; }
        }

        public string ReturnsUrl
        {
            get { return m_ReturnsUrl; }
            set { m_ReturnsUrl = value; }
        }

        /// <summary>
        /// The three logo values are independent strings, and nothing here links Logo to LogoBg or
        /// LogoEnd.
        /// </summary>
        public string Logo
        {
            get { return m_Logo; }
            set { m_Logo = value; }
        }

        public string LogoBg
        {
            get { return m_LogoBg; }
            set { m_LogoBg = value; }
        }

        public string LogoEnd
        {
            get { return m_LogoEnd; }
            set { m_LogoEnd = value; }
        }
    }
}

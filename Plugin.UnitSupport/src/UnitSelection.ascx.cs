/*
 * Renders a unit picker for one article. Page_Load wraps the Xml fragment in a root element to
 * fill XmlData and issues a fresh Gid, and SelectFirstElemet marks only the first option it is
 * asked about as selected.
 */
using System;
using System.Xml.Linq;
using Evvilix.eShop.Web.eShop.Controls;

namespace Plugin.UnitSupport
{
    public class UnitSelection : BaseControl
    {
        private string _number = null;
        public string Number
        {
            // An explicitly set number wins; otherwise the artno request value is used.
            get { return _number ?? Request["artno"]; }
            set { _number = value; }
        }

        public bool Slim { get; set; }

        public string Xml { get; set; }

        public XDocument XmlData { get; set; }

        private bool Selected { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(Xml))
            {
                XmlData = XDocument.Parse(String.Format("<root>{0}</root>", Xml));
            }

            Gid = Guid.NewGuid().ToString();
        }

        public string Gid { get; set; }

        protected string SelectFirstElemet()
        {
            if (Selected)
            {
                return String.Empty;
            }

            // The flag lasts for the control's lifetime, so only the first call returns the
            // attribute and every later call returns an empty string.
            Selected = true;
            return "selected='selected'";
        }
    }
}

/*
 * Quantity editor for one cart line. Page_Load loads the article by Number, parses its UnitInfo
 * into Xml and picks the UT element whose UnitTypeNo equals UnitType. From that element it takes
 * the unit's factor, method and name, or it falls back to the article's default unit text.
 * ComputedAmount converts the entered amount with that factor, and IsEnabled uses the same Xml to
 * decide whether the editor applies.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Convert;
using Evvilix.eShop.Web.eShop.Controls;

namespace Plugin.UnitSupport
{
    public class UpdateAmount : BaseControl
    {
        private string _id;

        private string _gid;
        public string Gid
        {
            // Generated once and cached, so repeated reads, including those through Id, return the
            // same value.
            get { return _gid ?? (_gid = Guid.NewGuid().ToString()); }
            set { _gid = value; }
        }

        public string Id
        {
            get { return _id ?? String.Concat("amount-", Gid); }
            set { _id = value; }
        }

        public bool ReadOnly { get; set; }

        public string Amount { get; set; }

        public string Number { get; set; }

        public string UnitType { get; set; }

        public int LineNo { get; set; }

        public XDocument Xml { get; set; }

        public XElement UnitInfo { get; set; }

        public decimal ComputedAmount
        {
            get
            {
                // Both parses accept a comma as the decimal mark and yield zero on failure. For
                // example, Amount "2,5" with Factor "4" gives 2.5 / 4 = 0.625, or 2.5 * 4 = 10
                // when UseDivision is set. A missing or zero factor returns the amount unchanged.
                decimal amount;
                decimal.TryParse(Amount.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out amount);

                if (Factor == null)
                {
                    return amount;
                }

                decimal divFactor;
                decimal.TryParse(Factor.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out divFactor);

                if (divFactor.Equals(decimal.Zero))
                {
                    return amount;
                }

                if (UseDivision)
                {
                    return amount * divFactor;
                }

                return amount / divFactor;
            }
        }

        public string Factor { get; set; }

        public string Tekst { get; set; }

        public bool UseDivision { get; set; }

        public bool IsEnabled
        {
            get
            {
                // Missing unit XML, or a root with no child elements, disables the editor before
                // the unit rule is checked.
                if (Xml?.Element("root") == null)
                {
                    return false;
                }
                if (Xml?.Element("root")?.HasElements != true)
                {
                    return false;
                }

                //unitType er det ordre vi har kopiert fra artikkelen og som er tilknyttet denne instansen av "oppdater antall".
                //regelen er at det skal vises når ikke annen enn baseenheten er valgt fra før.
                return !SelectedUnitIsNotBaseUnit();
            }
        }

        private bool SelectedUnitIsNotBaseUnit()
        {
            // Only the first UT whose UnitInSales attribute is "2" is considered. The result is
            // true only when that element's UnitTypeNo equals this line's UnitType.
            var e = Xml.Element("root")?.Elements("UT")?.FirstOrDefault(x => x.Attribute("UnitInSales").Value.Equals("2"));
            if (e == null)
            {
                return false;
            }
            var a = e.Attribute("UnitTypeNo");
            return a != null && a.Value.Equals(UnitType);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            var article = MainClass.CreateDataClass("article");
            article.bdSetFilterCondition(ArticleFields.Number, Number);

            // True when the requery succeeded.
            var error = article.bdRequeryFilterCondition() == 0;

            if (error && article.bdFetchFirst() == 0)
            {
                string unitInfo = article["UnitInfo"].Convert<string>();
                if (!string.IsNullOrEmpty(unitInfo))
                {
                    Xml = XDocument.Parse("<root>" + unitInfo + "</root>");

                    UnitInfo = Xml
                        .Element("root")?
                        .Elements("UT")?
                        .FirstOrDefault(x => x.Attribute("UnitTypeNo")?.Value.Equals(UnitType) ?? false);

                    // A matching unit counts only if it has a Name. Otherwise, and also when
                    // UnitInfo is empty, Tekst falls back to DefaultUnitText and Factor is not set
                    // here.
                    if (UnitInfo?.Attribute("Name")?.Value != null)
                    {
                        Factor = UnitInfo.Attribute("Factor")?.Value;
                        UseDivision = UnitInfo.Attribute("Method")?.Value.Equals("1") ?? false;
                        Tekst = UnitInfo.Attribute("Name")?.Value;
                        return;
                    }
                }

                Tekst = article["DefaultUnitText"].Convert<string>();
            }
        }
    }
}

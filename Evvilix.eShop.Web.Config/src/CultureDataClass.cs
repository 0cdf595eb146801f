/*
 * Lists the site's configured cultures as rows of a browse table, optionally limited to enabled or
 * disabled ones. The constructor fixes five columns named after CultureFields members. Each
 * requery appends one row per matching culture through FillTable, taking the language and region
 * codes from the language mapping whose ISO code matches the culture name. bdInitData clears the
 * rows, bdGetValue reads a field back by its CultureFields number, and GetObjectIdFromKeyword
 * turns a keyword into that number.
 */
namespace Evvilix.eShop.Web.Config
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Evvilix.eShop.Lib.Configuration;
    using Evvilix.Sys.Lib.Collection;
    using Evvilix.Sys.Lib.Convert;
    using Evvilix.Sys.Lib.Globalization;
    using Evvilix.Sys.Lib.Log;
    using Evvilix.Sys.Lib.Utils;

    using ICollection = System.Collections.ICollection;
    using Evvilix.eShop.Web.Base;

    public class CultureDataClass : BaseTableDataClass
    {
        /// <summary>
        /// CultureDataClass constructor
        /// </summary>
        public CultureDataClass(BaseServer baseserver, ComponentID compID)
            : base(baseserver, compID)
        {
            // The column names are the CultureFields member names; LanguageCode is the only
            // integer column and EnableState the only boolean one.
            BrowseTable = new BrowseDataTable(MainClass.Library.CultureInfo);
            BrowseTable.Columns.Add(CultureFields.Name.ToString(), typeof(string));
            BrowseTable.Columns.Add(CultureFields.DisplayName.ToString(), typeof(string));
            BrowseTable.Columns.Add(CultureFields.LanguageCode.ToString(), typeof(int));
            BrowseTable.Columns.Add(CultureFields.EnableState.ToString(), typeof(bool));
            BrowseTable.Columns.Add(CultureFields.RegionCode.ToString(), typeof(string));
        } // End CultureDataClass constructor


        /// <summary>
        /// Overide base KeywordEnum
        /// </summary>
        public override Type KeywordEnum
        {
            get
            {
                return typeof(CultureFields);
            }
        } // End of Overide base KeywordEnum


        /// <summary>
        /// Return integer from enumerate
        /// </summary>
        /// <param name="keyword">string</param>
        /// <returns>integer</returns>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            // Parsing ignores case and also accepts numeric text, so "displayname" resolves, and
            // so does the member's number given as text; an unknown keyword gives 0.
            if (Enum.TryParse(keyword, true, out CultureFields id))
            {
                return (int)id;
            }

            return 0;
        } // End of override base Component's GetObjectIdFromKeyword


        /// <summary>
        /// Initialize data
        /// </summary>        
        public override void bdInitData()
        {
            base.bdInitData();

            // A requery only appends rows, so clearing here stops cultures from an earlier pass
            // from being listed twice.
            BrowseTable.Clear();
        } // End bdInitData


        /// <summary>
        /// Override base method bdRequeryFilterCondition
        /// </summary>
        /// <returns>errorcode</returns>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            ErrorCodes errorCode = base.bdRequeryFilterCondition();

            // is enabled
            if (bdGetFilterCondition(CultureFields.EnableState) is string enabled)
            {
                // Filter text that converts to 1 lists only enabled cultures; any other converted
                // value, such as "0", lists only disabled ones.
                bool boolean = enabled.Convert<int>(0, null) == 1;
                foreach (Culture culture in Domain.Site.Cultures)
                {
                    if (culture.Enabled == boolean)
                    {
                        FillTable(culture);
                    }
                }
            }
            else
            {
                // Without a string EnableState filter, every site culture is listed.
                FillTable((ICollection)Domain.Site.Cultures);
            }

            // The base requery's code is returned unchanged, because filling the table adds no
            // error of its own.
            return errorCode;
        } // End of method bdRequeryFilterCondition


        /// <summary>
        /// Override GetValue
        /// </summary>
        /// <param name="field">Value of enum CultureFields</param>
        /// <returns>object</returns>
        public override object bdGetValue(int field)
        {
            // Without a table there is nothing to read, so null is returned.
            if (BrowseTable != null)
            {
                return BrowseTable.GetValue((CultureFields)field);
            }

            return null;
        } // End of Override GetValue


        private void FillTable(Culture culture)
        {
            if (culture != null)
            {
                // A row is added even when no language mapping or text is found, and those columns
                // stay unset for that culture.
                BrowseTable.AddNewRow();
                BrowseTable.SetValue(CultureFields.Name, culture.Name);
                BrowseTable.SetValue(CultureFields.EnableState, culture.Enabled);
                // The mapping is found by the culture name, so a culture named "sv-SE" takes
                // LanguageCode and IsoRegionName from the mapping with that ISO code.
                LanguageMapping langMap = Domain.LanguageMappings.FindByLanguageIsoCode(culture.Name);
                if (langMap != null)
                {
                    BrowseTable.SetValue(CultureFields.LanguageCode, langMap.LanguageCode);
                    BrowseTable.SetValue(CultureFields.RegionCode, langMap.IsoRegionName);
                }

                if (culture.Text != null)
                {
                    string displayName = culture.Text.TextValues.GetText(null, null);
                    BrowseTable.SetValue(CultureFields.DisplayName, displayName);
                }
            }
        } // End of FillTable (default)


        public ErrorCodes FillTable(ICollection cultures)
        {
            // A null collection adds nothing, and NoError is returned for any input.
            if (cultures != null)
            {
                foreach (Culture culture in cultures)
                {
                    FillTable(culture);
                }
            }

            return ErrorCodes.NoError;
        } // End of FillTable (from list)        
    }
}

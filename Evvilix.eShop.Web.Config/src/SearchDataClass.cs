/*
 * Exposes the configured searches as browse rows with Name, Title and Field columns. On requery,
 * the table is filled with either the one search named by the SearchName filter or with every
 * configured search. Null and disabled searches are skipped. bdGetValue then reads a SearchFields
 * value from the current row. Requery only appends rows; bdInitData is the step that empties the
 * table, so it belongs before a fresh requery.
 */
using System;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Collection;
using System.Collections;

namespace Evvilix.eShop.Web.Config
{
    /// <summary>
    /// This class provides the underlying logic to support datafields from data in the system.xml configuration file
    /// </summary>
    public class SearchDataClass : BaseTableDataClass
    {
        public SearchDataClass(BaseServer baseserver, ComponentID compID)
            : base(baseserver, compID)
        {
            // The table is built with the library culture, and its three columns are the only
            // values a row carries.
            BrowseTable = new BrowseDataTable(MainClass.Library.CultureInfo);
            BrowseTable.Columns.Add("Name", typeof(string));
            BrowseTable.Columns.Add("Title", typeof(string));
            BrowseTable.Columns.Add("Field", typeof(string));
        }

        public override Type KeywordEnum
        {
            get { return typeof(SearchFields); }
        }

        /// <summary>
        /// Parsing ignores case and also accepts numeric strings such as "2"; any keyword that does
        /// not parse yields 0.
        /// </summary>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            SearchFields enu;
            if (Enum.TryParse(keyword, true, out enu))
            {
                return (int)enu;
            }
            return 0;
        }

        public override void bdInitData()
        {
            base.bdInitData();
            BrowseTable.Clear();
        }

        public override ErrorCodes bdRequeryFilterCondition()
        {
            ErrorCodes retcode = base.bdRequeryFilterCondition();

            // A filter value that is not a string counts as absent, so the table is filled with
            // all searches instead of one.
            string searchName = bdGetFilterCondition(SearchFields.SearchName) as string;

            if (searchName != null)
            {
                // When the name lookup yields nothing that is a Search, no row is added.
                Search search = Domain.Configuration.Searches[searchName] as Search;
                if (search != null)
                {
                    FillTable(search);
                }
            }
            else
            {
                FillTable(Domain.Configuration.Searches);
            }


            HasSortOrder();



            return retcode;
        }

        public override object bdGetValue(int objectId)
        {
            // The id is cast straight to SearchFields and read from the current row of the browse
            // table.
            if (BrowseTable != null)
                return BrowseTable.GetValue(((SearchFields)objectId));

            return null;
        }


        /// <summary>
        /// Adds one row for an enabled search. The title is resolved for the current culture and
        /// the user's groups, and the search name is used when no title text comes back. Null or
        /// disabled input adds nothing and returns DataFieldValueMissing.
        /// </summary>
        private ErrorCodes FillTable(Search search)
        {
            if (search != null && search.Enabled)
            {
                BrowseTable.AddNewRow();

                BrowseTable.SetValue(SearchFields.SearchName, search.Name);
                BrowseTable.SetValue(SearchFields.Field, search.SearchField);

                string text = null;
                if (search.Title != null)
                {
                    text = search.Title.TextValues.GetText(MainClass.Library.CurrentCulture, MainClass.Library.eShopSession.User.UserGroups);
                }
                if (text == null)
                    text = search.Name;

                BrowseTable.SetValue(SearchFields.Title, text);

                return ErrorCodes.NoError;
            }

            return ErrorCodes.DataFieldValueMissing;
        }

        /// <summary>
        /// The result of each per-search fill is discarded, so this returns NoError even when some
        /// searches were skipped, and also for a null collection. An element that is not a Search
        /// throws InvalidCastException in the foreach.
        /// </summary>
        public ErrorCodes FillTable(ICollection searches)
        {
            if (searches != null)
            {
                foreach (Search search in searches)
                {
                    FillTable(search);
                }
            }

            return ErrorCodes.NoError;
        }
    }
}

/*
 * Fills a browse table with configured show elements for the current user and serves its values to
 * the page. It has two modes. With a ShowElementName filter it adds that one element. Otherwise it
 * builds a grid of rows × columns slots: each slot takes an element pinned to that slot, else a
 * random unpinned element, else an empty row. bdRequeryFilterCondition must run first, because it
 * stores the user culture and groups that IsValidElement and AddElement read. bdGetValue answers
 * row-position flags for the grid, ERP stock, price and article values looked up by the current
 * row's article number, and plain column values. ShowElementComparer sorts elements by slot number
 * so that AddCollection can take each slot's block from the front of the list.
 */
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.Sys.Lib.Collection;
using System;
using System.Collections;
using System.Data;
using System.Linq;

namespace Evvilix.eShop.Web.Config
{
    public class ShowElementDataClass : BaseTableDataClass
    {
        private string m_UserCulture;
        private string[] m_UserGroups;

        /// <summary>
        /// Defines the browse table's columns once per instance, and every later method reads and
        /// writes rows by these names. ArticleNumber and the ERP article columns have no column
        /// here; AddElement and _GetValueFromErp set them through SetValue with a true third
        /// argument.
        /// </summary>
        public ShowElementDataClass(BaseServer baseserver, ComponentID compId)
            : base(baseserver, compId)
        {
            BrowseTable = new BrowseDataTable(MainClass.Library.CultureInfo);

            // Add column for identification of show element object.
            BrowseTable.Columns.Add(ShowElementFields.ShowElementGuid.ToString(), typeof(string));

            // Add column for identification of show element object. (also ShowElementGuid: no unique constraint)
            BrowseTable.Columns.Add(ShowElementFields.ShowElementName.ToString(), typeof(string));

            // Add column for link information of show element.
            BrowseTable.Columns.Add(ShowElementFields.LinkValue.ToString(), typeof(string));
            BrowseTable.Columns.Add(ShowElementFields.LinkType.ToString(), typeof(string));
            BrowseTable.Columns.Add(ShowElementFields.LinkTarget.ToString(), typeof(string));

            // Add column for image file guid of show element object.
            BrowseTable.Columns.Add(ShowElementFields.FileGuid.ToString(), typeof(string));

            // Add title and heading columns of show element object.
            BrowseTable.Columns.Add(ShowElementFields.Title.ToString(), typeof(string));
            BrowseTable.Columns.Add(ShowElementFields.Heading.ToString(), typeof(string));

            // Add individual show element configuration field: ShowInArea.
            BrowseTable.Columns.Add(ShowElementFields.ShowInArea.ToString(), typeof(int));

            // Add text column of show element object.
            BrowseTable.Columns.Add(ShowElementFields.Description.ToString(), typeof(string));

            // Add column for show element type of element.
            BrowseTable.Columns.Add(ShowElementFields.ElementType.ToString(), typeof(string));

            // Add individual show element configuration fields: UseErpImage and UseErpDescription.
            BrowseTable.Columns.Add(ShowElementFields.UseErpImage.ToString(), typeof(bool));
            BrowseTable.Columns.Add(ShowElementFields.UseErpDescription.ToString(), typeof(bool));
        }

        public override Type KeywordEnum
        {
            get { return typeof(ShowElementFields); }
        }

        /// <summary>
        /// Matching ignores case, so "showelementname" resolves to ShowElementName. A keyword that
        /// is not in ShowElementFields returns 0.
        /// </summary>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            ShowElementFields field;
            if (Enum.TryParse(keyword, true, out field))
                return (int)field;
            return 0;
        }

        /// <summary>
        /// Initializes the data class according to DataObject settings.
        /// </summary>
        public override void bdInitData()
        {
            base.bdInitData();
            // Removes rows left over from an earlier query, so a new requery does not add to stale
            // rows.
            BrowseTable.Clear();
        }

        /// <summary>
        /// Requeries filter condition and fills the table with the show elements to display.
        /// </summary>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            ErrorCodes resultValue = base.bdRequeryFilterCondition();

            // Get user culture.
            m_UserCulture = MainClass.Library.CurrentCulture;

            // Get user groups.
            m_UserGroups = MainClass.Library.eShopSession.User.UserGroups;

            // Filter configuration elements:
            bool found = false;
            // The "as string" cast turns a missing filter, or one that is not a string, into null,
            // which selects collection mode.
            string showElementName = bdGetFilterCondition(ShowElementFields.ShowElementName) as string;

            //
            // Show only selected element.
            //
            if (showElementName != null)
            {
                // Show selected element?
                var showElement = Domain.Configuration.ShowElements[showElementName] as ShowElement;
                if (IsValidElement(showElement))
                    found = AddElement(showElement);
            }
            //
            // Show element collection.
            //
            else
            {
                // Get show area to show element collection.
                var area = bdGetFilterCondition(ShowElementFields.Area) as string;

                // Show element collection.
                found = AddCollection(Domain.Configuration.ShowElements, area);
            }

            // In collection mode AddCollection may have added only empty placeholder rows.
            // Clearing them means that "nothing valid" reaches the page as an empty table, not as
            // a grid of blanks.
            if (!found)
                BrowseTable.Clear();

            return resultValue;
        }

        public override object bdGetValue(int objectId)
        {
            if (BrowseTable == null)
                return null;

            switch (objectId)
            {
                case (int)ShowElementFields.AtEndOfRow:
                    // Position is zero-based. With 3 columns, positions 2, 5, 8 report true here,
                    // and AtStartOfRow below reports true at 0, 3, 6.
                    return (BrowseTable.Position + 1) % Domain.Configuration.ShowWindowConfiguration.NumberOfColumns == 0;
                case (int)ShowElementFields.AtStartOfRow:
                    return BrowseTable.Position % Domain.Configuration.ShowWindowConfiguration.NumberOfColumns == 0;

                // Erp values
                case (int)ShowElementFields.AvailableStock:
                    // Each stock and price case calls the ERP again with the current row's
                    // ArticleNumber and the same fixed arguments. A null lookup result returns
                    // null instead of a member value.
                    var articleStock = ErpServerCommon.GetStock(BrowseTable.GetValue(ShowElementFields.ArticleNumber) as string);
                    return articleStock != null ? articleStock.AvailableStock : (object)null;
                case (int)ShowElementFields.PhysicalStock:
                    var articleStock2 = ErpServerCommon.GetStock(BrowseTable.GetValue(ShowElementFields.ArticleNumber) as string);
                    return articleStock2 != null ? articleStock2.PhysicalStock : (object)null;
                case (int)ShowElementFields.Price:
                    var agreedPrice = ErpServerCommon.GetAgreedPrice(BrowseTable.GetValue(ShowElementFields.ArticleNumber) as string, 1, false);
                    return agreedPrice != null ? agreedPrice.Price : (object)null;
                case (int)ShowElementFields.GrossPrice:
                    var agreedPrice2 = ErpServerCommon.GetAgreedPrice(BrowseTable.GetValue(ShowElementFields.ArticleNumber) as string, 1, false);
                    return agreedPrice2 != null ? agreedPrice2.GrossPrice : (object)null;
                case (int)ShowElementFields.CustomerPrice:
                    var agreedPrice3 = ErpServerCommon.GetAgreedPrice(BrowseTable.GetValue(ShowElementFields.ArticleNumber) as string, 1, false);
                    return agreedPrice3 != null ? agreedPrice3.CustomerPrice : (object)null;
                case (int)ShowElementFields.CustomerGrossPrice:
                    var agreedPrice4 = ErpServerCommon.GetAgreedPrice(BrowseTable.GetValue(ShowElementFields.ArticleNumber) as string, 1, false);
                    return agreedPrice4 != null ? agreedPrice4.CustomerGrossPrice : (object)null;
                case (int)ShowElementFields.Currency:
                    var agreedPrice5 = ErpServerCommon.GetAgreedPrice(BrowseTable.GetValue(ShowElementFields.ArticleNumber) as string, 1, false);
                    return agreedPrice5 != null ? agreedPrice5.Currency : (object)null;
                case (int)ShowElementFields.NoteFile:
                    // These three values go through _GetValueFromErp, which stores the fetched
                    // value in the row instead of asking the ERP on every read.
                    return _GetValueFromErp("NoteFile");
                case (int)ShowElementFields.PictureFile:
                    return _GetValueFromErp("PictureFile");
                case (int)ShowElementFields.ArticleName:
                    return _GetValueFromErp("ArticleName");
            }

            // Every other id is read straight from the column named by the matching
            // ShowElementFields member.
            return BrowseTable.GetValue((ShowElementFields)objectId);
        }

        /// <summary>
        /// An element passes only if it is non-null and enabled, today lies inside FromDate..ToDate
        /// (both ends inclusive), and it is available to one of the cached user groups. The
        /// category check runs only when a category is passed, and single-element mode never passes
        /// one.
        /// </summary>
        private bool IsValidElement(ShowElement showElement, string showInCategory = null)
        {
            // Validate configuration.
            if (showElement != null
                && showElement.Enabled
                && DateTime.Today >= showElement.FromDate
                && DateTime.Today <= showElement.ToDate
                && showElement.IsAvailableForGroup(m_UserGroups))
            {
                // If no category specified no more validation (show always).
                if (showInCategory == null)
                    return true;

                // Check category.
                return showElement.IsEqualCategory(showInCategory);
            }

            return false;
        }

        private bool AddElement(ShowElement showElement)
        {
            // A row is added even for a null element, so that AddCollection can fill a grid slot
            // with an empty placeholder. Only a non-null element returns true.
            DataRow row = BrowseTable.AddNewRow();

            if (showElement != null)
            {
                BrowseTable.SetValue(ShowElementFields.ShowElementGuid, showElement.Guid.ToString());
                BrowseTable.SetValue(ShowElementFields.ShowElementName, showElement.Name);
                BrowseTable.SetValue(ShowElementFields.ShowInArea, showElement.ShowInArea);
                BrowseTable.SetValue(ShowElementFields.ElementType, showElement.ElementType.ToString());
                BrowseTable.SetValue(ShowElementFields.UseErpImage, showElement.UseErpImage);
                BrowseTable.SetValue(ShowElementFields.UseErpDescription, showElement.UseErpDescription);

                // Title
                if (showElement.Title != null)
                {
                    // The localized text is chosen by the culture and groups cached in
                    // bdRequeryFilterCondition. Before that method runs, both fields are still
                    // null.
                    var title = showElement.Title.TextValues.GetText(m_UserCulture, m_UserGroups);
                    BrowseTable.SetValue(ShowElementFields.Title, title);
                }

                // Heading
                if (showElement.Heading != null)
                {
                    var heading = showElement.Heading.TextValues.GetText(m_UserCulture, m_UserGroups);
                    BrowseTable.SetValue(ShowElementFields.Heading, heading);
                }

                // Description
                if (showElement.Description != null)
                {
                    var description = showElement.Description.TextValues.GetText(m_UserCulture, m_UserGroups);
                    BrowseTable.SetValue(ShowElementFields.Description, description);
                }

                // Image
                if (showElement.Image != null && showElement.Image.ImageFiles.Count > 0)
                {
                    // FileGuid is set only when the image has at least one file, so an image with
                    // no files looks like no image at all.
                    BrowseTable.SetValue(ShowElementFields.FileGuid, showElement.Image.Guid);
                }

                // Link data
                if (!Link.IsNullOrEmpty(showElement.Link))
                {
                    // The URL comes from the IUrlProvider resolved from Domain, and this happens
                    // only when the link is neither null nor empty.
                    BrowseTable.SetValue(ShowElementFields.LinkValue, Domain.Resolve<IUrlProvider>().GetUri(showElement.Link));
                    BrowseTable.SetValue(ShowElementFields.LinkType, showElement.Link.LinkType.ToString());
                    BrowseTable.SetValue(ShowElementFields.LinkTarget, showElement.Link.Target);

                    // For product links the link URL is stored as the row's ArticleNumber. All the
                    // ERP lookups in bdGetValue and _GetValueFromErp are keyed on that value.
                    if (showElement.Link.LinkType == LinkType.Product)
                        BrowseTable.SetValue(ShowElementFields.ArticleNumber, showElement.Link.Url, true);
                }

                // Commits the values just set, so the new row starts out with no pending changes.
                row.AcceptChanges();
                return true;
            }

            row.AcceptChanges();
            return false;
        }

        /// <summary>
        /// Always adds exactly rows × columns rows when showElements is not null, and returns true
        /// if at least one real element was placed. Every item must be a ShowElement, or the
        /// foreach cast throws. The category string is passed on to IsValidElement.
        /// </summary>
        public bool AddCollection(ICollection showElements, string showInCategory)
        {
            bool found = false;

            if (showElements != null)
            {
                var data = new ArrayList();
                var collectionElements = new ArrayList();
                // Worked example: 2 rows and 3 columns give 6 slots. Elements pinned to slots 1–6
                // go into data, elements with ShowInArea 0 go into collectionElements, and any
                // other number (negative or above 6) is dropped.
                int numberOfElements = Domain.Configuration.ShowWindowConfiguration.NumberOfRows * Domain.Configuration.ShowWindowConfiguration.NumberOfColumns;

                // Create list of valid elements.
                //
                // This list should contain all valid elements that
                // should be shown in area configured 1 to n (at
                // least one) or n + 1 (undefined number).
                foreach (ShowElement showElement in showElements)
                {
                    if (IsValidElement(showElement, showInCategory))
                    {
                        if (showElement.ShowInArea > 0 && showElement.ShowInArea <= numberOfElements)
                            data.Add(showElement);
                        else if (showElement.ShowInArea == 0)
                            collectionElements.Add(showElement);
                    }
                }

                // Sort the list (number ascending).
                data.Sort(new ShowElementComparer());

                // Add
                var randomizer = new Random();
                // Trace with data areas [1,1,3] and collectionElements [A]. Slot 1 picks one of
                // its two elements and removes both. Slot 2 finds area 3 at the front (index 0)
                // and takes A. Slot 3 takes the area-3 element. Slots 4–6 get empty rows.
                for (int area = 1; area <= numberOfElements; area++)
                {
                    // Check if elements are configured to show in the area.
                    int index = 0;
                    // Because data is sorted ascending and earlier slots' blocks have already been
                    // removed, the elements for this slot (if any) sit at the front. index ends as
                    // the size of that block.
                    while (index < data.Count && ((ShowElement)data[index]).ShowInArea == area)
                        index++;

                    // Add a random selected element.
                    if (index > 0)
                    {
                        // Exactly one element of the block is chosen at random. The whole block is
                        // then removed so that the others can never fill a later slot.
                        AddElement((ShowElement)data[randomizer.Next(index)]);

                        // Remove area elements.
                        data.RemoveRange(0, index);

                        found = true;
                    }
                    // Add a random element from collection elements.
                    else if (collectionElements.Count > 0)
                    {
                        index = randomizer.Next(collectionElements.Count);
                        // The unpinned element is removed after use, so no element appears twice
                        // in the grid.
                        AddElement((ShowElement)collectionElements[index]);

                        // Remove collection element.
                        collectionElements.RemoveAt(index);

                        found = true;
                    }
                    // Add an empty element.
                    else
                    {
                        AddElement(null);
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Fetches the ERP value when the row has no such column yet or the column is unchanged,
        /// and writes it into the row. If the column has already been changed, the stored value is
        /// returned instead, so edits are not overwritten. An empty article number returns null
        /// without storing anything.
        /// </summary>
        private object _GetValueFromErp(string columnName)
        {
            object value = null;

            // Get value from erp if not exists or not modified.
            // Otherwise (already loaded and modified...)
            // do not override modifications.
            if (BrowseTable.IndexOf(columnName) == -1 || !BrowseTable.IsColumnChanged(columnName))
            {
                string articleNumber = bdGetString((int)ShowElementFields.ArticleNumber);
                if (!string.IsNullOrEmpty(articleNumber))
                {
                    value = ErpServerCommon.GetArticleValue(columnName, articleNumber, true);
                    BrowseTable.SetValue(columnName, value, true);
                }
            }
            else
            {
                value = BrowseTable.GetValue(columnName);
            }

            return value;
        }
    }

    /// <summary>
    /// Helper class for <see cref="ShowElement"/> collections.
    /// </summary>
    internal class ShowElementComparer : IComparer
    {
        /// <summary>
        /// Null sorts before any element. Non-null elements are ordered by ShowInArea ascending, so
        /// elements that share a slot compare equal.
        /// </summary>
        int IComparer.Compare(object x, object y)
        {
            var showElement1 = (ShowElement)x;
            var showElement2 = (ShowElement)y;

            // ShowElement is null
            if (showElement1 == null)
            {
                if (showElement2 == null)
                    return 0;

                return -1;
            }
            else if (showElement2 == null)
            {
                return 1;
            }

            // Compare show area number.
            if (showElement1.ShowInArea > showElement2.ShowInArea)
                return 1;
            else if (showElement1.ShowInArea < showElement2.ShowInArea)
                return -1;

            return 0;
        }
    }
}

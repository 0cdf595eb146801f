/*
 * Answers the eShop.Product "GetProductGroups" request with a tree of product groups. The
 * request's ErpSystem picks either the Global or the Business article service, whose DataTables
 * become flat ProductGroupItem lists. _BuildProductTree links these into a ProductGroup by
 * matching each item's Tag to a parent Id, starting from 0 at the root. If the request also
 * carries an earlier ProductGroup, shop-side settings of matching items are carried into the fresh
 * tree before it goes into the response body. On any failure an error is written into the response
 * and logged, and the handler returns without setting ErrorCode 0 or a ProductGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

using Evvilix.Fusion.Lib;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Adapter
{
    /// <summary>
    /// This is the service provider of the eShop adapter. This section allows you to
    /// add more services to the adapter.
    /// </summary>
    public class ProductServices : AdapterService
    {
        // constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public ProductServices(IFusionServer server, eShopAdapter parent)
            : base(@"eShop.Product", server)
        {
            // add methods
            AddMethod(@"GetProductGroups", null, typeof(IMessageBody), (request, response, adapterService, session) => GetProductGroups(request, response, adapterService, session), true);
        }
        // methods
        /// <summary>
        /// Get product groups.
        /// </summary>
        private void GetProductGroups(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // check parameters.
            var a_OptErpSystem = (ErpClientType)request.Body[@"ErpSystem"];
            // The earlier group tree is optional: the "as" cast gives null when it is absent or of
            // another type, and the merge below is then skipped.
            var a_OptProdGroup = request.Body[@"ProductGroup"] as ProductGroup;
            ProductGroup result;

            // Each branch returns null after writing its own error into the response; any other
            // ErpSystem value is rejected here before any request is sent.
            switch (a_OptErpSystem)
            {
                case ErpClientType.GalbemexBusiness:
                    result = _GetBusinessProductGroups(response, session);
                    break;
                case ErpClientType.GalbemexGlobal:
                    result = _GetGlobalProductGroups(response, session);
                    break;
                default:
                    string l_ErrorString = eShopError.SetError(response, eShopErrorCode.IllegalParameter, "ErpSystem, expected Global/Business");
                    Logging.Log(LogContent.Error, l_ErrorString);
                    return;
            }

            // A null result means the fetch failed and its helper has already written and logged
            // an error; this adds a further "Import failed" error and leaves the response body
            // without a ProductGroup.
            if (result == null)
            {
                string l_ErrorString = eShopError.SetError(response, eShopErrorCode.UnexpectedResult, "Import failed");
                Logging.Log(LogContent.Error, l_ErrorString);
                return;
            }

            // merge old settings with new.
            if (a_OptProdGroup != null)
            {
                // join
                foreach (ProductGroupItem newItem in result.ProductGroupItems)
                {
                    // The match uses ErpId together with GlobalLevel because Global numbers
                    // intermediate and sub groups in their own ranges. For example, main group 5
                    // and intermediate group 5 share ErpId 5 but differ in level. If nothing
                    // matches, the old group is looked up by the new item's Id; a miss there
                    // leaves the new item as it came from the ERP.
                    ProductGroupItem oldItem = a_OptProdGroup.ProductGroupItems.Cast<ProductGroupItem>().FirstOrDefault(item => item.ErpId == newItem.ErpId && item.GlobalLevel == newItem.GlobalLevel) ?? a_OptProdGroup[newItem.Id];

                    if (oldItem == null)
                    {
                        continue;
                    }

                    // Main groups keep the Enabled value just read from the ERP's
                    // ShowInShoppingCart. All other items take the old shop setting, which
                    // overrides the Enabled they inherited from their parent in _BuildProductTree.
                    if (newItem.GlobalLevel != ProductGroupLevel.MainGroups)
                    {
                        newItem.Enabled = oldItem.Enabled;
                    }
                    // Memo, sort order, user groups and icon choice are shop-side settings that
                    // the ERP query does not deliver, so they come from the old item.
                    newItem.Memo = oldItem.Memo;
                    newItem.SortOrder = oldItem.SortOrder;
                    newItem.UserGroups = oldItem.UserGroups;
                    newItem.UseStandardIcon = oldItem.UseStandardIcon;
                    // Images are cloned so the returned tree does not share image objects with the
                    // tree passed in the request.
                    if (oldItem.GroupImage != null)
                    {
                        newItem.GroupImage = oldItem.GroupImage.Clone();
                    }
                    if (oldItem.IconImage != null)
                    {
                        newItem.IconImage = oldItem.IconImage.Clone();
                    }
                    if (oldItem.Title != null)
                    {
                        // The old title is cloned and the ERP title joined into that copy, so the
                        // earlier group's Title object stays untouched; a new item without a title
                        // simply takes the old one.
                        var l_MergeTitle = oldItem.Title.Clone();
                        if (newItem.Title != null)
                        {
                            l_MergeTitle.Join(newItem.Title);
                        }
                        newItem.Title = l_MergeTitle;
                    }
                    // The ERP name wins; the old name is used only when the ERP row gave none.
                    if (newItem.Name == null)
                    {
                        newItem.Name = oldItem.Name;
                    }
                }
            }

            // ok
            response.Head.ErrorCode = 0;
            // Only reached on success, after ErrorCode has been set to 0.
            response.Body[@"ProductGroup"] = result;
        }

        /// <summary>
        /// Get product groups from Galbemex Global.
        /// </summary>
        private ProductGroup _GetGlobalProductGroups(IMessage response, IFusionSession session)
        {
            // query
            IMessage request = new Message(MessageType.Request, new MessageBody(), MyAddress, new Address(@"Global.Article"),
                @"GetProductGroups", session.SessionId);
            // The request is sent to the Global.Article service with a timeout value of 25000.
            request.Head.SameThread = true;
            IMessage answer = MyEndpoint.SendMessage(request, 25000);

            // A null answer means no reply came within the timeout, while a reply with a nonzero
            // ErrorCode is a failure reported by Global; both set an error and return null.
            if (answer != null)
            {
                if (answer.Head.ErrorCode != 0)
                {
                    string l_ErrorString = string.Format(@"Could not retrieve ProductGroups from Global: Error #{0} : {1}",
                        answer.Head.ErrorCode, answer.Head.ErrorMessage);
                    string l_RetErrorString = eShopError.SetError(response, eShopErrorCode.UnexpectedResult, l_ErrorString);
                    Logging.Log(LogContent.Error, l_RetErrorString);
                    return null;
                }
            }
            else
            {
                string l_ErrorString = FusionTexts.SetError(response, FusionErrorCode.NoAnswerFromAddress, @"Fetching ProductGroups from Global");
                Logging.Log(LogContent.Error, l_ErrorString);
                return null;
            }

            // extract result
            ProductGroup prodGroup = new ProductGroup(@"Galbemex Global Product Groups");
            var items = new List<ProductGroupItem>();
            // Main, intermediate and sub group numbers come from separate Global tables and may
            // overlap. Because _BuildProductTree finds parents by Id, each level is later shifted
            // into its own range.
            int lMaxMainGroupNo = 0, lMaxIntermediateGroupNo = 0, lMinIntermediateGroupNo = 0;
            int lMaxSubGroupNo = 0, lMinSubGroupNo = 0;
            {
                // The first three passes only collect the highest and lowest number of each level;
                // the rows are read again below to build the items.
                var mainGroups = new BrowseDataTable(answer.Body[@"MainGroup"] as DataTable);
                while (mainGroups.FetchNext())
                {
                    int lNo = mainGroups.GetValue(@"MainGroupNo").Convert(0);
                    lMaxMainGroupNo = Math.Max(lNo, lMaxMainGroupNo);
                }

                var intermediateGroups = new BrowseDataTable(answer.Body[@"IntermediateGroup"] as DataTable);
                while (intermediateGroups.FetchNext())
                {
                    int lNo = intermediateGroups.GetValue(@"IntermediateGroupNo").Convert(0);
                    lMaxIntermediateGroupNo = Math.Max(lNo, lMaxIntermediateGroupNo);
                    lMinIntermediateGroupNo = Math.Min(lNo, lMinIntermediateGroupNo);
                }

                var subGroups = new BrowseDataTable(answer.Body[@"SubGroup"] as DataTable);
                while (subGroups.FetchNext())
                {
                    int lNo = subGroups.GetValue(@"SubGroupNo").Convert(0);
                    lMaxSubGroupNo = Math.Max(lNo, lMaxSubGroupNo);
                    lMinSubGroupNo = Math.Min(lNo, lMinSubGroupNo);
                }

                // handle group numbers control
                if (lMaxMainGroupNo >= lMinIntermediateGroupNo)
                {
                    // The offset is the next full thousand above the highest main group number.
                    // For example, with highest main group 2500, (2500 / 1000 + 1) * 1000 = 3000,
                    // so intermediate group 12 gets Id 3012. The min and max are shifted as well,
                    // so the sub group check below compares shifted intermediate numbers.
                    prodGroup.IntermediateGroupAdd = (lMaxMainGroupNo / 1000 + 1) * 1000;
                    lMinIntermediateGroupNo += prodGroup.IntermediateGroupAdd;
                    lMaxIntermediateGroupNo += prodGroup.IntermediateGroupAdd;
                }

                if (lMaxIntermediateGroupNo >= lMinSubGroupNo)
                {
                    // Continuing the example, if the highest intermediate number was 450 it is now
                    // 3450, giving SubGroupAdd (3450 / 1000 + 1) * 1000 = 4000.
                    prodGroup.SubGroupAdd = (lMaxIntermediateGroupNo / 1000 + 1) * 1000;
                    lMinSubGroupNo += prodGroup.SubGroupAdd;
                    lMaxSubGroupNo += prodGroup.SubGroupAdd;
                }

                // main groups
                items.Capacity = mainGroups.Rows.Count + intermediateGroups.Rows.Count + subGroups.Rows.Count;
                // Rewinds the browser, which the scan above ran to its end, so FetchNext starts
                // again from the first row.
                mainGroups.FetchNone();
                while (mainGroups.FetchNext())
                {
                    // Main groups keep their unshifted number as Id. Tag holds the parent main
                    // group number, so a main group with parent 0 hangs directly under the root.
                    // Enabled here is the ERP's ShowInShoppingCart flag.
                    ProductGroupItem newItem = new ProductGroupItem()
                    {
                        Name = mainGroups.GetValue(@"Name").Convert<string>(),
                        Id = mainGroups.GetValue(@"MainGroupNo").Convert(0),
                        ErpId = mainGroups.GetValue(@"MainGroupNo").Convert(0),
                        Tag = mainGroups.GetValue(@"ParentMainGroupNo").Convert(0),
                        Enabled = mainGroups.GetValue(@"ShowInShoppingCart").Convert<bool>(),
                        GlobalLevel = ProductGroupLevel.MainGroups
                    };
                    items.Add(newItem);
                }

                // intermediate groups
                intermediateGroups.FetchNone();
                while (intermediateGroups.FetchNext())
                {
                    // Intermediate groups use the shifted number as Id and the raw number as
                    // ErpId; Tag is the main group number, which matches a main group's Id
                    // unchanged.
                    ProductGroupItem newItem = new ProductGroupItem()
                    {
                        Enabled = true,
                        Name = intermediateGroups.GetValue(@"Name").Convert<string>(),
                        Id = intermediateGroups.GetValue(@"IntermediateGroupNo").Convert(0) + prodGroup.IntermediateGroupAdd,
                        ErpId = intermediateGroups.GetValue(@"IntermediateGroupNo").Convert(0),
                        Tag = intermediateGroups.GetValue(@"MainGroupNo").Convert(0),
                        GlobalLevel = ProductGroupLevel.IntermediateGroups
                    };
                    // A Tag of 0 or less would place the group at the root or nowhere, so such
                    // rows are left out.
                    if (newItem.Tag > 0) // skip erroneous groups
                    {
                        items.Add(newItem);
                    }
                }

                // sub groups
                subGroups.FetchNone();
                while (subGroups.FetchNext())
                {
                    // Sub groups get the shifted Id, while Tag is read as the raw intermediate
                    // number and only shifted once the row has passed the check below.
                    ProductGroupItem newItem = new ProductGroupItem()
                    {
                        Enabled = true,
                        Name = subGroups.GetValue(@"Name").Convert<string>(),
                        Id = subGroups.GetValue(@"SubGroupNo").Convert(0) + prodGroup.SubGroupAdd,
                        ErpId = subGroups.GetValue(@"SubGroupNo").Convert(0),
                        Tag = subGroups.GetValue(@"IntermediateGroupNo").Convert(0),
                        GlobalLevel = ProductGroupLevel.SubGroups
                    };
                    if (newItem.Tag > 0) // skip erroneous groups
                    {
                        // Shifting by the same offset as the intermediate Ids makes Tag point at
                        // the intermediate item; in the example, intermediate number 12 becomes
                        // Tag 3012.
                        newItem.Tag += prodGroup.IntermediateGroupAdd; // pointer to intermediate group
                        items.Add(newItem);
                    }
                }

                // ok, build tree
                _BuildProductTree(prodGroup, items.ToArray(), 0);
                return prodGroup;
            }
        }

        /// <summary>
        /// Get product groups from Galbemex Business. 
        /// </summary>
        private ProductGroup _GetBusinessProductGroups(IMessage response, IFusionSession session)
        {
            // query
            IMessage request = new Message(MessageType.Request, new MessageBody(), MyAddress, new Address(@"Business.Article"),
                @"GetProductGroups", session.SessionId);
            // The Business path uses Business.Article and handles a missing or failed answer the
            // same way as the Global path.
            request.Head.SameThread = true;
            IMessage answer = MyEndpoint.SendMessage(request, 25000);

            if (answer != null)
            {
                if (answer.Head.ErrorCode != 0)
                {
                    string l_ErrorString = string.Format(@"Could not retrieve ProductGroups from Business: Error #{0} : {1}",
                        answer.Head.ErrorCode, answer.Head.ErrorMessage);
                    string l_RetErrorString = eShopError.SetError(response, eShopErrorCode.UnexpectedResult, l_ErrorString);
                    Logging.Log(LogContent.Error, l_RetErrorString);
                    return null;
                }
            }
            else
            {
                string l_ErrorString = FusionTexts.SetError(response, FusionErrorCode.NoAnswerFromAddress, @"Fetching ProductGroups from Business");
                Logging.Log(LogContent.Error, l_ErrorString);
                return null;
            }

            // extract result
            var resultTable = answer.Body[@"Groups"] as DataTable; // a tree structure
            // Business must return a "Groups" table; without it the call counts as a bad parameter
            // and returns null.
            if (resultTable == null)
            {
                string l_ErrorString = eShopError.SetError(response, eShopErrorCode.IllegalParameter, @"Groups");
                Logging.Log(LogContent.Error, l_ErrorString);
                return null;
            }

            // Localized titles are optional; when "Texts" is absent, items keep a null Title.
            var texts = answer.Body["Texts"] as DataTable;

            // copy to tree.
            var resultBrowser = new BrowseDataTable(resultTable);
            ProductGroup prodGroup = new ProductGroup(@"Galbemex Business Product Groups");
            var items = new List<ProductGroupItem>(resultBrowser.Rows.Count);
            while (resultBrowser.FetchNext())
            {
                // Business has a single numbering, so Id and ErpId are both PrCatNo with no
                // offset, and Tag is the parent number MainPrC. GlobalLevel stays at its default
                // here, so the merge matches Business items on ErpId and that default level.
                ProductGroupItem newItem = new ProductGroupItem()
                {
                    Enabled = true,
                    Name = resultBrowser.GetValue(@"Descr").Convert<string>(),
                    Id = resultBrowser.GetValue(@"PrCatNo").Convert(0),
                    ErpId = resultBrowser.GetValue(@"PrCatNo").Convert(0),
                    Tag = resultBrowser.GetValue(@"MainPrC").Convert(0),
                    MemoFile = resultBrowser.GetValue(@"NoteNm").Convert<string>(),
                    GroupImageFile = resultBrowser.GetValue(@"PictFNm").Convert<string>(),
                };
                if (texts != null && texts.Rows.Count > 0)
                {
                    // DataTable.Select filters the text rows by TxtNo equal to this group's
                    // number; a Title object is created only when at least one row matches.
                    var localizedTitles = texts.Select($"TxtNo = {newItem.Id}");
                    if (localizedTitles.Length > 0)
                    {
                        newItem.Title = new Text();
                        foreach (var titleItem in localizedTitles)
                        {
                            string txt = titleItem["Txt"].Convert(string.Empty);
                            string culture = titleItem["Culture"].Convert(string.Empty);
                            // One text value is added per culture row, with null passed as the
                            // middle argument.
                            newItem.Title.TextValues.Add(culture, null, txt);
                        }
                    }
                }

                items.Add(newItem);
            }

            // ok, build tree
            _BuildProductTree(prodGroup, items.ToArray(), 0);
            return prodGroup;
        }
        
        /// <summary>
        /// Build product group tree. Recursive.
        /// </summary>
        private static void _BuildProductTree(ProductGroup prodGroup, IEnumerable<ProductGroupItem> items, int nodeId)
        {
            // Each call places every item whose Tag equals nodeId under that node and then
            // recurses with the item's own Id, so the tree is built top-down. Each level scans the
            // whole item list again.
            foreach (ProductGroupItem item in items.Where(t => t.Tag == nodeId))
            {
                prodGroup.SetProductGroupItem(item, nodeId);

                // followers?
                if (item.Parent != null && item.Parent != prodGroup.RootItem)
                {
                    // Parents are placed before their children, so a child below the first level
                    // copies its parent's final Enabled value; a disabled main group thus disables
                    // everything beneath it. Items placed directly under the root keep their own
                    // value.
                    item.Enabled = item.Parent.Enabled;
                }

                _BuildProductTree(prodGroup, items, item.Id);
            }
        }

    }
}

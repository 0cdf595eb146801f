/*
 * Builds an in-memory browse table of configured images and serves its values by field id.
 * bdRequeryFilterCondition takes the images of the module named in the filter, or the global image
 * list when no such module exists. It narrows them by name prefix and exact name, then appends one
 * row per image whose file is found, in SortOrder order. bdInitData empties the table before a new
 * load, and bdGetValue reads columns back, computing Description and UseGallery on the fly.
 * _GetValueFromErp fills a column from the ERP once and keeps the result in the table.
 */
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Log;
using LightInject;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Evvilix.eShop.Web.Base;
using System.Collections;
using Evvilix.eShop.Lib.Configuration;
using System.Reflection;
using Evvilix.eShop.Web.Base.Extensions;

namespace Evvilix.eShop.Web.Config;

public class ImageDataClass : BaseTableDataClass
{
    public ImageDataClass(BaseServer baseserver, ComponentID componentId) : base(baseserver, componentId)
    {
        // Columns are named after ImageFields members, so the enum-keyed SetValue and GetValue
        // calls below find them; UseGallery is never filled and is computed in bdGetValue.
        BrowseTable = new BrowseDataTable(MainClass.Library.CultureInfo);
        BrowseTable.Columns.Add(ImageFields.Module.ToString(), typeof(string));
        BrowseTable.Columns.Add(ImageFields.Name.ToString(), typeof(string));
        BrowseTable.Columns.Add(ImageFields.OutputFullPath.ToString(), typeof(bool));
        BrowseTable.Columns.Add(ImageFields.Description.ToString(), typeof(string));
        BrowseTable.Columns.Add(ImageFields.LinkUrl.ToString(), typeof(string));
        BrowseTable.Columns.Add(ImageFields.LinkType.ToString(), typeof(string));
        BrowseTable.Columns.Add(ImageFields.LinkTarget.ToString(), typeof(string));
        BrowseTable.Columns.Add(ImageFields.Guid.ToString(), typeof(string));
        BrowseTable.Columns.Add(ImageFields.Style.ToString(), typeof(string));
        BrowseTable.Columns.Add(ImageFields.MultimediaUrl.ToString(), typeof(string));
        BrowseTable.Columns.Add(ImageFields.UseGallery.ToString(), typeof(string));
    }

    public override Type KeywordEnum
    {
        get
        {
            return typeof(ImageFields);
        }
    }

    /// <summary>
    /// Parsing ignores case, so "name" maps to ImageFields.Name; an unknown keyword gives 0.
    /// </summary>
    public override int GetObjectIdFromKeyword(string keyword)
    {
        if (Enum.TryParse(keyword, true, out ImageFields o))
        {
            return (Int32)o;
        }
        return 0;
    }

    public override void bdInitData()
    {
        base.bdInitData();
        // Requery only appends rows, so without this clear a second load would keep the previous
        // rows.
        BrowseTable.Clear();
    }

    public override ErrorCodes bdRequeryFilterCondition()
    {
        ErrorCodes errorCode = base.bdRequeryFilterCondition();

        try
        {
            var module = bdGetFilterCondition(ImageFields.Module) as string;
            // A missing OutputFullPath condition counts as false.
            var outputFullName = (bool?)bdGetFilterCondition(ImageFields.OutputFullPath) ?? false;
            IEnumerable<Image> images = null;            

            // This flag ends up true when a known module, a prefix or a name narrowed the set;
            // with none of them the request is rejected.
            bool moduleValid = false;
            if (!string.IsNullOrEmpty(module))
            {
                if (Domain.Configuration.Modules[module] is Lib.Configuration.Module configModule)
                {
                    images = configModule.Images.Cast<Image>();
                    moduleValid = true;
                }
            }            

            if (!moduleValid)
            {
                images = Domain.Configuration.Images.Cast<Image>();
            }

            // The prefix test ignores case: prefix "ab" matches "AbcLogo".
            if (bdGetFilterCondition("prefix") is string prefix && !string.IsNullOrEmpty(prefix))
            {
                images = images.Where(x => x.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
                moduleValid = true;
            }

            if (!string.IsNullOrEmpty(bdGetFilterCondition(ImageFields.Name) as string))
            {
                // The name must match exactly, case included; the condition is read again for each
                // image as the query is enumerated.
                images = images.Where(x => string.Equals(x.Name, bdGetFilterCondition(ImageFields.Name) as string));
                moduleValid = true;
            }

            // Example: no module, no prefix and no name gives ERROR_INVALID_REQUEST and leaves the
            // table empty.
            if (!moduleValid)
            {
                return ErrorCodes.ERROR_INVALID_REQUEST;
            }

            // Images whose file lookup returns null get no row.
            foreach (var item in images.OrderBy(x => x.SortOrder))
            {
                if (Domain.MainClass.GetImageFile(item) != null)
                {
                    // The Module column stores the filter text even when the global list was used
                    // because the module was unknown.
                    DataRow currentRow = BrowseTable.AddNewRow();

                    // Fyll kolumner
                    BrowseTable.SetValue(ImageFields.Module, module);
                    BrowseTable.SetValue(ImageFields.Name, item.Name);
                    BrowseTable.SetValue(ImageFields.Description, item.Description);
                    if (item.Link != null)
                    {
                        // The URL comes from the IUrlProvider resolved from the container.
                        BrowseTable.SetValue(ImageFields.LinkUrl, Domain.Resolve<Evvilix.eShop.Web.Base.Plugins.Providers.IUrlProvider>().GetUri(item.Link));
                        BrowseTable.SetValue(ImageFields.LinkType, item.Link?.LinkType.ToString());
                        BrowseTable.SetValue(ImageFields.LinkTarget, item.Link?.Target);
                        if (item.Link?.LinkType == LinkType.Multimedia)
                        {
                            BrowseTable.SetValue(ImageFields.MultimediaUrl, item.Link?.Url, true);
                        }
                    }
                    BrowseTable.SetValue(ImageFields.Guid, item.Guid);
                    BrowseTable.SetValue(ImageFields.Style, item.Style);
                    BrowseTable.SetValue(ImageFields.OutputFullPath, outputFullName);

                    // Marks the values just written as the row's loaded state.
                    currentRow.AcceptChanges();
                }
            }

        }
        catch (Exception ex)
        {
            Logging.LogError(Severity.ErrorDomain, ex.Message);
        }

        // Exceptions are only logged, so the caller still gets the base result.
        return errorCode;
    }

    public override object bdGetValue(int objectId)
    {
        try
        {
            if (BrowseTable != null)
            {
                if (objectId == (int)ImageFields.Description)
                {
                    // The stored description is HTML-decoded, then passed through GetMemoText with
                    // the current culture.
                    return Utility.GetMemoText(HttpUtility.HtmlDecode(BrowseTable.GetValue(ImageFields.Description) as string), Domain.MainClass.Library.CurrentCulture);                    
                }
                else if(objectId == (int)ImageFields.UseGallery)
                {
                    var guid = BrowseTable.GetValue(ImageFields.Guid) as string;
                    // A null or false OutputFullPath both mean no full path.
                    var appendPath = (bool?)BrowseTable.GetValue(ImageFields.OutputFullPath) == true;
                    // The gallery tag is built from the image's Guid alone.
                    return EvvilixScriptProvider.ImageTag(null, null, null, null, null, null, guid, null, true, false, appendPath, null);
                }

                return BrowseTable.GetValue((ImageFields)objectId);
            } 
        }
        catch (Exception ex)
        {
            Logging.LogError(Severity.ErrorDomain, ex.Message);
        }

        // Reached when there is no table or an exception was logged.
        return null;
    }

    /// <summary>
    /// Serves a column from the table once it has been set there; otherwise it fetches the value
    /// from the ERP by article number and stores it in the table, so later calls read the stored
    /// copy.
    /// </summary>
    private object _GetValueFromErp(string columnName)
    {
        object result = null;

        if (BrowseTable.IndexOf(columnName) == -1 || !BrowseTable.IsColumnChanged(columnName))
        {

            string articleNumber = bdGetString(4815);
            // With no article number nothing is fetched or stored, and null is returned.
            if (!string.IsNullOrEmpty(articleNumber))
            {
                result = ErpServerCommon.GetArticleValue(columnName, articleNumber, true);
                BrowseTable.SetValue(columnName, result, true);
            }
        }
        else
        {
            result = BrowseTable.GetValue(columnName);
        }

        return result;
    }
}

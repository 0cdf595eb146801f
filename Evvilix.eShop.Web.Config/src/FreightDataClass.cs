/*
 * Lists the shipping options from the shop configuration as rows of a browse table for the current
 * user. A requery picks the freights by name, by weight or all of them. FillTable copies each
 * freight into a row, but only when the user's groups may use it. Customer prices are not stored
 * in the table; bdGetValue fetches them from the ERP through ErpServerCommon.
 */
using System;
using System.Collections;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Web.Config
{
  /// <summary>
  /// The column names match the FreightFields members used with SetValue and GetValue.
  /// </summary>
  public class FreightDataClass : BaseTableDataClass
  {
    public FreightDataClass(BaseServer baseserver, ComponentID compId)
      : base(baseserver, compId)
    {
      this.BrowseTable = new BrowseDataTable(this.MainClass.Library.CultureInfo);
      this.BrowseTable.Columns.Add("Name", typeof (string));
      this.BrowseTable.Columns.Add("ProductNo", typeof (string));
      this.BrowseTable.Columns.Add("WeightFrom", typeof (double));
      this.BrowseTable.Columns.Add("WeightTo", typeof (double));
      this.BrowseTable.Columns.Add("PriceExVat", typeof (double));
      this.BrowseTable.Columns.Add("PriceIncVat", typeof (double));
      this.BrowseTable.Columns.Add("UserGroup", typeof (string));
      this.BrowseTable.Columns.Add("Title", typeof (string));
      this.BrowseTable.Columns.Add("ShippingMethod", typeof (string));
      this.BrowseTable.Columns.Add("SortOrder", typeof (int));
    }

    public override Type KeywordEnum
    {
      get
      {
        return typeof (FreightFields);
      }
    }

    /// <summary>
    /// Matching ignores case. An unknown keyword gives 0.
    /// </summary>
    public override int GetObjectIdFromKeyword(string keyword)
    {
      FreightFields result;
      if (Enum.TryParse<FreightFields>(keyword, true, out result))
        return (int) result;
      return 0;
    }

    public override void bdInitData()
    {
      base.bdInitData();
      // Clears the rows so that a new requery does not add to old results.
      this.BrowseTable.Clear();
    }

    public override ErrorCodes bdRequeryFilterCondition()
    {
      ErrorCodes errorCodes = base.bdRequeryFilterCondition();
      // A name filter wins over a weight filter. An unknown name gives an empty table.
      string filterCondition = this.bdGetFilterCondition(FreightFields.Name) as string;
      if (filterCondition != null)
      {
        Freight obj = ((SmartCollection) Domain.Configuration.Freights)[filterCondition] as Freight;
        if (obj != null)
          FillTable(obj);
      }
      else
      {
        object obj = this.bdGetFilterCondition(FreightFields.Weight);
        if (obj != null)
        {
          // The weight filter is converted to a double, with 0.0 passed as the fallback value.
          double num = Sys.Lib.Convert.ObjectExtension.Convert<double>(obj, 0.0, (IFormatProvider) null);
          string[] userGroups = this.MainClass.Library.eShopSession.User.UserGroups;
          // Freights are checked against the user groups here and again in FillTable for each
          // freight.
          ICollection freights = Domain.Configuration.Freights.GetFreights(num, userGroups);
          if (freights != null)
            FillTable(freights);
        }
        else
          FillTable((ICollection) Domain.Configuration.Freights);
      }
      // Unless a sort order is already set, the highest SortOrder comes first, with ties broken by
      // the lowest net price.
      if (!this.HasSortOrder())
        this.bdSetSortCondition("SortOrder desc, PriceExVat ASC", (string) null);
      return errorCodes;
    }

    public override object bdGetValue(int objectId)
    {
      if (this.BrowseTable != null)
      {
        switch (objectId)
        {
          // Both price cases fetch the row's product as one non-bonus unit, so repeated calls can
          // be answered from the price cache.
          case (int) FreightFields.CustomerPrice:
            ArticlePrice agreedPrice1 = ErpServerCommon.GetAgreedPrice(this.BrowseTable.GetValue(FreightFields.ProductNo) as string, Decimal.One, false);
            if (agreedPrice1 != null)
              return (object) agreedPrice1.CustomerPrice;
            return (object) null;
          case (int) FreightFields.CustomerGrossPrice:
            ArticlePrice agreedPrice2 = ErpServerCommon.GetAgreedPrice(this.BrowseTable.GetValue(FreightFields.ProductNo) as string, Decimal.One, false);
            if (agreedPrice2 != null)
              return (object) agreedPrice2.CustomerGrossPrice;
            return (object) null;
          default:
            return this.BrowseTable.GetValue((FreightFields) objectId);
        }
      }
      else
        return (object) null;
    }

    private ErrorCodes FillTable(Freight freight)
    {
      // A freight that is null or not available to the user's groups adds no row and returns
      // NotAvailable.
      if (freight != null && freight.IsAvailableForGroup(this.MainClass.Library.eShopSession.User.UserGroups))
      {
        this.BrowseTable.AddNewRow();
        this.BrowseTable.SetValue(FreightFields.Name, (object) freight.Name);
        this.BrowseTable.SetValue(FreightFields.PriceExVat, (object) freight.PriceExVat);
        this.BrowseTable.SetValue(FreightFields.PriceIncVat, (object) freight.PriceIncVat);
        this.BrowseTable.SetValue(FreightFields.ProductNo, (object) freight.ProductNo);
        this.BrowseTable.SetValue(FreightFields.UserGroup, (object) freight.UserGroupsAsString);
        this.BrowseTable.SetValue(FreightFields.WeightFrom, (object) freight.WeightFrom);
        this.BrowseTable.SetValue(FreightFields.WeightTo, (object) freight.WeightTo);
        this.BrowseTable.SetValue(FreightFields.ShippingMethod, (object) freight.ShippingMethod);
        this.BrowseTable.SetValue(FreightFields.SortOrder, (object) freight.SortOrder);
        string str = (string) null;
        // The title text is chosen by the current culture and the user's groups. Without a title,
        // or without a matching text, the row shows the freight name.
        if (freight.Title != null)
          str = freight.Title.TextValues.GetText(this.MainClass.Library.CurrentCulture, this.MainClass.Library.eShopSession.User.UserGroups);
        if (str == null)
          str = freight.Name;
        this.BrowseTable.SetValue(FreightFields.Title, (object) str);
        return ErrorCodes.NoError;
      }
      return ErrorCodes.NotAvailable;
    }

    /// <summary>
    /// The result of each freight is ignored, so this returns NoError even when no row was added.
    /// </summary>
    public ErrorCodes FillTable(ICollection freights)
    {
      if (freights != null)
      {
        foreach (Freight freight in freights)
          this.FillTable(freight);
      }
      return ErrorCodes.NoError;
    }
  }
}

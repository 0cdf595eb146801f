// A stand-in for the Klarna.Rest.Core package's models (see Klarna.cs): the checkout order and its parts
// with the properties the Klarna checkout plug-in (019) reads or sets. They are sent and read as JSON with
// Klarna's snake_case names.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Klarna.Rest.Core.Model.Enum
{
    /// <summary>
    /// With the snake_case strategy PhysicalItem is written as "physical_item" and DigitalItem as
    /// "digital_item". Klarna's API names these line types "physical" and "digital", as the real
    /// package sends them, so only these two differ here and a "physical" read back does not
    /// convert. The other six names match.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), typeof(Newtonsoft.Json.Serialization.SnakeCaseNamingStrategy))]
    public enum OrderLineType
    {
        PhysicalItem,
        Discount,
        ShippingFee,
        SalesTax,
        DigitalItem,
        GiftCard,
        StoreCredit,
        Surcharge,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ShippingMethod
    {
        PickUpStore,
        Home,
        BoxReg,
        BoxUnreg,
        PickUpPoint,
        Own,
    }
}

namespace Klarna.Rest.Core.Model
{
    public class CheckoutOrder
    {
        public string OrderId { get; set; }
        public string Status { get; set; }
        public string PurchaseCountry { get; set; }
        public string PurchaseCurrency { get; set; }
        public string Locale { get; set; }
        [JsonProperty("billing_address")] public CheckoutAddressInfo BillingCheckoutAddress { get; set; }
        [JsonProperty("shipping_address")] public CheckoutAddressInfo ShippingCheckoutAddress { get; set; }
        [JsonProperty("customer")] public CheckoutCustomer CheckoutCustomer { get; set; }
        public int OrderAmount { get; set; }
        public int OrderTaxAmount { get; set; }
        public ICollection<OrderLine> OrderLines { get; set; }
        public CheckoutMerchantUrls MerchantUrls { get; set; }
        public string HtmlSnippet { get; set; }
        public string MerchantReference1 { get; set; }
        public string MerchantReference2 { get; set; }
        [JsonProperty("options")] public CheckoutOptions CheckoutOptions { get; set; }
        public ICollection<string> ShippingCountries { get; set; }
        public ICollection<ShippingOption> ShippingOptions { get; set; }
        public ShippingOption SelectedShippingOption { get; set; }
        public string MerchantData { get; set; }
        public ICollection<PaymentProvider> ExternalPaymentMethods { get; set; }

    }

    public class CheckoutAddressInfo
    {
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string OrganizationName { get; set; }
        public string Email { get; set; }
        public string StreetAddress { get; set; }
        public string StreetAddress2 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Phone { get; set; }
        public string Country { get; set; }
    }

    public class CheckoutCustomer
    {
        public string Type { get; set; }
        public string OrganizationRegistrationId { get; set; }
    }

    public class CheckoutMerchantUrls
    {
        public string Terms { get; set; }
        public string Checkout { get; set; }
        public string Confirmation { get; set; }
        public string Push { get; set; }
    }

    public class CheckoutOptions
    {
        public bool AllowSeparateShippingAddress { get; set; }
        public bool DateOfBirthMandatory { get; set; }
        public bool PhoneMandatory { get; set; }
        public string ShippingDetails { get; set; }
        public ICollection<string> AllowedCustomerTypes { get; set; }
        public ICollection<AdditionalCheckboxV2> AdditionalCheckboxes { get; set; }
    }

    public class AdditionalCheckboxV2
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public bool Checked { get; set; }
        public bool Required { get; set; }
    }

    public class OrderLine
    {
        public Enum.OrderLineType Type { get; set; }
        public string Reference { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public string QuantityUnit { get; set; }
        public int UnitPrice { get; set; }
        public int TaxRate { get; set; }
        public int TotalAmount { get; set; }
        public int TotalDiscountAmount { get; set; }
        public int TotalTaxAmount { get; set; }
        public string MerchantData { get; set; }
        public string ProductUrl { get; set; }
        public string ImageUrl { get; set; }
        public ProductIdentifiers ProductIdentifiers { get; set; }
    }

    public class ProductIdentifiers
    {
        public string Brand { get; set; }
        public string GlobalTradeItemNumber { get; set; }
    }

    public class ShippingOption
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Price { get; set; }
        public int TaxAmount { get; set; }
        public int TaxRate { get; set; }
        public bool Preselected { get; set; }
        public Enum.ShippingMethod ShippingMethod { get; set; }
    }

    public class PaymentProvider
    {
        public string Name { get; set; }
        public string RedirectUrl { get; set; }
        public string ImageUrl { get; set; }
        public int Fee { get; set; }
        public string Description { get; set; }
        public ICollection<string> Countries { get; set; }
    }

    public class OrderManagementMerchantReferences
    {
        public string MerchantReference1 { get; set; }
        public string MerchantReference2 { get; set; }
    }
}

/*
 * Plain property classes that mirror a nested store product record, with no logic of their own. A
 * product holds localized text and images, market links to related products, and a list of display
 * SKU availabilities. Each availability pairs one Sku with its Availabilities, and each
 * Availability reaches a Price through OrderManagementData. Product-level and SKU-level data use
 * separate nested classes even where their names overlap, so Localizedproperty and
 * Localizedproperty1, or Property and Properties1, are not interchangeable.
 */
using System;

namespace ScreenRecorderPlus.EasyPay.Classes.Microsoft
{
    public class MircosoftStoreProductInfo
    {
        public Localizedproperty[] LocalizedProperties { get; set; }
        public Marketproperty[] MarketProperties { get; set; }
        public string ProductId { get; set; }
        public Property Properties { get; set; }
        public string ProductKind { get; set; }
        /// <summary>
        /// Prices are reached only down this path: DisplaySkuAvailabilities, then Availabilities,
        /// then OrderManagementData, then Price.
        /// </summary>
        public Displayskuavailability[] DisplaySkuAvailabilities { get; set; }
        public class Property
        {
            /// <summary>
            /// Members typed object, here and in the other nested classes, accept a value of any
            /// shape, and the reader must cast or convert them.
            /// </summary>
            public object PackageFamilyName { get; set; }
            public string InAppOfferToken { get; set; }
        }
        public class Localizedproperty
        {
            public string DeveloperName { get; set; }
            public string PublisherName { get; set; }
            public object PublisherWebsiteUri { get; set; }
            public object SupportUri { get; set; }
            public Eligibilityproperties EligibilityProperties { get; set; }
            public Image[] Images { get; set; }
            public object[] Videos { get; set; }
            public string ProductDescription { get; set; }
            public string ProductTitle { get; set; }
            public object[] SearchTitles { get; set; }
            public string Language { get; set; }
        }
        public class Eligibilityproperties
        {
            public Remediation[] Remediations { get; set; }
            public object[] Affirmations { get; set; }
        }
        public class Remediation
        {
            public string RemediationId { get; set; }
            public string Description { get; set; }
        }
        public class Image
        {
            public object BackgroundColor { get; set; }
            public object Caption { get; set; }
            public object ForegroundColor { get; set; }
            public int Height { get; set; }
            public string ImagePurpose { get; set; }
            public string Uri { get; set; }
            public int Width { get; set; }
        }
        public class Marketproperty
        {
            public Relatedproduct[] RelatedProducts { get; set; }
        }
        public class Relatedproduct
        {
            public string RelatedProductId { get; set; }
            public string RelationshipType { get; set; }
        }
        public class Displayskuavailability
        {
            public Sku Sku { get; set; }
            public Availability[] Availabilities { get; set; }
        }
        public class Sku
        {
            /// <summary>
            /// SKU-level text, which carries SkuTitle, SkuButtonTitle and LegalText instead of the
            /// product-level ProductTitle and Images.
            /// </summary>
            public Localizedproperty1[] LocalizedProperties { get; set; }
            public Properties1 Properties { get; set; }
            public string SkuId { get; set; }
            public Recurrencepolicy RecurrencePolicy { get; set; }
        }
        public class Properties1
        {
            public string CustomDeveloperData { get; set; }
            public object FulfillmentType { get; set; }
            public object BundledSkus { get; set; }
            public bool IsRepurchasable { get; set; }
            /// <summary>
            /// This is an int, while Localizedproperty1.SkuDisplayRank is an object array, so the
            /// two cannot be read the same way.
            /// </summary>
            public int SkuDisplayRank { get; set; }
            public bool IsTrial { get; set; }
        }
        public class Recurrencepolicy
        {
            /// <summary>
            /// IsRecurring and HasTrial are non-nullable bools, so they read as false when never
            /// set.
            /// </summary>
            public bool IsRecurring { get; set; }
            public bool HasTrial { get; set; }
            /// <summary>
            /// Initialduration and Duration share the same Units and UnitType pair but are separate
            /// types, so a value of one cannot be assigned to the other.
            /// </summary>
            public Initialduration InitialDuration { get; set; }
            public Duration Duration { get; set; }
        }
        public class Initialduration
        {
            public int Units { get; set; }
            public string UnitType { get; set; }
        }
        public class Duration
        {
            public int Units { get; set; }
            public string UnitType { get; set; }
        }
        public class Localizedproperty1
        {
            public string SkuDescription { get; set; }
            public string SkuTitle { get; set; }
            public string SkuButtonTitle { get; set; }
            public object[] SkuDisplayRank { get; set; }
            public Legaltext LegalText { get; set; }
            public string Language { get; set; }
        }
        public class Legaltext
        {
            public string Copyright { get; set; }
            public string CopyrightUri { get; set; }
            public string PrivacyPolicy { get; set; }
            public string PrivacyPolicyUri { get; set; }
            public string Tou { get; set; }
            public string TouUri { get; set; }
        }
        public class Availability
        {
            public string[] Actions { get; set; }
            public string AvailabilityId { get; set; }
            public Conditions Conditions { get; set; }
            public Ordermanagementdata OrderManagementData { get; set; }
            public int DisplayRank { get; set; }
            public bool RemediationRequired { get; set; }
        }
        public class Conditions
        {
            /// <summary>
            /// This is a non-nullable DateTime, so when no end date is set it stays at
            /// DateTime.MinValue rather than null.
            /// </summary>
            public DateTime EndDate { get; set; }
        }
        public class Ordermanagementdata
        {
            public Price Price { get; set; }
        }
        public class Price
        {
            public string CurrencyCode { get; set; }
            /// <summary>
            /// ListPrice, MSRP and RecurrencePrice are binary doubles, so a value such as 0.1 is
            /// held only approximately; CurrencyCode gives the unit.
            /// </summary>
            public double ListPrice { get; set; }
            public double MSRP { get; set; }
            public double RecurrencePrice { get; set; }
        }
    }
}

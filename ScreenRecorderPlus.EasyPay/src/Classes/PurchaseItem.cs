namespace ScreenRecorderPlus.EasyPay.Classes
{
    /// <summary>A plan as the purchase dialogs show it.</summary>
    public class PurchaseItem
    {
        public string Name { get; set; }
        public string Subject { get; set; }
        /// <summary>The function id of the product.</summary>
        public string StoreID { get; set; }
        /// <summary>buyCount: months, 13 = permanent.</summary>
        public int? VIPType { get; set; }
        public string Price { get; set; }
        public string DisplayPrice { get; set; }
        /// <summary>The price charged, in yuan.</summary>
        public string RealPrice { get; set; }
        public string OriginalPrice { get; set; }
        public string DisCoupn { get; set; }
        public string Describe { get; set; }
        public bool IsRecommand { get; set; }
        public bool IsShowTag { get; set; }
        public string TagText { get; set; }
    }
}

namespace ScreenRecorderPlus.Client.Classes
{
    /// <summary>
    /// What the "More" page shows about the product: its name, version and the vendor's links.
    /// </summary>
    public class ProductService
    {
        public string ProductName => "ScreenRecorderPlus";

        public string Version => typeof(ProductService).Assembly.GetName().Version.ToString();

        /// <summary>
        /// The vendor's site, without its scheme (the page's web-link button adds "https://").
        /// </summary>
        public string WebSite => "www.vendor.example/cn/";

        public string FeedbackLink => "https://survey.example/s2/feedback/";
    }
}

/*
 * Shapes for the product list response and an ordering for its items. TorlaVexProductResponse
 * wraps a list of TorlaVexProductInfo, and each item may carry ProductInfoRenew terms for
 * automatic renewal. TorlaVexProductInfoCompare can be passed to List.Sort to order the items by
 * buyCount.
 */
using System.Collections.Generic;

namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex
{
    public class TorlaVexProductResponse
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public List<TorlaVexProductInfo> data { get; set; }
        public long time { get; set; }
    }

    public class TorlaVexProductInfo
    {
        public string purchasingType { get; set; }
        /// <summary>
        /// 功能标识
        /// </summary>
        public string functionId { get; set; }
        /// <summary>
        /// 购买数量，天数
        /// </summary>
        public int buyCount { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public double price { get; set; }
        public string subject { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public float discount { get; set; }
        public string recommended { get; set; }
        public bool isRenew { get; set; }
        public ProductInfoRenew productInfoRenew { get; set; }
    }

    public class ProductInfoRenew
    {
        /// <summary>
        /// Every renewal field, isOpen included, is a string, so flags and amounts arrive as text.
        /// </summary>
        public string isOpen { get; set; }
        public string singleAmount { get; set; }
        public string periodType { get; set; }
        public string period { get; set; }
        public string signValidityPeriod { get; set; }
        public string subMerchantName { get; set; }
        public string subMerchantServiceName { get; set; }
        public string subMerchantServiceDescription { get; set; }
    }

    public class TorlaVexProductInfoCompare : IComparer<TorlaVexProductInfo>
    {
        /// <summary>
        /// Sorts in ascending buyCount order, except that 13 goes after every other count; two 13s
        /// compare equal through the later check. For example, counts 30, 13, 7 and 365 sort to 7,
        /// 30, 365, 13.
        /// </summary>
        public int Compare(TorlaVexProductInfo x, TorlaVexProductInfo y)
        {
            if (x.buyCount == 13 && y.buyCount != 13)
            {
                return 1;
            }
            else if (y.buyCount == 13 && x.buyCount != 13)
            {
                return -1;
            }
            if (x.buyCount == y.buyCount)
            {
                return 0;
            }
            else if (x.buyCount < y.buyCount)
            {
                return -1;
            }
            return 1;
        }
    }
}

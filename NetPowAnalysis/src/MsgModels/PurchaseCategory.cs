/*
 * Purchase plan lengths: month-based plans hold their month counts, but one_week does not.
 */
namespace NetPowAnalysis.MsgModels
{
    public enum PurchaseCategory
    {
        one_week = 7,
        one_month = 1,
        three_month = 3,
        one_year = 12,
        permanent = 13,
        unknow = 0
    }
}

/*
 * Shared serial, count and identity fields for event parameter payloads.
 */
namespace TelnoBex.MsgModels
{
    public interface IEventParamModel
    {
        long SerialNo { get; set; }
        long TotalCount { get; set; }
        string UUID { get; set; }
        string UserID { get; set; }
    }
}

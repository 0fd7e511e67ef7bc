/*
 * BaseResponse<T> wraps any payload with a success flag, status code and message;
 * LenovoIntermodalTokenResponse is one such payload, holding an access token and a user id.
 */
namespace ScreenRecorderPlus.EasyPay.Models.LvoViewModel
{
    /// <summary>Answer of the Lenovo intermodal token exchange (LenovoIntermodalToken_URL).</summary>
    public class BaseResponse<T>
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public string msg { get; set; }
        public T data { get; set; }
    }

    public class LenovoIntermodalTokenResponse
    {
        public string accessToken { get; set; }
        public string userId { get; set; }
    }
}

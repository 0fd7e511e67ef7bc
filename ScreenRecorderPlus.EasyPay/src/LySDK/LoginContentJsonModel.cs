/*
 * Typed form of the login JSON, shaped as
 * {"loginInfo":{"token":...,"loginstatus":...,"version":...}}; the JsonProperty names map the
 * lower-case JSON keys onto the PascalCase properties when Newtonsoft.Json deserializes it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ScreenRecorderPlus.EasyPay.LySDK
{
    public class LoginContentJsonModel
    {
        [JsonProperty(PropertyName = "loginInfo")]
        public LoginInfo LoginInfo
        {
            get; set;
        }
    }

    public class LoginInfo
    {
        [JsonProperty(PropertyName = "token")]
        public string Token
        {
            get; set;
        }

        [JsonProperty(PropertyName = "loginstatus")]
        public bool LoginStatus
        {
            get; set;
        }


        [JsonProperty(PropertyName = "version")]
        public string Version
        {
            get; set;
        }
    }
}

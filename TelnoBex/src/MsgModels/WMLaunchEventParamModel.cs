/*
 * Carries launch event parameters that Newtonsoft.Json writes under the names set in each
 * JsonProperty attribute.
 */
using Newtonsoft.Json;
using System;

namespace TelnoBex.MsgModels
{
    public class WMLaunchEventParamModel : IEventParamModel
    {
        /// <summary>
        /// The three timestamps have internal setters, so code outside this assembly cannot assign
        /// them directly.
        /// </summary>
        [JsonProperty("first_launch")]
        public long FirstLauch { get; internal set; }
        [JsonProperty("first_install")]
        public long FirstInstall { get; internal set; }
        [JsonProperty("last_update")]
        public long LastUpdate { get; internal set; }
        [JsonProperty("serialNo")]
        public long SerialNo { get; set; }
        [JsonProperty("totalCount")]
        public long TotalCount { get; set; }
        [JsonProperty("newId")]
        public string UserID { get; set; }
        /// <summary>
        /// Each new instance gets its own random GUID unless the caller replaces it.
        /// </summary>
        [JsonProperty("uuId")]
        public string UUID { get; set; } = Guid.NewGuid().ToString();
    }

}

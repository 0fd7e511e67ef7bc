using Newtonsoft.Json;
using System;

namespace TelnoBex.MsgModels
{
    /// <summary>
    /// The model of every event other than the launch: the members that all events carry, under the same
    /// JSON keys as the launch model.
    /// </summary>
    public class EventParamModel : IEventParamModel
    {
        [JsonProperty("serialNo")]
        public long SerialNo { get; set; }
        [JsonProperty("totalCount")]
        public long TotalCount { get; set; }
        [JsonProperty("newId")]
        public string UserID { get; set; }
        [JsonProperty("uuId")]
        public string UUID { get; set; } = Guid.NewGuid().ToString();
    }
}

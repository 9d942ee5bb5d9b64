/*
 * Pairs a ResultCode with a description. The code is read and written as an object through
 * ResultCodeJsonConverter, and it defaults to S_Ok.
 */
using Newtonsoft.Json;
using ElvaTo.WebClient.Const;

namespace ElvaTo.WebClient.Models
{
    public class Result
    {
        [JsonProperty("code")]
        [JsonConverter(typeof(ResultCodeJsonConverter))]
        public ResultCode Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        public Result()
        {
            Code = ResultCode.S_Ok;
        }

        public Result(int code, string description)
        {
            // The int is cast without checking, so a value that matches no defined member is still
            // stored.
            Code = (ResultCode)code;
            Description = description;
        }
    }
}

/*
 * Converts ResultCode to and from a JSON object. It writes the numeric value and the member name,
 * and it reads back only the name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ElvaTo.WebClient.Const;
using System;

namespace ElvaTo.WebClient.Models
{
    public class ResultCodeJsonConverter : JsonConverter<ResultCode>
    {

        public override void WriteJson(JsonWriter writer, ResultCode value, JsonSerializer serializer)
        {
            JObject o = new JObject();
            // The value is cast to uint, so a negative code is written as a large unsigned number.
            o.Add("value", JToken.FromObject((uint)value));
            o.Add("label", JToken.FromObject(value.ToString()));         

            o.WriteTo(writer);
        }

        public override ResultCode ReadJson(JsonReader reader, Type objectType, ResultCode existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // JObject.Load throws if the token is not an object, so a bare number or string cannot
            // be read.
            JObject o = JObject.Load(reader);
            if (o["label"] != null) {
                var serviceRequestString = o["label"].ToString();
                // The name is matched case-insensitively. Enum.Parse throws for a name that
                // matches no member. An object without "label" yields E_Fail.
                return (ResultCode)Enum.Parse(typeof(ResultCode), serviceRequestString, true);
            }
            return ResultCode.E_Fail;
        }
    }
}

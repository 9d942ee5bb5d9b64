/*
 * Models an error payload that may arrive in several shapes: a code object, "message" or
 * "Description", "error", or "error_description". Code starts as S_Ok, and it changes only when a
 * code is read or when error_description names a ResultCode. ToString joins the code, message and
 * error description for logging.
 */
using Newtonsoft.Json;
using ElvaTo.WebClient.Const;
using System;

namespace ElvaTo.WebClient.Models
{
    public class ErrorModel
    {
        [JsonProperty("code")]
        [JsonConverter(typeof(ResultCodeJsonConverter))]
        public ResultCode Code { get; set; }

        /// <summary>
        /// This read-only value is written to JSON as the integer form of Code.
        /// </summary>
        [JsonProperty("result")]
        public int Result => (int)Code;

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("error")]
        public string Error
        {
            // Reading returns Message, or Description when Message is null. Writing sets both to
            // the same value.
            get { return Message ?? Description; }
            set { Message = Description = value; }
        }

        private string _errorDescription;
        [JsonProperty("error_description")]
        public string ErrorDescription
        {
            get { return _errorDescription; }
            set
            {
                _errorDescription = value;
                // TryParse is case-sensitive and also accepts numeric strings. Text that parses to
                // neither leaves Code unchanged.
                if(Enum.TryParse(_errorDescription, out ResultCode result)) {
                    this.Code = result;
                }
            }
        }
        public ErrorModel() : base()
        {
            this.Code = ResultCode.S_Ok;
        }

        public override string ToString()
        {
            return $"Code={Code};Message={Message};Description={ErrorDescription};";
        }
    }
}

/*
 * Two exception types that carry server error data: BrareTec holds a single ResultCode, and
 * AggregateBrareTec holds a list of ErrorModel entries. BrareTec sets Result to E_Fail unless it
 * is built from an ErrorModel, whose numeric Result is cast to ResultCode.
 */
using Newtonsoft.Json;
using ElvaTo.WebClient.Const;
using ElvaTo.WebClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ResultCode = ElvaTo.WebClient.Const.ResultCode;

namespace ElvaTo.Exceptions
{
    public class BrareTec : Exception
    {
        public ResultCode Result { get; set; }

        public BrareTec() : base()
        {
            this.Result = ResultCode.E_Fail;
        }
        /// <summary>
        /// With no message, the text is the status name, e.g. HttpStatusCode.NotFound gives
        /// "NotFound".
        /// </summary>
        public BrareTec(HttpStatusCode code, string message = null) : base(message ?? code.ToString())
        {
            this.Result = ResultCode.E_Fail;
        }
        public BrareTec(ErrorModel m) : base(m.Error)
        {
            this.Result = (ResultCode)m.Result;
        }
        /// <summary>
        /// Result is not assigned here, so it keeps the ResultCode default of zero instead of
        /// E_Fail.
        /// </summary>
        public BrareTec(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
    public class AggregateBrareTec : Exception
    {
        public IList<ErrorModel> ErrorModels { get; } = new List<ErrorModel>();
        public AggregateBrareTec() : base()
        {
        }
        public AggregateBrareTec(HttpStatusCode code, string message = null) : base(message ?? code.ToString())
        {
        }
        public AggregateBrareTec(IEnumerable<ErrorModel> errorModels) : base("AggregateBrareTec") 
        { 
            // Replaces the empty starting list with a copied list of the given models; a null
            // argument makes ToList throw.
            this.ErrorModels = errorModels.ToList();
        }
        public AggregateBrareTec(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

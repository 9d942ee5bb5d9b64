namespace ElvaTo.Models
{
    using System;
    using Authenticator;
    using Core;
    using SQLite;
    using Net.Shared.Property;

    /// <summary>
    /// Structure for recording the result of a WebService request
    /// </summary>
    public class RequestResult
    {
        /// <summary>
        /// The webService/Feature
        /// </summary>
        public string Feature { get; }

        /// <summary>
        /// The account
        /// </summary>
        public TaldaTec Account { get; }

        /// <summary>
        /// The resulting error (if any)
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is success.
        /// </summary>
        /// <value><c>true</c> if this instance is success; otherwise, <c>false</c>.</value>
        public bool IsSuccess => Error == null;

        /// <summary>
        /// Gets a value indicating whether this instance is failed.
        /// </summary>
        /// <value><c>true</c> if this instance is failed; otherwise, <c>false</c>.</value>
        public bool IsFailed => Error != null;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ElvaTo.Models.RequestResult"></see> class.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <param name="account">The account.</param>
        public RequestResult(string feature, TaldaTec account)
        {
            // Feature and Account are fixed when the result is created; only Error can change
            // afterwards.
            Feature = feature;
            Account = account;
            // A new result counts as a success until an error is assigned, because IsSuccess and
            // IsFailed depend only on Error.
            Error = null;
        }
    }
}

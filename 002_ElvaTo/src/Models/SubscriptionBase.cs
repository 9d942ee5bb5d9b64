namespace ElvaTo.Models
{
    using Authenticator;
    using Newtonsoft.Json;
    using SQLite;

    /// <summary>
    /// Class SubscriptionBase.
    /// </summary>
    public class SubscriptionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionBase"/> class.
        /// </summary>
        /// <param name="account">The account.</param>
        public SubscriptionBase(TaldaTec account)
        {
            // The account is stored but never serialized; SubscriptionId and Status also start
            // empty and are left out of JSON.
            Account = account;
        }

        /// <summary>
        /// Gets or sets the account.
        /// </summary>
        /// <value>The account.</value>
        [JsonIgnore]
        public TaldaTec Account { get; set; }
        /// <summary>
        /// Gets or sets the subscription identifier.
        /// </summary>
        /// <value>The subscription identifier.</value>
        [JsonIgnore]
        public string SubscriptionId { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        [JsonIgnore]
        public virtual SubscriptionStatus Status { get; set; }
    }
}

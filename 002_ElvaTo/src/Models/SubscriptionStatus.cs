namespace ElvaTo.Models
{
    /// <summary>
    /// The state of a server subscription: Broken ones are made again at the next poll.
    /// </summary>
    public enum SubscriptionStatus
    {
        Active,
        RefreshNeeded,
        Broken
    }
}

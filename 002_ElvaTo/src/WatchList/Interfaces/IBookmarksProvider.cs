using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Net.Shared.Property;
using ElvaTo.Models;
using ElvaTo.WatchList.EventArgs;
using ElvaTo.WebServices.RealTimeData.Models;

namespace ElvaTo.WatchList.Interfaces
{
    /// <summary>
    /// Interface of bookmark providers
    /// </summary>
    public interface IBookmarksProvider : IDisposable
    {
        /// <summary>
        /// Provides the associated alias of the provider
        /// </summary>
        string Alias { get; }

        /// <summary>
        /// Provides the associated account of the provider
        /// </summary>
        TaldaTec Account { get; }

        /// <summary>
        /// Indicates whether at least one variable is watched
        /// </summary>
        bool Bookmarks { get; }

        /// <summary>
        /// Variables watched by this provider.
        /// </summary>
        List<BookmarkedVariable> Variables { get; set; }

        /// <summary>
        /// Event will be called immediately after one or more values are received
        /// </summary>
        event EventHandler<RealTimeValuesUpdatedArgs> ValueReceived;

        /// <summary>
        /// Initializes a new subscription
        /// </summary>
        Task<bool> InitializeAsync();

        /// <summary>
        /// Initializes a new subscription
        /// </summary>
        Task<bool> InitializeAsync(VariableRequestParameters parameters);

        /// <summary>
        /// Removes variables from the subscription
        /// </summary>
        Task<bool> Remove(IEnumerable<string> variableName);

        /// <summary>
        /// Error 
        /// </summary>
        ValueProperty<string> Error { get; set; }
    }
}

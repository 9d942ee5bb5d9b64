using System;
using System.Threading.Tasks;
using ElvaTo.Core.Const;
using ElvaTo.Models;
using ElvaTo.VariableDetails.Dependencies;

namespace ElvaTo.Interfaces.Variables
{
    /// <summary>
    /// Live values, properties and bookmark state of one variable on one account.
    /// </summary>
    public interface IVariableDetailsProvider : IDisposable
    {
        TaldaTec Account { get; }
        string VariableName { get; }
        VariableTypes VariableType { get; }
        /// <summary>
        /// Set once the server reports the variable unknown; polling then stops.
        /// </summary>
        bool UnknownVariable { get; }

        event Action<VariablePropertiesUpdatedArgs> PropertiesUpdated;
        event Action<VariableValueChangedArgs> ValueUpdated;
        event Action<bool> BookmarkStatusChanged;

        Task CheckBookmarkAsync();
        Task<PropertiesCollection> GetProperties();
        /// <summary>
        /// initial is the state before the toggle.
        /// </summary>
        Task ReverseBookmark(bool initial);
    }
}

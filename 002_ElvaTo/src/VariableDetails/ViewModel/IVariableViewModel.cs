using Net.Shared.Property;
using ElvaTo.Interfaces.Variables;
using ElvaTo.VariableDetails.ViewModel.Command;
using ElvaTo.VariableDetails.ViewModel.PropertyList;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElvaTo.VariableDetails.ViewModel
{
    /// <summary>
    /// View model for one variable's details; it is disposable, so the owner must dispose it.
    /// </summary>
    public interface IVariableViewModel : IDisposable
    {
        /// <summary>
        /// The given provider of the variable
        /// </summary>
        IVariableDetailsProvider Provider { get; }

        /// <summary>
        /// Command that starts editing the variable value.
        /// </summary>
        Xamarin.Forms.Command EditCommand { get; }

        /// <summary>
        /// Variable Views
        /// </summary>
        ObservableCollection<DataTemplate> Views { get; set; }

        /// <summary>
        /// Starts edit mode
        /// </summary>
        ValueProperty<bool> CommandMode { get; set; }

        /// <summary>
        /// Property for visual states, big value means, there is no unit
        /// </summary>
        ValueProperty<bool> BigValue { get; set; }

        /// <summary>
        /// Input of a variable has an error
        /// </summary>
        ValueProperty<string> Error { get; set; }

        /// <summary>
        /// Initialize the view model for the given provider
        /// </summary>
        Task InitializeAsync(INavigation navigation);

        /// <summary>
        /// Name of the variable
        /// </summary>
        ValueProperty<string> VariableName { get; set; }

        /// <summary>
        /// Description of the variable
        /// </summary>
        ValueProperty<string> VariableDescription { get; set; }

        /// <summary>
        /// Value of the variable
        /// </summary>
        ValueProperty<object> VariableValue { get; set; }

        /// <summary>
        /// Value of the BDMI of widgets
        /// </summary>
        ValueProperty<object> VariableQuality { get; set; }

        /// <summary>
        /// Value as string
        /// </summary>
        ValueProperty<string> ValueAsString { get; set; }

        /// <summary>
        /// Time stamp of the value
        /// </summary>
        ValueProperty<DateTime> UpdateTime { get; set; }

        /// <summary>
        /// Unit of the value
        /// </summary>
        ValueProperty<string> Unit { get; set; }

        /// <summary>
        /// Branch of the variable
        /// </summary>
        ValueProperty<string> Branch { get; set; }

        /// <summary>
        /// Minimal value of the variable
        /// </summary>
        ValueProperty<double> Minimum { get; set; }

        /// <summary>
        /// Maximum value of the variable
        /// </summary>
        ValueProperty<double> Maximum { get; set; }

        /// <summary>
        /// Whether the variable is bookmarked; BookmarkedPath holds the matching icon.
        /// </summary>
        ValueProperty<bool> Bookmarked { get; set; }

        ValueProperty<ImageSource> BookmarkedPath { get; set; }

        /// <summary>
        /// Variable Type
        /// </summary>
        ValueProperty<string> TypeImageSource { get; set; }

        /// <summary>
        /// Starts the complete view mode
        /// </summary>
        ValueProperty<bool> CompleteMode { get; set; }

        /// <summary>
        /// Spezialized Command View Model
        /// </summary>
        VariableCommandViewModel VariableCommandViewModel { get; set; }

        /// <summary>
        /// Whether the variable is in maintenance.
        /// </summary>
        ValueProperty<bool> InMaintenance { get; set; }

        /// <summary>
        /// Property lists shown in General and Detailed mode; see PropertiesMode.
        /// </summary>
        VariablePropertyListViewModel GeneralViewModel { get; set; }

        VariablePropertyListViewModel DetailedViewModel { get; set; }
    }
}

using Net.Shared.Property;
using System.Collections.Generic;

namespace ElvaTo.ViewModels.Lists
{
    /// <summary>
    /// Interface for list view models
    /// </summary>
    public interface IListViewBaseViewModel<T>
    {
        /// <summary>
        /// Raised when the list asks to navigate.
        /// </summary>
        event System.EventHandler Navigate;
        ListViewHeaderViewModel HeaderViewModel { get; set; }
        IList<T> CellsViewModels { get; }
        /// <summary>
        /// Selection, preview and full mode flags for the whole list.
        /// </summary>
        bool ShowContextActions { get; set; }
        ValueProperty<bool> SelectionMode { get; set; }
        ValueProperty<bool> PreviewMode { get; set; }
        ValueProperty<bool> FullMode { get; set; }

        /// <summary>
        /// Sets the selection mode of all cell items
        /// </summary>
        void Select(bool value);

        /// <summary>
        /// Enables selection mode
        /// </summary>
        void EnterSelectionMode();

        /// <summary>
        /// Exits selection mode
        /// </summary>
        void ExitSelectionMode();
    }

    /// <summary>
    /// Reduced list model with only a header and cells, used for previews.
    /// </summary>
    public interface IListViewPreviewViewModel<T>
    {
        ListViewHeaderViewModel HeaderViewModel { get; set; }
        IList<T> CellsViewModels { get; }
    }
}

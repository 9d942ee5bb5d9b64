using System;
using System.Collections.Generic;
using Net.Shared.Property;
using ElvaTo.Models;
using Xamarin.Forms;

namespace ElvaTo.ViewModels.Cells
{
    /// <summary>
    /// Interface for list cells
    /// </summary>
    public interface IListViewCellViewModel : IDisposable
    {
        /// <summary>
        /// Indicates whether selection on tap should be enabled
        /// </summary>
        ValueProperty<bool> SelectionOnTap { get; set; }
        /// <summary>
        /// Is called if the cell was tapped
        /// </summary>
        event EventHandler Tapped;

        /// <summary>
        /// Is called if the items selection state has changed
        /// </summary>
        event EventHandler<bool> ItemSelectionStatusChanged;

        /// <summary>
        /// Called if the cell was swiped by the user
        /// </summary>
        void OnSwiped(object sender, EventArgs e);

        /// <summary>
        /// Called if the cell was tapped by the user
        /// </summary>
        void OnTapped(object sender, EventArgs e);

        /// <summary>
        /// Called if the cell has been pressed for a longer time span 
        /// </summary>
        void OnLongPress(object sender, EventArgs e);

        /// <summary>
        /// Determines whether the conext action buttons should be displayed 
        /// this is true for swipe gesture and if the option for showing this buttons
        /// was set to always by the user.
        /// </summary>
        ValueProperty<bool> ActionsVisible { get; }
        /// <summary>
        /// Key that identifies the cell.
        /// </summary>
        string Identifier { get; set; }
        ValueProperty<bool> Loading { get; set; }
        ValueProperty<DateTime> TimeStamp { get; set; }
        ValueProperty<string> Title { get; set; }
        ValueProperty<string> Value { get; set; }
        ValueProperty<bool> Selected { get; set; }

        /// <summary>
        /// Extra context actions, each a label paired with the action to run.
        /// </summary>
        List<KeyValuePair<string, Action>> CustomContextActions { get; set; }

        /// <summary>
        /// Determines whether the context action button should be displayed
        /// </summary>
        ValueProperty<bool> ShowContextActions { get; }
        /// <summary>
        /// Display values bound by the cell template.
        /// </summary>
        string ContextActionArrow { get; }
        ImageSource SelectionImagePath { get; }
        string ImagePath { get; }
        Color ListItemBackground { get; }

        /// <summary>
        /// Contains a value of a custom variable list entry which is displayed as a the first line
        /// within the preview
        /// </summary>
        ValueProperty<string> PreviewText { get; set; }

        /// <summary>
        /// Contains a value of a custom variable list entry which is displayed as a the second line
        /// within the preview
        /// </summary>
        ValueProperty<string> PreviewValue { get; set; }

        /// <summary>
        /// Account and server alias the cell's data comes from.
        /// </summary>
        TaldaTec Source { get; }
        string ServerAlias { get; }
    }

    /// <summary>
    /// Interface for list view preview cells
    /// </summary>
    public interface IListViewPreviewCellViewModel
    {
        /// <summary>
        /// Contains a value of a custom variable list entry which is displayed as a the first line
        /// within the preview
        /// </summary>
        string PreviewText { get; }

        /// <summary>
        /// Contains a value of a custom variable list entry which is displayed as a the second line
        /// within the preview
        /// </summary>
        string PreviewValue { get; }
    }
}

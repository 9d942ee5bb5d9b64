/*
 * Builds a log list row whose tap opens the bound item and whose long press toggles its selection,
 * both through the cell's view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Logging.ViewModel;

namespace ElvaTo.Logging.View
{
    public partial class LogListCell : ViewCell
    {
        /// <summary>
        /// Is null until the BindingContext is a LogListCellViewModel.
        /// </summary>
        public LogListCellViewModel ViewModel
        {
            get
            {
                return BindingContext as LogListCellViewModel;
            }
        }

        public LogListCell()
        {
            InitializeComponent();

            // Gestures come from the frame declared in XAML, so InitializeComponent must run
            // before these handlers are attached.
            TouchSupportFrameLogList.LongPress += TouchSupportFrame_LongPress;
            TouchSupportFrameLogList.Tapped += TouchSupportFrame_Tapped;
        }

        void TouchSupportFrame_Tapped(object sender, System.EventArgs e)
        {
            this.ViewModel.OpenItem();
        }

        void TouchSupportFrame_LongPress(object sender, System.EventArgs e)
        {
            this.ViewModel.ReverseSelected();
        }
    }
}

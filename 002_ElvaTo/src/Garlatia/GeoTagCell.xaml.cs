/*
 * A list cell with context actions that loads its compiled XAML layout and exposes its bound item
 * and two commands for binding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Cells;
using ElvaTo.Helpers;
using ElvaTo.Models;
using ElvaTo.Resources;
using System.Web;

namespace ElvaTo.Garlatia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeoTagCell : ContextActionsCell
    {
        /// <summary>
        /// The as cast yields null rather than throwing when the binding context is not a
        /// TemporaryObject.
        /// </summary>
        TemporaryObject Context => BindingContext as TemporaryObject;

        public Command ReplaceCommand { get; private set; }
        public Command RemoveCommand { get; private set; }

        public GeoTagCell()
        {
            InitializeComponent();
        }
    }
}

/*
 * Loads the tile's compiled XAML layout, then hands the imageView it defines to the shared base
 * setup.
 */
using ElvaTo.Core.Converters;
using ElvaTo.CustomControls;
using ElvaTo.Garlatia.ActionTiles.ValueTileViews;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Garlatia.ActionTiles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValueTileView3x1 : ValueTileViewBase
    {
        public ValueTileView3x1()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because the imageView field is only assigned by the
            // XAML load.
            InitializeBase(imageView);
        }
    }
}

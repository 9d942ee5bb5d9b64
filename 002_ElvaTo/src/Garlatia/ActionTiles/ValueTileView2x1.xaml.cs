/*
 * Loads this tile's compiled XAML, then passes its image element to the base view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.Core.Converters;
using FFImageLoading.Forms;

namespace ElvaTo.Garlatia.ActionTiles
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class ValueTileView2x1 : ValueTileViews.ValueTileViewBase
   {
      public ValueTileView2x1()
      {
         InitializeComponent();
         // imageView is set by InitializeComponent, so this call must come after it.
         InitializeBase(imageView);
      }
   }
}

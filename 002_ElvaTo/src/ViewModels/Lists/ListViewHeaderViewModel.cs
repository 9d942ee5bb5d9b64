/*
 * Bindable state for a list header: three observable values that start as loading, with empty
 * information text and no error.
 */
using Net.Shared.Property;

namespace ElvaTo.ViewModels.Lists
{
    public class ListViewHeaderViewModel
    {
        public ValueProperty<bool> IsLoading { get; set; }

        public ValueProperty<string> Information { get; set; }

        public ValueProperty<bool> HasError { get; set; }

        public ListViewHeaderViewModel()
        {
            this.IsLoading = new ValueProperty<bool>(true);
            this.Information = new ValueProperty<string>(string.Empty);
            this.HasError = new ValueProperty<bool>(false);
        }
    }
}

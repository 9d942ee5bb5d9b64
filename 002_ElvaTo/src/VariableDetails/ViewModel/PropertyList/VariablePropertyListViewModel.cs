/*
 * Backs one titled list of variable property rows, in either general or detailed mode. Its owner
 * adds the rows to Properties. Later value pushes go through SetProperties, which only updates
 * rows that already exist and never adds or removes any. OnRefresh raises RefreshRequired for
 * anyone who wants to reload the list.
 */
using Net.Shared.Property;
using ElvaTo.Interfaces.Variables;
using ElvaTo.Resources;
using ElvaTo.VariableDetails.Dependencies;
using ElvaTo.ViewModels.Lists;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace ElvaTo.VariableDetails.ViewModel.PropertyList
{
  public class VariablePropertyListViewModel : NotifyProperty
  {
    public event EventHandler RefreshRequired;

    public ListViewHeaderViewModel HeaderViewModel { get; set; }

    public ObservableCollection<VariablePropertyViewModel> Properties { get; set; }

    public string HeaderTitle { get; set; }

    public VariablePropertyListViewModel(PropertiesMode mode)
    {
      Properties = new ObservableCollection<VariablePropertyViewModel>();
      // Only Detailed mode gets the detailed label. Every other mode gets the general label, and
      // the same text also goes into the header's Information below.
      HeaderTitle = mode == PropertiesMode.Detailed ? AppResources.LabelDetailedProperties : AppResources.LabelGeneralProperties;
      HeaderViewModel = new ListViewHeaderViewModel()
      {
        Information = { Value = mode == PropertiesMode.Detailed ? AppResources.LabelDetailedProperties : AppResources.LabelGeneralProperties },
        IsLoading = { Value = false }
      };
    }

    public void OnRefresh()
    {
      // The handler is copied to a local first, so an unsubscribe between the null check and the
      // call cannot cause a null invocation.
      EventHandler refreshRequired = RefreshRequired;
      if (refreshRequired == null)
        return;
      refreshRequired((object)this, EventArgs.Empty);
    }

    internal void SetProperties(IEnumerable<VariablePropertyWithValue> properties)
    {
      // A null sequence is treated as empty and changes nothing. An entry with no matching row is
      // ignored.
      foreach (VariablePropertyWithValue propertyWithValue in properties ?? Enumerable.Empty<VariablePropertyWithValue>())
      {
        ObservableCollection<VariablePropertyViewModel> properties1 = this.Properties;
        // The match uses the property enum value. If two rows share one value, only the first one
        // found receives the new value.
        VariablePropertyViewModel propertyViewModel = properties1 != null ? properties1.FirstOrDefault<VariablePropertyViewModel>((Func<VariablePropertyViewModel, bool>) (x => x.VariableProperty.Equals((object)propertyWithValue.Property))) : (VariablePropertyViewModel)null;
        if (propertyViewModel != null)
          propertyViewModel.Value.Value = propertyWithValue.Value;
      }
    }
  }
}

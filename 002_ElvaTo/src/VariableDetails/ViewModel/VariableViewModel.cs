/*
 * Holds the data for one variable's detail screen, fed by an IVariableDetailsProvider. The
 * constructor creates every bindable value, subscribes to provider events and sets up the command
 * sub-view model for the variable's type. InitializeAsync must follow to supply navigation, check
 * the bookmark state and build the property lists. Value updates are copied into the same property
 * instances that were handed to the command sub-view model, so command panels see each update
 * without copying. Dispose unsubscribes from the provider and disposes both it and the command
 * sub-view model.
 */
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Core.Const;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Interfaces.Variables;
using ElvaTo.Resources;
using ElvaTo.VariableDetails.Dependencies;
using ElvaTo.VariableDetails.View.CommandViews;
using ElvaTo.VariableDetails.ViewModel.Command;
using ElvaTo.VariableDetails.ViewModel.PropertyList;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElvaTo.VariableDetails.ViewModel
{
  public class VariableViewModel : NotifyProperty, IVariableViewModel, IDisposable
  {
    private INavigation _navigation;

    public VariablePropertyListViewModel GeneralViewModel { get; set; }

    public VariablePropertyListViewModel DetailedViewModel { get; set; }

    public Xamarin.Forms.Command EditCommand { get; set; }

    public IVariableDetailsProvider Provider { get; }

    public ValueProperty<bool> InMaintenance { get; set; }

    public ObservableCollection<DataTemplate> Views { get; set; }

    public List<Xamarin.Forms.View> RealViews { get; set; }

    public ValueProperty<bool> CommandMode { get; set; }

    public ValueProperty<bool> CommandAllowed { get; set; }

    public ValueProperty<bool> BigValue { get; set; }

    public ValueProperty<string> Error { get; set; }

    public ValueProperty<bool> CompleteMode { get; set; }

    public ValueProperty<string> VariableName { get; set; }

    public ValueProperty<object> VariableValue { get; set; }

    public ValueProperty<object> VariableQuality { get; set; }

    public ValueProperty<bool?> AlarmBitValue { get; set; }

    public ValueProperty<string> Unit { get; set; }

    public ValueProperty<string> Branch { get; set; }

    public ValueProperty<string> TypeImageSource { get; set; }

    public ValueProperty<string> VariableDescription { get; set; }

    public ValueProperty<string> ValueAsString { get; set; }

    public ValueProperty<DateTime> UpdateTime { get; set; }

    public ValueProperty<VariableAccessRights> AccessRights { get; set; }

    public ValueProperty<bool> Bookmarked { get; set; }

    /// <summary>
    /// Bookmarking is tied to one fixed client id. The check decides the bookmark subscription in
    /// the constructor and whether InitializeAsync checks the bookmark state.
    /// </summary>
    public bool IsBookmarkable => AppConfiguration.Config.ClientID == "TouchVue";

    public string ServerAlias => Provider?.Account?.Alias;

    public ValueProperty<double> Minimum { get; set; }

    public ValueProperty<double> Maximum { get; set; }

    public ValueProperty<double> CommandMinimum { get; set; }

    public ValueProperty<double> CommandMaximum { get; set; }

    public ValueProperty<string> StringFormat { get; set; }

    public ValueProperty<string> EditCommandIcon { get; set; }

    public ValueProperty<ImageSource> BookmarkedPath { get; set; }

    public string BookmarkedLocalPath => "Favorite";

    public ValueProperty<string[]> CommandValues { get; set; }

    public VariableCommandViewModel VariableCommandViewModel { get; set; }

    public VariableViewModel(IVariableDetailsProvider provider)
    {
      Unit = new ValueProperty<string>();
      Views = new ObservableCollection<DataTemplate>();
      RealViews = new List<Xamarin.Forms.View>();
      // On a tablet the screen starts in command mode. The edit icon is then a blank space and
      // EditCommand is never created, as the check before it shows.
      CommandMode = new ValueProperty<bool>(Device.Idiom == TargetIdiom.Tablet);
      EditCommandIcon = new ValueProperty<string>(Device.Idiom != TargetIdiom.Tablet ? "EditValue.png" : " ");
      Provider = provider;
      VariableName = new ValueProperty<string>(Provider.VariableName);
      BigValue = new ValueProperty<bool>(Provider.VariableType != VariableTypes.Alarm);
      InMaintenance = new ValueProperty<bool>(false);
      VariableValue = new ValueProperty<object>();
      VariableQuality = new ValueProperty<object>();
      CommandAllowed = new ValueProperty<bool>(false);
      // These two labels are the defaults until an update replaces them. EditCommand writes false
      // for the label at index 0 and true for the one at index 1.
      CommandValues = new ValueProperty<string[]>(new string[] { AppResources.ButtonBit0, AppResources.ButtonBit1 });
      CompleteMode = new ValueProperty<bool>(true);
      Error = new ValueProperty<string>();
      UpdateTime = new ValueProperty<DateTime>();
      // Minimum, Maximum, CommandMinimum and CommandMaximum use a 0 to 65000 range until the first
      // update for a register.
      Minimum = new ValueProperty<double>(0d);
      Maximum = new ValueProperty<double>(65000d);
      CommandMinimum = new ValueProperty<double>(0d);
      CommandMaximum = new ValueProperty<double>(65000d);
      AlarmBitValue = new ValueProperty<bool?>();
      Branch = new ValueProperty<string>();
      ValueAsString = new ValueProperty<string>("?");
      StringFormat = new ValueProperty<string>();
      VariableDescription = new ValueProperty<string>();
      TypeImageSource = new ValueProperty<string>(ImageConfig.VariableImage(Provider.VariableType));
      AccessRights = new ValueProperty<VariableAccessRights>(VariableAccessRights.Read);
      Bookmarked = new ValueProperty<bool>(false);
      BookmarkedPath = new ValueProperty<ImageSource>(ImageConfig.GetBookMarkImage);

      Bookmarked.PropertyChanged += Bookmarked_PropertyChanged;
      Provider.PropertiesUpdated += SetValues;
      Provider.ValueUpdated += _provider_ValueUpdated;
      if (IsBookmarkable)
      {
        Provider.BookmarkStatusChanged += _provider_BookmarkStatusChanged;
      }

      if (!CommandMode.Value)
      {
        // Handles an edit by variable type: alarms go to the alarm commander, bits to an action
        // sheet, and registers and text to pushed pages. Any other type toggles CommandMode. An
        // unknown variable does nothing.
        EditCommand = new Xamarin.Forms.Command(async () =>
        {
          try
          {
            if (Provider.UnknownVariable)
              return;

            if (Provider.VariableType == VariableTypes.Alarm)
            {
              using (var commander = new AlarmCommander(Provider.Account, Provider.VariableName, _navigation))
              {
                // The alarm command needs an event code in VariableValue. Until the first value
                // update arrives, an error message is shown instead.
                if (VariableValue.Value is AlarmSupportedEventCode)
                {
                  await commander.Command(InMaintenance.Value, (AlarmSupportedEventCode)VariableValue.Value, AlarmBitValue.Value, CommandAllowed.Value, default(CancellationToken));
                  return;
                }
                Messager.Error(AppResources.LabelNoAlarmStatus);
                return;
              }
            }

            if (Provider.VariableType == VariableTypes.Bit)
            {
              if (CommandAllowed.Value)
              {
                using (var commander = new VariableCommander(Provider.Account, Provider.VariableName))
                {
                  // Cancel, or a choice that matches neither label, writes nothing.
                  var selectedCommand = await Messager.ActionSheet(AppResources.LabelSetValue, AppResources.ButtonCancel, null, CommandValues.Value);
                  if (selectedCommand == AppResources.ButtonCancel)
                    return;

                  if (selectedCommand == CommandValues.Value[0])
                    await commander.Write(false, CancellationToken.None);

                  if (selectedCommand == CommandValues.Value[1])
                    await commander.Write(true, CancellationToken.None);

                  return;
                }
              }
              Messager.Error(AppResources.LabelNoCommandAllowed);
              return;
            }

            if (Provider.VariableType == VariableTypes.Register)
            {
              if (CommandAllowed.Value)
              {
                // The register model is refreshed before its page is pushed, so the page opens
                // with current data.
                VariableCommandViewModel.RefreshRegister();
                await _navigation.PushAsync(new ContentPage() { Content = new RegisterCommandView(VariableCommandViewModel.RegisterCommandViewModel) });
                return;
              }
              Messager.Error(AppResources.LabelNoCommandAllowed);
              return;
            }

            if (Provider.VariableType == VariableTypes.Text)
            {
              if (CommandAllowed.Value)
              {
                await _navigation.PushAsync(new KeyboardPage() { Content = new TextCommandView(VariableCommandViewModel.TextCommandViewModel) });
                return;
              }
              Messager.Error(AppResources.LabelNoCommandAllowed);
              return;
            }

            CommandMode.Value = !CommandMode.Value;
          }
          catch (Exception ex)
          {
            // Errors are logged but not shown to the user.
            Messager.LogError("[REALTIMEDATA]", ex, "Unable to open command variable dialog");
          }
        });
      }

      // A command sub-view model is built for every type. Only the one Init call that matches the
      // type runs, because each branch returns early, and it receives the shared properties by
      // reference.
      VariableCommandViewModel = new VariableCommandViewModel(new VariableCommander(Provider.Account, Provider.VariableName), new AlarmCommander(Provider.Account, Provider.VariableName, _navigation));

      if (Provider.VariableType == VariableTypes.Register)
      {
        VariableCommandViewModel.InitRegister(VariableValue, CommandMinimum, CommandMaximum, StringFormat);
        return;
      }
      if (Provider.VariableType == VariableTypes.Text)
      {
        VariableCommandViewModel.InitText(VariableValue);
        return;
      }
      if (Provider.VariableType == VariableTypes.Bit)
      {
        VariableCommandViewModel.InitBit(VariableValue, CommandValues);
        return;
      }
      if (Provider.VariableType == VariableTypes.Alarm)
      {
        VariableCommandViewModel.InitAlarm(VariableValue, InMaintenance, AlarmBitValue, CommandAllowed);
      }
    }

    /// <summary>
    /// Navigation must be set before the property lists are built, because each row captures it for
    /// its tap action.
    /// </summary>
    public async Task InitializeAsync(INavigation navigation)
    {
      _navigation = navigation;
      if (IsBookmarkable)
      {
        await Provider.CheckBookmarkAsync();
      }
      await UpdatePropertyCollections();
    }

    private void SetValues(VariablePropertiesUpdatedArgs obj)
    {
      // Either list may be null, when the variable has no properties of that kind or before
      // InitializeAsync has built them.
      GeneralViewModel?.SetProperties(obj.Properties);
      DetailedViewModel?.SetProperties(obj.Properties);
    }

    private async Task<bool> UpdatePropertyCollections()
    {
      // Rebuilds both lists from scratch. A category with no properties is set to null rather than
      // left as an empty list.
      PropertiesCollection collection = await Provider.GetProperties();

      if (collection.General.Any())
      {
        GeneralViewModel = new VariablePropertyListViewModel(PropertiesMode.General);
        foreach (var property in collection.General)
        {
          GeneralViewModel.Properties.Add(new VariablePropertyViewModel(property, _navigation, VariableName.Value));
        }
      }
      else
      {
        GeneralViewModel = null;
      }

      if (collection.Detailed.Any())
      {
        DetailedViewModel = new VariablePropertyListViewModel(PropertiesMode.Detailed);
        foreach (var property in collection.Detailed)
        {
          DetailedViewModel.Properties.Add(new VariablePropertyViewModel(property, _navigation, VariableName.Value));
        }
      }
      else
      {
        DetailedViewModel = null;
      }

      return true;
    }

    private void _provider_BookmarkStatusChanged(bool obj)
    {
      Bookmarked.Value = obj;
      BookmarkedPath.Value = ImageConfig.GetBookMarkImage;
    }

    private void _provider_ValueUpdated(VariableValueChangedArgs obj)
    {
      // All updates to bound properties run on the main thread. Any exception inside is logged at
      // debug level, and the assignments after it are skipped.
      Device.BeginInvokeOnMainThread(() =>
      {
        try
        {
          if (Provider.VariableType == VariableTypes.Alarm)
          {
            // While in maintenance, the icon shows the taken-into-account event whatever the
            // actual event code is.
            TypeImageSource.Value = ImageConfig.AlarmEventImage(obj.InMaintenance ? AlarmSupportedEventCode.AlarmTakenIntoAccount : obj.EventCode);
          }

          // For alarms, VariableValue holds the event code that the alarm command panel tests, and
          // the raw value goes into AlarmBitValue. The bool? cast throws if the raw value is some
          // other boxed type.
          VariableValue.Value = Provider.VariableType == VariableTypes.Alarm ? (object)obj.EventCode : obj.VariableValue;

          if (Provider.VariableType == VariableTypes.Alarm)
          {
            AlarmBitValue.Value = (bool?)obj.VariableValue;
          }

          VariableQuality.Value = EnumDescriptionConverter.Instance.Convert(obj.Quality, typeof(string), "Description", CultureInfo.CurrentCulture).ToString();
          UpdateTime.Value = obj.TimeStamp;
          CommandAllowed.Value = obj.CommandAllowed;
          CommandValues.Value = obj.CommandValues;
          ValueAsString.Value = obj.ValueAsString;

          // For alarms, the generic text set just above is replaced with the maintenance label or
          // the description of the event code.
          if (Provider.VariableType == VariableTypes.Alarm)
          {
            ValueAsString.Value = obj.InMaintenance ? AppResources.LabelTakenIntoAccount : EnumDescriptionConverter.Instance.Convert(obj.EventCode, typeof(string), "Description", CultureInfo.CurrentCulture).ToString();
          }

          VariableDescription.Value = obj.Description;

          // Range and format values are only copied for registers. Other types keep the defaults
          // from the constructor.
          if (Provider.VariableType == VariableTypes.Register)
          {
            Minimum.Value = obj.Minimum;
            Maximum.Value = obj.Maximum;
            CommandMinimum.Value = obj.CommandMinimum;
            CommandMaximum.Value = obj.CommandMaximum;
            StringFormat.Value = Core.Misc.ConvertFormatString(obj.Format);
          }

          Branch.Value = obj.Branch;
          InMaintenance.Value = obj.InMaintenance;
          Unit.Value = obj.Unit;
        }
        catch (Exception ex)
        {
          Messager.LogDebug("[REALTIMEDATA]", ex, "ValueUpdated error");
        }
      });
    }

    private void Bookmarked_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // A bookmark change also raises a change notification for BookmarkedPath, so the image bound
      // to it is read again.
      OnPropertyChanged(new string[] { nameof(BookmarkedPath) });
    }

    public void Dispose()
    {
      // Handlers are removed before the provider is disposed. The bookmark handler is removed even
      // if it was never added, which is harmless.
      if (Provider != null)
      {
        Provider.PropertiesUpdated -= SetValues;
        Provider.ValueUpdated -= _provider_ValueUpdated;
        Provider.BookmarkStatusChanged -= _provider_BookmarkStatusChanged;
      }
      Provider?.Dispose();
      VariableCommandViewModel?.Dispose();
    }

    public async Task ReverseBookmark()
    {
      try
      {
        // The provider gets the current bookmark state, and any failure is shown to the user as an
        // error.
        await Provider?.ReverseBookmark(Bookmarked.Value);
      }
      catch (Exception e)
      {
        Messager.Error(e);
      }
    }
  }
}

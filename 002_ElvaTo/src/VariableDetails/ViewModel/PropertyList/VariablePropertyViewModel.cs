/*
 * Shows one variable property row: a description, a text value, and an optional icon chosen by
 * content type. Tapping the row turns the value into a mailto, sms or tel URI, or uses it as a web
 * address, and opens it through the platform launcher. The constructor fixes the description, icon
 * and tap command. Value is filled in later by the owning list, and the tap reads Value at the
 * moment of the tap.
 */
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Core.Const;
using ElvaTo.Core.Helpers;
using ElvaTo.Helpers;
using ElvaTo.Interfaces.Variables;
using ElvaTo.Resources;
using ElvaTo.VariableDetails.Dependencies;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace ElvaTo.VariableDetails.ViewModel.PropertyList
{
  public class VariablePropertyViewModel : NotifyProperty
  {
    public Xamarin.Forms.Command TapCommand { get; set; }
    private readonly INavigation _navigation;
    private readonly string _variableName;

    public ValueProperty<string> Description { get; set; }
    public ValueProperty<string> Value { get; set; }

    public ValueProperty<string> ImagePath { get; set; }

    public VariableProperty VariableProperty { get; }

    public ValueProperty<bool> HasImage { get; set; }

    public VariablePropertyViewModel(VariablePropertyWithValue property, INavigation navigation, string variableName)
    {
      _variableName = variableName;
      _navigation = navigation;
      VariableProperty = property.Property;
      // This builds "<property description> - <content type description>", or just the property
      // description when ContentType is None. If that comes out empty, the enum name is used
      // instead.
      Description = new ValueProperty<string>(property.Property.GetEnumDescription<VariableProperty>() + (property.ContentType != ContentType.None ? " - " + property.ContentType.GetEnumDescription<ContentType>() : ""));
      if (string.IsNullOrEmpty(Description.Value))
      {
        Description.Value = property.Property.ToString();
      }
      Value = new ValueProperty<string>();
      // HasImage is true for any content type other than None, even one that CheckImage maps to an
      // empty image key.
      ImagePath = new ValueProperty<string>(property.ContentType == ContentType.None ? "" : CheckImage(property.ContentType));
      HasImage = new ValueProperty<bool>(property.ContentType != ContentType.None);

      TapCommand = new Xamarin.Forms.Command(async () =>
      {
        await OpenPropertyAction(property.ContentType, Value.Value);
      });
    }

    private string CheckImage(ContentType content)
    {
      switch (content)
      {
        case ContentType.Email:
          return "Email";
        case ContentType.PhoneNumber:
          return "Phone";
        case ContentType.SMS:
          return "SMS";
        case ContentType.SMSPhoneNumber:
          return "PhoneSMS";
        case ContentType.WebAddress:
          return "WEB";
        default:
          return "";
      }
    }

    /// <summary>
    /// Returns false only for None and true otherwise, including after a failure. Exceptions from
    /// the dialog or the launcher are shown as a toast instead of being thrown.
    /// </summary>
    private async Task<bool> OpenPropertyAction(ContentType ContentType, string Receiver)
    {
      try
      {
        var uri = "";

        switch (ContentType)
        {
          case ContentType.Email:
            {
              // Semicolons become commas to form a recipient list. For example, "A;B" becomes
              // "mailto:A,B?subject=<ClientID>-<variable name>".
              uri = @"mailto:" + Receiver.Replace(';', ',') + GenerateMessage("subject");
            }
            break;
          case ContentType.WebAddress:
            {
              uri = Receiver;
            }
            break;
          case ContentType.PhoneNumber:
            {
              uri = @"tel:" + Receiver;
            }
            break;
          case ContentType.SMS:
            {
              uri = @"sms:" + Receiver.Replace(';', ',') + GenerateMessage("body");
            }
            break;
          case ContentType.SMSPhoneNumber:
            {
              // The action sheet is shown on the topmost page of the navigation stack. If the user
              // cancels, uri stays empty, fails the check below and produces the invalid-input
              // toast.
              var action = await _navigation.NavigationStack.LastOrDefault().DisplayActionSheet(AppResources.TitleSelectAction, AppResources.ButtonCancel, null, AppResources.EnumContentTypePhoneNumber, AppResources.EnumContentTypeSMS);
              if (action == AppResources.EnumContentTypePhoneNumber)
              {
                uri = @"tel:" + Receiver;
              }

              if (action == AppResources.EnumContentTypeSMS)
              {
                uri = @"sms:" + Receiver.Replace(';', ',') + GenerateMessage("body");
              }
            }
            break;
          case ContentType.None:
            return false;
        }

        // Only an absolute, well-formed URI is launched. A bare web address without a scheme falls
        // through to the toast.
        if (Uri.IsWellFormedUriString(uri, UriKind.Absolute))
        {

          await Launcher.OpenAsync(new Uri(uri));
        }
        else
        {
          Messager.Toast(string.Format(AppResources.ExceptionInvalidInput, uri));
        }
      }
      catch (Exception ex)
      {
        Messager.Toast(ex);
      }
      return true;
    }

    private string GenerateMessage(string argument)
    {
      // Adds a single query parameter made of the configured client id and the variable name
      // joined by a hyphen.
      return $"?{argument}={AppConfiguration.Config.ClientID}-{_variableName}";
    }
  }
}

/*
 * Settings page for a server's alias, host, port and certificate-error switch. The cells are
 * filled once from the view model's values and are not bound, so edits only reach the view model
 * when UpdateChanges copies them across and calls SaveParameters. That happens either from the
 * Done toolbar button, which then pops the page, or from Dispose. The _savedViewModel flag keeps
 * the save from running twice through those two paths.
 */
using System;
using Net.Shared.Helpers;
using Net.Shared;
using Net.Shared.Property;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Core;
using ElvaTo.Core.Converters;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Cells;
using ElvaTo.Helpers;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebServices;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace ElvaTo.Accounts.EditAccount
{
    public class ServerEditingPage : ContentPage, IDisposable
    {
        private ServerEditViewModel _viewModel;
        private SvSwitchCell _certificateCell;
        private SvEntryCell _aliasCell;
        private SvEntryCell _hostCell;
        private SvEntryCell _portCell;
        
        /// <summary>
        /// Static, so it is shared by every instance. Each constructor resets it to false, which
        /// also affects any other open editing page.
        /// </summary>
        private static bool _savedViewModel;

        public ServerEditingPage(ServerEditViewModel viewModel)
        {
            _savedViewModel = false;
            
            _viewModel = viewModel;
            BindingContext = _viewModel;
            Title = AppResources.TitleServerConfiguration;
            
            var config = new TableSection(AppResources.TitleAppConfiguration)
            {
                (_aliasCell = new SvEntryCell
                {
                    MaxLength = 80,
                    AutomationId = "SvEntryCell_Alias",
                    Label = AppResources.LabelAlias,
                    Text = _viewModel.Alias.Value,
                    Placeholder = AppResources.ExampleAlias
                }),

                (_hostCell = new SvEntryCell
                {
                    MaxLength = 1024,
                    AutomationId = "SvEntryCell_Host",
                    Label = AppResources.LabelHost,
                    Text = _viewModel.HostName.Value,
                    Keyboard = Keyboard.Create(KeyboardFlags.None),
                    Placeholder = AppResources.ExampleAddress
                }),

                (_portCell = new SvEntryCell
                {
                    MaxLength = 6,
                    AutomationId = "SvEntryCell_Port",
                    Keyboard = Keyboard.Numeric,
                    Label = AppResources.LabelPort,
                    Text = _viewModel.Port.Value
                })
            };

            var security = new TableSection(AppResources.TitleSecurity)
            {
                (_certificateCell = new SvSwitchCell
                {
                    IsEnabled = AppConfiguration.Restrictions.IgnoreCertificateErrorsEnabled,
                    AutomationId = "SvSwitchCell_IgnoreCertificateErrors",
                    Label = AppResources.LabelIgnoreCertificateErrors,
                    On = _viewModel.IgnoreCertificateErrors.Value
                })
            };


            var root = new TableRoot
            {
                config,
                security
            };

            var view = new SvTableView
            {
                Intent = TableIntent.Settings,
                RowHeight = (Device.RuntimePlatform == Device.iOS) ? 65 : 40,
                HasUnevenRows = true,
                Root = root
            };

            Content = view;
            
            ToolbarItems.Add(new ToolbarItem{
                Text=AppResources.ButtonDone,
                Command=new Command(SaveCommand_Execute)
            });
        }

        /// <summary>
        /// Saves only if neither Done nor Dispose has already saved, then pops the page through
        /// SafeRun.
        /// </summary>
        private void SaveCommand_Execute(object obj)
        {
            if (!_savedViewModel)
            {
                UpdateChanges();
            }

            Navigation.PopAsync().SafeRun();
        }

        /// <summary>
        /// Ignores the flag, so a direct call always saves again. It then marks the edits as saved
        /// so Done and Dispose skip the save.
        /// </summary>
        public void UpdateChanges()
        {
            //Update viewmodel
            _viewModel.Alias.Value = _aliasCell.Text;
            _viewModel.HostName.Value = _hostCell.Text;
            _viewModel.Port.Value = _portCell.Text;
            _viewModel.IgnoreCertificateErrors.Value = _certificateCell.On;

            _viewModel.SaveParameters();
            _savedViewModel = true;
        }

        /// <summary>
        /// Saves pending edits if Done was not used before disposal.
        /// </summary>
        public void Dispose()
        {
            if (!_savedViewModel)
            {
                UpdateChanges();
            }
        }
    }
}

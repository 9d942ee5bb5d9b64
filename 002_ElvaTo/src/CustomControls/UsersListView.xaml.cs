/*
 * Shows a list of users whose row layout depends on ShowAccess, which swaps the list's item
 * template between two templates kept in the view's resources. A row button opens an action sheet
 * of four access levels and writes the chosen level to that user's SelectedAccess.Value, but only
 * while AllowManageAccess is true.
 */
using System;
using System.Collections.Generic;
using static Net.Shared.Helpers.Messager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Resx = ElvaTo.Resources.AppResources;
using Net.Shared.Helpers;
using Messaging.Shared.Models;

namespace ElvaTo.CustomControls
{
    public partial class UsersListView : ContentView
    {
        bool _showAccess = false;
        public List<PermissionLevels> PermissionLevelsList { get; private set; }
        public Command ChangeAccessCommand { get; private set; }
        public bool ShowAccess {
            get {
                return _showAccess;
            }
            set {
                _showAccess = value;
                if (listView == null) return;
                // True selects the "managableListView" resource and false selects
                // "selectableListView". If listView is null, the value is stored but no template
                // is applied.
                listView.ItemTemplate = value ? Resources["managableListView"] as DataTemplate : Resources["selectableListView"] as DataTemplate;
            }
        }

        /// <summary>
        /// AccessButton_Clicked checks this flag, and it defaults to false, so access buttons do
        /// nothing until it is set.
        /// </summary>
        public bool AllowManageAccess { get; set; }

        public UsersListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes through to listView. The getter returns null and the setter is ignored when
        /// listView is null.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get
            {
                return listView?.ItemTemplate;
            }
            set
            {
                if (listView == null) return;
                listView.ItemTemplate = value;
            }
        }

        /// <summary>
        /// Because the handler is async void, any exception is caught here and passed to Error.
        /// </summary>
        async void AccessButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!AllowManageAccess) return;
                // The button's BindingContext is the row's item, and rows whose item is not a User
                // are ignored.
                var user = (sender as Button)?.BindingContext as User;
                if (user == null) return;
                var action = await Messager.ActionSheet(Resx.TitleChooseAccessLevel, Resx.ButtonCancel, null, new string[]
                {
                     Resx.EnumAccessLevelReadonly,
                     Resx.EnumAccessLevelGuest,
                     Resx.EnumAccessLevelAdmin,
                     Resx.EnumAccessLevelOwner
                });
                // Cancel or any unmatched result falls through every branch and leaves the access
                // unchanged.
                if (action == Resx.EnumAccessLevelOwner)
                {
                    user.SelectedAccess.Value = PermissionLevels.Owner;
                    return;
                }
                else if (action == Resx.EnumAccessLevelAdmin) 
                {
                    user.SelectedAccess.Value = PermissionLevels.Admin;
                    return;
                }
                else if (action == Resx.EnumAccessLevelGuest)
                {
                    // The Guest label maps to PermissionLevels.Write.
                    user.SelectedAccess.Value = PermissionLevels.Write;
                    return;
                }
                else if (action == Resx.EnumAccessLevelReadonly)
                {
                    user.SelectedAccess.Value = PermissionLevels.Read;
                    return;
                }

            }
            catch (Exception ex)
            {
                Error(ex);
            }
            
        }
    }
}

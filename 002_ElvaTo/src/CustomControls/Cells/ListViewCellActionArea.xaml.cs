/*
 * Drives a swipeable action strip for a list cell. Swipes and taps on TouchSupportActions set the
 * bound view model's ActionsVisible flag, and each change of that flag resizes the grid columns
 * and raises NeededWidth. Up to three labeled actions come from CustomContextActions. Assigning
 * that list relabels Command1 to Command3 and attaches one shared tap recognizer that runs the
 * matching action. Width is a 40-unit leading column plus 84 units per action.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElvaTo.ViewModels;
using ElvaTo.ViewModels.Cells;

namespace ElvaTo.CustomControls.Cells
{
    public partial class ListViewCellActionArea : ContentView
    {
        /// <summary>
        /// Only assigning a different value runs RefreshContextActions, including assigning null.
        /// Adding to or removing from the same list instance raises no change.
        /// </summary>
        public static readonly BindableProperty CustomContextActionsProperty =
            BindableProperty.Create(
                nameof(CustomContextActions),
                typeof(IList<KeyValuePair<string, Action>>),
                typeof(ViewCell),
                new List<KeyValuePair<string, Action>>(),
                BindingMode.OneWay,
                propertyChanged: CustomContextActionsPropertyChanged);

        /// <summary>
        /// Holds the single recognizer attached to the command labels, so the next refresh can
        /// detach it before attaching a new one.
        /// </summary>
        private TapGestureRecognizer _commandTapRecognizer;

        /// <summary>
        /// Example: two actions with the strip visible give 2 * 84 + 40 = 208. When the strip is
        /// hidden, there is no suitable view model, or the list is null, the width stays 40.
        /// </summary>
        public double NeededWidth
        {
            get
            {
                var viewModel = BindingContext as ListViewCellBaseViewModel;
                if (viewModel != null && viewModel.ActionsVisible.Value && CustomContextActions != null)
                {
                    return CustomContextActions.Count * 84 + 40;
                }
                return 40;
            }
        }

        /// <summary>
        /// Recomputed on every use, so handlers see the current binding context, or null when it is
        /// not a ListViewCellBaseViewModel.
        /// </summary>
        private ListViewCellBaseViewModel _viewModel => BindingContext as ListViewCellBaseViewModel;

        public IList<KeyValuePair<string, Action>> CustomContextActions
        {
            get { return (IList<KeyValuePair<string, Action>>)GetValue(CustomContextActionsProperty); }
            set { SetValue(CustomContextActionsProperty, value); }
        }

        private static void CustomContextActionsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ListViewCellActionArea)?.RefreshContextActions();
        }

        public ListViewCellActionArea()
        {
            InitializeComponent();

            // A left swipe opens the strip, a right swipe closes it, and a tap toggles it. Each is
            // ignored while there is no view model.
            TouchSupportActions.SwipedLeft += (sender, args) =>
            {
                if (_viewModel == null)
                    return;
                _viewModel.ActionsVisible.Value = true;
            };
            TouchSupportActions.SwipedRight += (sender, args) =>
            {
                if (_viewModel == null)
                    return;
                _viewModel.ActionsVisible.Value = false;
            };
            TouchSupportActions.Tapped += (sender, args) =>
            {
                if (_viewModel == null)
                    return;
                _viewModel.ActionsVisible.Value = !_viewModel.ActionsVisible.Value;
            };

            // Raised here initially; later visibility changes raise it again from the
            // ActionsVisible subscription.
            OnPropertyChanged(nameof(NeededWidth));
        }

        /// <summary>
        /// Rebuilds the four columns. The first is always 40, and each later one is 84 while an
        /// action exists for it, up to three, or 0 otherwise. Example: one action while visible
        /// gives 40, 84, 0, 0. When hidden, every action column is 0. With no view model the
        /// columns are left unchanged.
        /// </summary>
        public void ChangeLayout()
        {
            var viewModel = BindingContext as ListViewCellBaseViewModel;
            if (viewModel == null)
                return;

            if (viewModel.ActionsVisible.Value && CustomContextActions != null)
            {
                int count = CustomContextActions.Count;
                ContextActionGrid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(count > 0 ? 84 : 0, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(count > 1 ? 84 : 0, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(count > 2 ? 84 : 0, GridUnitType.Absolute) },
                };
                // Forces a layout pass so the replaced column widths are applied right away.
                ContextActionGrid.ForceLayout();
                return;
            }

            ContextActionGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) },
                new ColumnDefinition { Width = new GridLength(0, GridUnitType.Absolute) },
                new ColumnDefinition { Width = new GridLength(0, GridUnitType.Absolute) },
                new ColumnDefinition { Width = new GridLength(0, GridUnitType.Absolute) },
            };
            ContextActionGrid.ForceLayout();
        }

        /// <summary>
        /// For each non-null context set here, a handler is added to its ActionsVisible. That
        /// handler re-lays out the grid first and then raises NeededWidth, so listeners read the
        /// width after the columns match it.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (_viewModel != null)
            {
                _viewModel.ActionsVisible.PropertyChanged += (sender, args) =>
                {
                    ChangeLayout();
                    OnPropertyChanged(nameof(NeededWidth));
                };
            }
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Detaching the old recognizer from all three labels first keeps each label at no more
        /// than one tap handler from this control.
        /// </summary>
        private void RefreshContextActions()
        {
            if (_commandTapRecognizer != null)
            {
                Command1.GestureRecognizers.Remove(_commandTapRecognizer);
                Command2.GestureRecognizers.Remove(_commandTapRecognizer);
                Command3.GestureRecognizers.Remove(_commandTapRecognizer);
                _commandTapRecognizer = null;
            }

            // The arrow shows only when there is at least one action. A null list hides it and
            // leaves the labels' earlier text untouched.
            ActionArrow.IsVisible = CustomContextActions != null && CustomContextActions.Any();
            if (CustomContextActions == null)
                return;

            if (CustomContextActions.Count > 0)
                Command1.Text = CustomContextActions[0].Key;
            if (CustomContextActions.Count > 1)
                Command2.Text = CustomContextActions[1].Key;
            if (CustomContextActions.Count > 2)
                Command3.Text = CustomContextActions[2].Key;

            // One recognizer is shared by the labels, and the handler tells them apart by sender.
            // It rechecks Count against the current list when tapped, so a tap on a label past the
            // end does nothing.
            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += (sender, args) =>
            {
                var label = sender as Label;
                if (label == Command1 && CustomContextActions.Count > 0)
                {
                    CustomContextActions[0].Value();
                    return;
                }
                if (label == Command2 && CustomContextActions.Count > 1)
                {
                    CustomContextActions[1].Value();
                    return;
                }
                if (label == Command3 && CustomContextActions.Count > 2)
                {
                    CustomContextActions[2].Value();
                }
            };

            // Labels beyond the action count get no recognizer, and their text stays as it was
            // before.
            if (CustomContextActions.Count > 0)
                Command1.GestureRecognizers.Add(tapRecognizer);
            if (CustomContextActions.Count > 1)
                Command2.GestureRecognizers.Add(tapRecognizer);
            if (CustomContextActions.Count > 2)
                Command3.GestureRecognizers.Add(tapRecognizer);

            _commandTapRecognizer = tapRecognizer;
        }
    }
}

/*
 * Shows a list item as a three-state check (0 unset, 1 yes, 2 no) with a matching image, plus up
 * to three action buttons taken from the item's Action1–Action3 texts. Tapping the cell moves the
 * state on and reports it through the item's grandparent with SendVariable. Action commands pass
 * their string to SendMessage on that same grandparent. Exceptions from either path go to
 * Messager.Error.
 */
using System;
using System.Linq;
using Net.Shared.Helpers;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicCheckListItemCell
    {
        public Command ActionClickCommand { get; private set; }
        public ListItem Context { get; private set; }

        /// <summary>
        /// Cleared only while SendMessage runs, so a second Send during that call is dropped; the
        /// finally block always sets it back.
        /// </summary>
        private bool _canTap = true;

        public BasicCheckListItemCell()
        {
            ActionClickCommand = new Command(x =>
            {
                // A parameter that is not a string becomes null here.
                Send(x as string);
            });

            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var item = BindingContext as ListItem;
            // Rebinding the same item does nothing, so its state and buttons are not reapplied.
            if (Context == item)
                return;

            Context = item;

            // Passes false so that loading a stored value shows it without sending a variable; a
            // null item leaves this to return early.
            SelectedChanged(Context?.Selected??0, false);

            Command1.IsVisible = !string.IsNullOrEmpty(Context?.Action1);
            Command1.Text = Context?.Action1;
            Command1.BindingContext = Context?.Action1;

            Command2.IsVisible = !string.IsNullOrEmpty(Context?.Action2);
            Command2.Text = Context?.Action2;
            Command2.BindingContext = Context?.Action2;

            Command3.IsVisible = !string.IsNullOrEmpty(Context?.Action3);
            Command3.Text = Context?.Action3;
            Command3.BindingContext = Context?.Action3;
            // Context actions are shown only when at least one of the action buttons is visible.
            ShowContextActions = ContextActions.Any(x => x.IsVisible);
        }

        void SelectedChanged(int value, bool userAction)
        {
            try
            {
                if (Context == null)
                    return;

                Context.Selected = value;
                imageView.EmbeddedSource = value == 2 ? "ElvaTo.Resources.No.png" : value == 1 ? "ElvaTo.Resources.Yes.png" : "ElvaTo.Resources.Unset.png";


                if (userAction)
                {
                    Context.Parent?.Parent?.SendVariable(Context.Key, value);
                }
            }
            catch (Exception e)
            {
                Messager.Error(e);
            }
        }

        private void Cell_Clicked(object sender, EventArgs e)
        {
            if (Context == null)
                return;

            // The state cycles 0 → 1 → 2 → 0; for example, 2 becomes (2 + 1) % 3 = 0.
            SelectedChanged((Context.Selected + 1) % 3, true);
        }

        void Send(string value)
        {
            if (!_canTap)
                return;

            try
            {
                _canTap = false;
                Context?.Parent?.Parent?.SendMessage(value);
            }
            catch (Exception e)
            {
                Messager.Error(e);
            }
            finally
            {
                _canTap = true;
            }
        }
    }
}

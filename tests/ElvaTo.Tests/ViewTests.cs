/*
 * Builds a ServerStatusView on the main thread, bound to an editing view model for the fixture's
 * default account. It then switches the model's busy state and checks which parts of the status
 * view are visible and running.
 */
using System.Linq;
using System.Threading.Tasks;
using ElvaTo.Accounts.EditAccount;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using Xamarin.Forms;
using Xunit;
using static ElvaTo.Tests.AppFixture;

namespace ElvaTo.Tests
{
    /// <summary>
    /// The app's views follow their view models through bindings.
    /// </summary>
    [Collection("App")]
    public class ViewTests
    {
        private readonly AppFixture _app;

        public ViewTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public Task AccountStatusViewShowsTheBusyStateOfItsViewModel() => OnMain(() =>
        {
            var model = new ServerEditViewModel(_app.DefaultAccount);
            var view = new ServerStatusView { BindingContext = model };
            var status = view.GetChildren<StatusView>().Single();
            // Single throws if that label is missing or repeated.
            var user = view.GetChildren<Label>().Single(l => l.Text == "operator");
            Assert.True(status.GetChildren<Grid>().First(g => g.GetChildren<Label>().Contains(user)).IsVisible);

            // Set before IsBusy, so the busy label already carries this text when it is searched
            // for.
            model.BusyContent.Value = "Connecting";
            model.IsBusy.Value = true;
            var busy = status.GetChildren<Label>().Single(l => l.Text == "Connecting");
            Assert.True(busy.IsVisible && ((View)busy.Parent).IsVisible);
            Assert.True(status.GetChildren<ActivityIndicator>().Single().IsRunning);

            model.IsBusy.Value = false;
            // The label found while busy is reused; only its parent container is checked after
            // busy ends.
            Assert.False(((View)busy.Parent).IsVisible);
        });
    }
}

/*
 * Drives the app's messaging as the default account "operator" against the in-process server,
 * while a second client logged in as "maintainer" posts and reads on the server through the app's
 * own MessagingWebClient. Pages are created, tapped and read on the main thread through the
 * fixture's OnMain, and results are awaited by polling, either of the app's state (WaitFor), its
 * local message storage (Stored) or the server (OnServer). All tests share one AppFixture, so the
 * app, the server and the chat "team" carry over from test to test. Every text gets a new Guid so
 * a test finds its own messages among earlier ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using ElvaTo.CustomControls.Cells;
using ElvaTo.Interfaces;
using ElvaTo.Lib.Droid.Helpers;
using ElvaTo.Lib.Droid.Push;
using ElvaTo.Messaging.Pages;
using ElvaTo.Messaging.Views.UI;
using ElvaTo.Messaging.Views.UI.Components.Views;
using ElvaTo.Messaging.WebClients;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.ViewModels.Cells;
using ElvaTo.WebServices.GeoServices.Models;
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Messaging.Shared.Parameters;
using Messaging.Shared.ViewModels;
using Net.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static ElvaTo.Tests.AppFixture;

namespace ElvaTo.Tests
{
    /// <summary>
    /// Messages of the default account (operator) in the seeded chat "team"; the maintainer
    /// answers through the app's own web client.
    /// </summary>
    [Collection("App")]
    public class MessagingTests
    {
        /// <summary>
        /// The one fixture shared by every test in the "App" collection; whatever a test leaves
        /// open or stored is still there for the next one.
        /// </summary>
        private readonly AppFixture _app;

        /// <summary>
        /// xUnit passes in the collection's fixture.
        /// </summary>
        public MessagingTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Flattens an element and all its logical descendants, parent first, so tests can find
        /// views by type anywhere under a page.
        /// </summary>
        private static IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        /// <summary>
        /// Returns the first value from get that done accepts. The delay sits in the loop's
        /// iterator, so it follows each failed try and never comes before the first. 300 tries 100
        /// ms apart give about 30 s plus the time get takes. Unlike WaitFor, get runs on the
        /// calling thread, so it can await server calls.
        /// </summary>
        private static async Task<T> Until<T>(Func<Task<T>> get, Func<T, bool> done, string what)
        {
            for (var i = 0; i < 300; i++, await Task.Delay(100))
                if (await get() is var v && done(v))
                    return v;
            throw new TimeoutException("The app never got there: " + what);
        }

        /// <summary>
        /// Polls the app's local storage for chat "team" of account "default" until a message with
        /// exactly this text, also passing done when one is given, is stored, and returns it.
        /// </summary>
        private static Task<Message> Stored(string text, Func<Message, bool> done = null) => Until(async () =>
            (await Kernel.Get<IMessagingStorage>().GetMessages("default", "team")).FirstOrDefault(m => m.Text == text && (done == null || done(m))), m => m != null, text);

        /// <summary>
        /// A second account for the same server, logged in as maintainer. It is created on the main
        /// thread, then one empty pass over the main thread runs before the login.
        /// </summary>
        private async Task<MessagingWebClient> Maintainer()
        {
            var account = await OnMain(() => Task.FromResult(new TaldaTec { Host = "127.0.0.1", Port = _app.Port.ToString(), IgnoreCertificateErrors = true }));
            await OnMain(() => { });
            // The web client built next sends its requests with this login.
            await account.Authenticator.Login("maintainer", "maintainer");
            return new MessagingWebClient(account.Authenticator, account.RegistryService);
        }

        /// <summary>
        /// Uploads a message to "team" as the given user. Without a file it is a "text" message;
        /// with one, its type is ".png" and DataFile names the file to send.
        /// </summary>
        private static Task Post(MessagingWebClient user, string text, string extra = null, string file = null) =>
            user.Upload(new Message { ChatID = "team", Type = file == null ? "text" : ".png", Text = text, Extra = extra, DataFile = file, DateOffset = DateTimeOffset.UtcNow }, file, null, default);

        /// <summary>
        /// Types the text into the page's input and runs its send command, as a user typing and
        /// tapping send would.
        /// </summary>
        private static Task Say(MessagesPage page, string text) => OnMain(() => { page.Manager.Text.Value = text; page.Manager.SendCommand.Execute(null); });

        /// <summary>
        /// Creates a file under the fixture's Home, in the given subfolder. Its 16 bytes come from
        /// a new Guid, so each file's content is unique and byte comparisons catch a mix-up.
        /// </summary>
        private string NewPhoto(string folder = "")
        {
            var file = Path.Combine(Directory.CreateDirectory(Path.Combine(_app.Home, folder)).FullName, Guid.NewGuid() + ".png");
            File.WriteAllBytes(file, Guid.NewGuid().ToByteArray());
            return file;
        }

        /// <summary>
        /// Downloads the whole chat "team" as the given user until done accepts the list, and
        /// returns that list.
        /// </summary>
        private static Task<List<Message>> OnServer(MessagingWebClient user, Func<List<Message>, bool> done, string what) =>
            Until(async () => (await user.DownloadMessages(null, new DownloadMessagesParameters { ChatID = "team" }, default)).ToList(), done, what);

        /// <summary>
        /// The chats page, in a navigation page shown over the app.
        /// </summary>
        private async Task<(NavigationPage, ChatsPage)> OpenChats()
        {
            // Pushes the chats page, inside its own navigation page, modally over the app's main
            // page, so Close can take it away again.
            var (nav, chats) = await OnMain(async () =>
            {
                var c = new ChatsPage(_app.DefaultAccount);
                var n = new NavigationPage(c);
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(n);
                return (n, c);
            });
            // Ready once the page has its ChatsPageContext, the chat list has stopped loading and
            // lists "team".
            await WaitFor(() => chats.BindingContext is ChatsPageContext c && !c.Chats.IsBusy && c.Chats.Items.Any(x => x.ChatId == "team"), "chats");
            return (nav, chats);
        }

        /// <summary>
        /// Waits until the navigation page's top page is a T that passes ready; a timeout names the
        /// page type.
        /// </summary>
        private static async Task<T> Opened<T>(NavigationPage nav, Func<T, bool> ready = null) where T : Page
        {
            await WaitFor(() => nav.CurrentPage is T p && (ready == null || ready(p)), typeof(T).Name);
            return (T)nav.CurrentPage;
        }

        private async Task<(NavigationPage, MessagesPage)> OpenTeam()
        {
            // Opens "team" from the chats page.
            var (nav, chats) = await OpenChats();
            var items = ((ChatsPageContext)chats.BindingContext).Chats.Items;
            // Raises a row tap on the first ListView of the chats page. The row index is the
            // position of "team" in the context's Items.
            await OnMain(() => All(chats).OfType<ListView>().First().NotifyRowTapped(items.IndexOf(items.First(c => c.ChatId == "team")), null));
            // The messages page counts as open once its manager has finished loading.
            return (nav, await Opened<MessagesPage>(nav, p => p.Manager?.IsLoading.Value == false));
        }

        /// <summary>
        /// Runs the toolbar item's command as a tap on it does.
        /// </summary>
        private static Task Tap(ToolbarItem item) => OnMain(() => ((IMenuItemController)item).Activate());

        /// <summary>
        /// Taps the page's attach button and picks an option of the action sheet it shows.
        /// </summary>
        private static async Task Attach(MessagesPage page, string option)
        {
            var shown = false;
            // The action sheet handler under typeof(Forms) is removed first, so only the handler
            // below answers, picking the given option and noting that the sheet was shown.
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName, (p, a) => { shown = true; a.SetResult(option); });
            try
            {
                await OnMain(() =>
                {
                    var list = All(page).OfType<MessagesListView>().Single();
                    // The attach button is the ImageButton bound to the list's AttachFilesCommand;
                    // it is tapped through its tap gesture, as a finger would.
                    var button = All(list).OfType<CustomControls.ImageButton>().Single(b => b.Command == list.AttachFilesCommand);
                    button.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(button);
                });
                // Returns only once the sheet has actually been shown and answered.
                await WaitFor(() => shown, option);
            }
            finally
            {
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName);
                // Puts back a handler that cancels every action sheet, whether or not the tap
                // worked.
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName, (p, a) => a.SetResult(a.Cancel));
            }
        }

        /// <summary>
        /// Pops every page above the root, then the modal itself, so the app's main page is on top
        /// again for the next test.
        /// </summary>
        private static Task Close(NavigationPage nav) => OnMain(async () =>
        {
            while (nav.Navigation.NavigationStack.Count > 1)
                await nav.PopAsync();
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        });

        [Fact]
        public async Task ListsChatsOpensOneSendsAndReceivesTextsAndPhotos()
        {
            var maintainer = await Maintainer();
            var (nav, page) = await OpenTeam();
            var text = "Valve 3 checked " + Guid.NewGuid();
            await Say(page, text);
            // Waits until the local copy is marked sent, then checks it went out under the default
            // account's user.
            Assert.Equal("operator", (await Stored(text, m => m.IsSent)).Sender);
            // The same text must also reach the server with operator as sender.
            await OnServer(maintainer, l => l.Any(m => m.Text == text && m.Sender == "operator"), "on the server");

            var reply = "Thanks " + Guid.NewGuid();
            await Post(maintainer, reply);
            // The maintainer's reply reaches the open page with no action from the test.
            await WaitFor(() => page.Manager.DisplayedMessages.Any(m => m.Text == reply && m.Sender == "maintainer"), "reply shown");

            // Photos go and come through the upload and download services; the user picks one from the gallery.
            var photo = NewPhoto("gallery");
            // Picks the gallery option of the attach sheet; the photo just written to the
            // "gallery" folder is expected to be the one picked.
            await Attach(page, AppResources.LabelPickPhoto);
            await WaitFor(() => page.Manager.Attachment.Value?.FilePath == photo, "photo picked");
            // Sends the picked attachment with the same send command used for text.
            await OnMain(() => page.Manager.SendCommand.Execute(null));
            // A sent photo is stored under its file name as text.
            await Stored(Path.GetFileName(photo), m => m.IsSent);
            // Any list fetched will do, since the local message is already marked sent; the photo
            // is then found by file name.
            var uploaded = (await OnServer(maintainer, l => true, "")).First(m => m.Text == Path.GetFileName(photo));
            // The file the maintainer downloads must have exactly the photo's bytes.
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(await maintainer.Download(uploaded, null, default)));

            var other = NewPhoto();
            // The maintainer's photo uses its full path as text, so Stored below looks for that
            // path.
            await Post(maintainer, other, null, other);
            // Waits until the app has downloaded the photo and the file exists locally, then
            // compares bytes.
            var received = await Stored(other, m => m.IsDownloaded && File.Exists(m.DataFile));
            Assert.Equal(File.ReadAllBytes(other), File.ReadAllBytes(received.DataFile));

            // No microphone here: each recording started reports its error once.
            var errors = 0;
            // Subscribes under the test itself, not typeof(Forms), so the fixture's default alert
            // handler stays in place; only alerts starting with "Recording error" are counted.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => errors += a.Message.StartsWith("Recording error") ? 1 : 0);
            try
            {
                // Two recordings in turn; after each, the count must reach that recording's number
                // and recording must have stopped.
                foreach (var started in new[] { 1, 2 })
                {
                    await OnMain(() => page.Manager.RecordCommand.Execute(null));
                    await WaitFor(() => errors >= started && !page.Manager.IsRecording.Value, "recording failed");
                }
                // One more pass over the main thread lets any further alert arrive before checking
                // there were exactly two.
                await OnMain(() => { });
                Assert.Equal(2, errors);
            }
            finally
            {
                // Removes only this test's subscription.
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            }
            await Close(nav);
        }

        [Fact]
        public async Task BuildsBotComponentsAndSendsTheirReplies()
        {
            var maintainer = await Maintainer();
            var (nav, page) = await OpenTeam();
            var title = "Pump 1 " + Guid.NewGuid();
            // A page message with eight components: header, text, list, button, three form fields
            // and a bar chart with two points.
            await Post(maintainer, title, "<Extra type='page'><HeaderComponent>{'id':'h','title':'Pump 1'}</HeaderComponent>" +
                "<TextComponent>{'id':'t','text':'Low pressure'}</TextComponent>" +
                "<ListCollectionComponent>{'id':'l','source':{'items':[{'title':'Inlet','value':'2 bar'}]}}</ListCollectionComponent>" +
                "<ButtonComponent>{'id':'b','text':'Restart','v':'restart'}</ButtonComponent>" +
                "<FormTextEntryComponent>{'id':'f1','key':'note','label':'Note'}</FormTextEntryComponent>" +
                "<FormNumberEntryComponent>{'id':'f2','key':'speed','label':'Speed','digits':1}</FormNumberEntryComponent>" +
                "<FormTimePickerComponent>{'id':'f3','key':'at','label':'At','mintime':'08:00','maxtime':'17:30'}</FormTimePickerComponent>" +
                "<XYChartComponent>{'id':'c','style':'Bar','series':[{'source':{'items':[{'key':'Mon','value':'3'},{'key':'Tue','value':'5'}]}}]}</XYChartComponent></Extra>");
            // Replies to the page carry this id as their reference.
            var id = (await Stored(title)).MessageID;
            // The components are drawn inside this frame of the messages page.
            var frame = page.FindByName<ContentView>("MessagingUIFrame");
            // The chart's single series being built is taken as the sign that every component is
            // built.
            await WaitFor(() => All(frame).OfType<OxyPlot.Xamarin.Forms.PlotView>().FirstOrDefault()?.Model?.Series.Count == 1, "components and chart");
            // A snapshot of every element in the frame, taken on the main thread.
            var views = await OnMain(() => Task.FromResult(All(frame).ToList()));
            // Each of these views appears exactly once; the three form fields share one form
            // container.
            foreach (var type in new[] { typeof(CustomPageMessageView), typeof(HeaderComponentSimpleView), typeof(TextComponentView), typeof(ListCollectionComponentView), typeof(FormContainerComponentView), typeof(XYChartComponentView) })
                Assert.Single(views, v => v.GetType() == type);

            await OnMain(() =>
            {
                // Takes the first tap gesture found under the button view and runs its command
                // with its parameter, as a tap on the button does.
                var tap = All(views.OfType<ButtonComponentView>().Single()).OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().First();
                tap.Command.Execute(tap.CommandParameter);
            });
            // The button's reply is its 'v' value, "restart", referencing the page message.
            await OnServer(maintainer, l => l.Any(m => m.Text == "restart" && m.ReferenceID == id), "button reply");

            // The form's entries, completed one after the other, later than the app's 100 ms guard against double taps.
            var fields = await OnMain(() => Task.FromResult(views.OfType<FormContainerComponentView>().Single().FindByName<TableView>("fieldsView").Root.SelectMany(x => x).ToList()));
            // mintime 08:00 and maxtime 17:30 become 8 h and 17.5 h.
            var time = fields.OfType<SvTimeCell>().Single();
            Assert.Equal((TimeSpan.FromHours(8), TimeSpan.FromHours(17.5)), (time.Minimum, time.Maximum));
            // The two entry cells in table order: the note first, then the speed.
            var cells = fields.OfType<SvEntryCell>().ToList();
            // The speed field has digits 1, so the typed 12.34 is sent as 12.3.
            foreach (var (cell, key, typed, sent) in new[] { (cells[0], "note", "Seal worn", "Seal worn"), (cells[1], "speed", "12.34", "12.3") })
            {
                // 200 ms spaces the completions beyond the app's 100 ms double-tap guard, so the
                // second entry is not dropped.
                await Task.Delay(200);
                // Sets the cell's text, then raises Completed on its Entry, as the keyboard's done
                // key does.
                await OnMain(() => { cell.Text = typed; All(cell.View).OfType<Entry>().First().SendCompleted(); });
                // Each completed field goes out as a "hidden" message whose Extra names the page
                // message in ref and the field in key.
                await OnServer(maintainer, l => l.Any(m => m.Type == "hidden" && m.Text == sent && m.Extra.Contains($"ref=\"{id}\"") && m.Extra.Contains($"key=\"{key}\"")), key);
            }

            // An empty removetiles takes the components away.
            await Post(maintainer, "", "<Extra type='removetiles'/>");
            // Once the components are removed, the frame is empty and the message list is
            // displayed again.
            await WaitFor(() => frame.Content == null && page.Manager.DisplayMessagesList.Value, "components removed");

            // Tiles.
            await Post(maintainer, "", "<Extra type='addtiles'><TextTile id='start' d='Start line'/><TextTile id='stop' d='Stop line'/></Extra>");
            // The tiles view must show exactly the two tiles, compared by display name in sorted
            // order; the comparison is null, and so false, while the frame holds no tiles view.
            await WaitFor(() => (frame.Content as TilesMessageView)?.CurrentLocationViewModel?.OrderedTiles.OfType<Garlatia.ActionTiles.ActionTileViewModelBase>().Select(t => t.DisplayName.Value).OrderBy(n => n)
                .SequenceEqual(new[] { "Start line", "Stop line" }) == true, "tiles");
            await Post(maintainer, "", "<Extra type='removetiles'/>");
            // removetiles clears the tiles from the frame the same way.
            await WaitFor(() => frame.Content == null, "tiles removed");
            await Close(nav);
        }

        [Fact]
        public async Task CreatesAChatChangesItsSettingsAndQuitsIt()
        {
            var maintainer = await Maintainer();
            var (nav, chats) = await OpenChats();
            var name = "Night shift " + Guid.NewGuid();
            // Runs the page's add command, which opens the chat creation page.
            await OnMain(() => chats.AddChatCommand.Execute(null));
            // Waits until the page lists at least one user to pick.
            var create = await Opened<CreateChatPage>(nav, p => p.UsersViewContext.DisplayedUsers.Value.Count > 0);
            await OnMain(() =>
            {
                create.ChatName.Value = name;
                // The only user offered is the maintainer, with display text "Maintainer".
                var user = create.UsersViewContext.DisplayedUsers.Value.Single();
                Assert.Equal("maintainer", user.UserName);
                Assert.Equal("Maintainer", user.DisplayText);
                user.Selected.Value = true;
                // Makes the maintainer an owner of the new chat.
                user.SelectedAccess.Value = PermissionLevels.Owner;
                create.SaveCommand.Execute(null);
            });
            // Saving opens the new chat's messages page straight away.
            var page = await Opened<MessagesPage>(nav, p => p.Chat.ChatName == name && p.Manager?.IsLoading.Value == false);
            var first = "Night shift starts " + Guid.NewGuid();
            await Say(page, first);
            await WaitFor(() => page.Manager?.DisplayedMessages.Any(m => m.Text == first) == true, "own text shown");
            var chat = (await maintainer.DownloadChats(null, default)).Single(c => c.ChatName == name);
            // On the server the maintainer, as owner, has access 15 and the creating operator 7.
            Assert.Equal(new[] { "maintainer 15", "operator 7" }, chat.ChatAccess.Select(a => a.UserId + " " + a.Access).OrderBy(x => x));

            // The first toolbar item of the messages page opens the chat settings.
            await Tap(page.ToolbarItems.First());
            // Waits until the members have loaded and some are selected, so saving keeps them.
            var settings = await Opened<ChatSettingsPage>(nav, p => p.UsersViewContext?.Users?.IsBusy == false && p.UsersViewContext.SelectedUsers.Any());
            await OnMain(() => { settings.ChatDescription.Value = "Night notes"; settings.SaveCommand.Execute(null); });
            // The new description must reach the server.
            await Until(() => maintainer.DownloadChats(null, default), l => l.Single(c => c.ChatName == name).Description == "Night notes", "settings saved");
            // Saved at once, before the members have loaded: they stay as they were.
            await OnMain(async () =>
            {
                // A second settings page is saved as soon as it is pushed, before its member list
                // has loaded.
                var early = new ChatSettingsPage(page.Chat, _app.DefaultAccount);
                await nav.PushAsync(early);
                early.ChatDescription.Value = "Early notes";
                early.SaveCommand.Execute(null);
            });
            chat = (await Until(() => maintainer.DownloadChats(null, default), l => l.Single(c => c.ChatName == name).Description == "Early notes", "saved early")).Single(c => c.ChatName == name);
            // Even saved that early, the chat's members and their access stay as they were.
            Assert.Equal(new[] { "maintainer 15", "operator 7" }, chat.ChatAccess.Select(a => a.UserId + " " + a.Access).OrderBy(x => x));

            // Saving closed the early page, so the messages page is on top again.
            await Opened<MessagesPage>(nav);
            await Tap(page.ToolbarItems.First());
            settings = await Opened<ChatSettingsPage>(nav);
            // Quitting asks for confirmation; Answering makes the platform answer yes.
            await Answering(true, () => { settings.QuitChatCommand.Execute(null); return Task.CompletedTask; });
            // Once the operator has quit, the maintainer is the chat's only member on the server.
            await Until(() => maintainer.DownloadChats(null, default), l => l.Single(c => c.ChatName == name).ChatAccess.All(a => a.UserId == "maintainer"), "chat quit");
            // The app returns to the chats page, which reloads without the quit chat.
            await WaitFor(() => nav.CurrentPage == chats && chats.BindingContext is ChatsPageContext c && !c.Chats.IsBusy && !c.Chats.Items.Any(x => x.ChatName == name), "chat gone");
            await Close(nav);
        }

        [Fact]
        public async Task AChatActionCreatesItsMissingChatAndOpensIt()
        {
            // A location's chat action in open mode 1, here without a user list.
            var name = "Line 1 " + Guid.NewGuid();
            var nav = await OnMain(async () =>
            {
                // A location's chat action for a chat that does not exist yet, with openMode "1"
                // and no user list.
                var action = new GeoActionModel { Source = _app.DefaultAccount, ActionParameters = { ["chatName"] = name, ["openMode"] = "1" } };
                var n = new NavigationPage(new ChatsPage(action));
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(n);
                return n;
            });
            // The chat is created and its messages page opened without any tap.
            await Opened<MessagesPage>(nav, p => p.Chat.ChatName == name);
            await Close(nav);
        }

        [Fact]
        public async Task FiltersMessagesByDateAndUserAndClearsTheChat()
        {
            var maintainer = await Maintainer();
            var (nav, page) = await OpenTeam();
            // One minute back, in local time, as the filter's begin date.
            var since = DateTime.Now.AddMinutes(-1);
            string mine = "Mine " + Guid.NewGuid(), theirs = "Theirs " + Guid.NewGuid();
            // The newest message stays the same through the filter's changes.
            await Say(page, mine);
            await WaitFor(() => page.Manager.DisplayedMessages.Any(m => m.Text == mine), "mine shown");
            await Post(maintainer, theirs);
            // Both the own text and the maintainer's text must be on the page before filtering.
            await WaitFor(() => page.Manager.DisplayedMessages.Count(m => m.Text == mine || m.Text == theirs) == 2, "both shown");

            // The last toolbar item opens the filter page, ready once its users have loaded and
            // all are checked.
            await Tap(page.ToolbarItems.Last());
            var filtering = await Opened<ChatFilteringPage>(nav, p => p.UsersViewContext?.Users?.IsBusy == false && p.UsersViewContext.AllChecked.Value);
            await OnMain(() =>
            {
                // Hides the operator's messages and keeps only those since the begin date.
                filtering.UsersViewContext.Users.Items.Single(u => u.UserName == "operator").Selected.Value = false;
                filtering.BeginDateFilterChecked.Value = true;
                ((SvTimePickerViewModel)filtering.FindByName<SvTimePickerCell>("svTimePickerCellBeginDate").BindingContext).SetTime(since);
                filtering.SaveCommand.Execute(null);
            });
            await Opened<MessagesPage>(nav);
            // Filtered once the maintainer's text shows and the operator's does not.
            await WaitFor(() => page.Manager.DisplayedMessages.Any(m => m.Text == theirs) && !page.Manager.DisplayedMessages.Any(m => m.Text == mine), "filtered");
            // Every plain message left comes from the maintainer and is no older than the begin
            // date, with one second of slack.
            Assert.All(page.Manager.DisplayedMessages.Where(m => m.GetType() == typeof(Message)), m => Assert.True(m.Sender == "maintainer" && m.LocalDateTime >= since.AddSeconds(-1)));
            await Tap(page.ToolbarItems.Last());
            filtering = await Opened<ChatFilteringPage>(nav, p => p.UsersViewContext?.Users?.IsBusy == false);
            // Clearing the filter must bring both texts back.
            await OnMain(() => filtering.ClearCommand.Execute(null));
            await Opened<MessagesPage>(nav);
            await WaitFor(() => page.Manager.DisplayedMessages.Count(m => m.Text == mine || m.Text == theirs) == 2, "filter cleared");

            // Clearing empties the chat on the server for this user.
            var operatorClient = new MessagingWebClient(_app.DefaultAccount.Authenticator, _app.DefaultAccount.RegistryService);
            // Waits for a non-empty chat, so the empty one later shows a change.
            await OnServer(operatorClient, l => l.Count > 0, "messages");
            await Tap(page.ToolbarItems.First());
            var settings = await Opened<ChatSettingsPage>(nav);
            // Clearing asks for confirmation and is answered yes.
            await Answering(true, () => { settings.ClearChatCommand.Execute(null); return Task.CompletedTask; });
            await OnServer(operatorClient, l => l.Count == 0, "chat cleared");
            // Once cleared, the open page shows no plain messages.
            await WaitFor(() => !page.Manager.DisplayedMessages.Any(m => m.GetType() == typeof(Message)), "page cleared");
            await Close(nav);
        }

        [Fact]
        public async Task NewMessagesArePolledAndNotifiedOrSyncedOnAPush()
        {
            var maintainer = await Maintainer();
            var text = "Pump 2 stopped " + Guid.NewGuid();
            await Post(maintainer, text);
            // The app stores the maintainer's message with no action from the test.
            await Stored(text);
            // Once the chat's notification is read, the next message is notified alone.
            var notifications = DependencyService.Get<IMessagingNotificationClient>();
            // Clears the chat's notification, so the next message is notified on its own.
            notifications.ClearNotifications("default", "team");
            var printed = new StringWriter();
            var console = Console.Out;
            // Captures what the app prints, where notifications appear as "sender: text"; the
            // writer is synchronized because prints can come from several threads.
            Console.SetOut(TextWriter.Synchronized(printed));
            try
            {
                await Post(maintainer, text += " again");
                // The changed text must appear in a printed notification.
                await WaitFor(() => printed.ToString().Contains("maintainer: " + text), "notification");
                notifications.ClearNotifications("default", "team");

                // In the background without polling, a push makes the app sync and notify; the stopped service no longer does.
                var context = Android.App.Application.Context;
                // The intent naming the messaging background service.
                var polling = new Intent(context, typeof(MessagingBackgroundServiceWrapper));
                // True while that service is among the running services, matched by class name.
                bool Polling() => ((ActivityManager)context.GetSystemService(Context.ActivityService)).GetRunningServices(100).Any(s => s.Service.ClassName == polling.Component.ClassName);
                // Stops the service and waits until it is no longer running.
                await OnMain(() => context.StopService(polling));
                await WaitFor(() => !Polling(), "polling stopped");
                // Pausing the activity puts the app in the background.
                await OnMain(() => _app.Activity.PerformPause());
                try
                {
                    await Post(maintainer, text += " and again");
                    // Delivers a push as the messaging service would, naming the "default" server
                    // and a message, on the main thread.
                    await OnMain(() => new PNFirebaseMessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(new Dictionary<string, string> { ["type"] = "messaging", ["serverId"] = "default", ["data"] = "message" })));
                    await Stored(text);
                    await WaitFor(() => printed.ToString().Contains("maintainer: " + text), "notification of the push");
                    await OnMain(() => { });
                    Assert.DoesNotContain("Notification failed", printed.ToString());
                    // After one more pass over the main thread, no notification failed and exactly
                    // one printed line ends with the text, so it was notified once.
                    Assert.Single(printed.ToString().Split('\n'), l => l.TrimEnd().EndsWith("maintainer: " + text));
                }
                finally
                {
                    // Resumes the app and restarts polling whatever happened, so later tests find
                    // it as before.
                    await OnMain(() => _app.Activity.PerformResume());
                    await OnMain(() => context.StartService(polling));
                    await WaitFor(Polling, "polling again");
                }
            }
            finally
            {
                // Restores the console, echoes what was captured to it and clears the chat's
                // notifications.
                Console.SetOut(console);
                console.Write(printed);
                notifications.ClearNotifications("default", "team");
            }
        }
    }
}

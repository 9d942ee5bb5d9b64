/*
 * Builds chat UI pieces: the messages list gets end-of-list cells showing resource text for the
 * previous and next directions, and a tabbed main page holds one chat page per server account.
 * Extra data sent to the main page is passed on to whichever tab is showing.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Xamarin.Forms;
using ElvaTo.CustomControls;
using ElvaTo.Interfaces;
using ElvaTo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTo.Messaging.Pages
{
    public partial class MessagesListView : ContentView, IDisappearable, System.IDisposable
    {
        /// <summary>
        /// Each read builds a new template, and the two templates differ only in the cell text.
        /// </summary>
        private DataTemplate NoMorePreviousTemplate =>
            new DataTemplate(() => this.CreateNoMoreCell(AppResources.LabelNoMoreFilterPrevious));

        private DataTemplate NoMoreNextTemplate =>
            new DataTemplate(() => this.CreateNoMoreCell(AppResources.LabelNoMoreFilterNext));

        private ViewCell CreateNoMoreCell(string text)
        {
            var label = new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(20d)
            };
            // Text colour follows the ChatColor of Page, the view itself.
            label.SetBinding(Label.TextColorProperty, new Binding("ChatColor.Value", source: Page));
            // As a dynamic resource, the background follows later changes to that resource entry.
            label.SetDynamicResource(VisualElement.BackgroundColorProperty, "Pearl09");

            return new ViewCell { View = label };
        }
    }
}

namespace ElvaTo.Messaging.Pages
{
	public class MessagesMainPage : RootTabbedPage, IExtraDataReceiver
	{
		public MessagesMainPage(Models.TaldaTec server)
		{
			this.Title = AppResources.TitleChats;
            Init(server);

		}

		public MessagesMainPage() : this(Net.Shared.Kernel.Get<Authentication.Interfaces.IAccountManagement>(true).Accounts)
		{
			
		}

		public MessagesMainPage(System.Collections.Generic.IList<Models.TaldaTec> servers)
		{
			this.Title = AppResources.TitleChats;
			// Inactive servers get no tab, and if none are active, Init never runs and the page
			// has no children.
			foreach (var server in servers.Where(x => x.IsActive))
			{
				Init(server);
			}
		}

         

		public void Init(Models.TaldaTec server)
        {
            this.Children.Add(new ChatsPage(server) { Title = server.Alias });
            // With one tab (Count 1) the tabs are hidden, and adding a second tab shows them.
            this.HideTabs = this.Children.Count <= 1;
        }

        public async Task HandleExtraData(string data)
        {
            // A current page that does not implement the interface drops the data.
            if (this.CurrentPage is IExtraDataReceiver m)
            {
                await m.HandleExtraData(data);
            }
        }
	}
}

/*
 * Exposes one server's chats as an async-loaded collection whose loading task fetches all chats
 * for that server from the provider, reloading whenever the provider raises ChatsUpdated.
 */
using System;
using System.Threading.Tasks;
using Messaging.Shared.Interfaces;
using Messaging.Shared.Models;
using Net.Shared.Property;

namespace Messaging.Shared.ViewModels
{
	public class ChatsPageContext : IDisposable
	{
		readonly IMessagingProvider _provider;
		readonly string _serverId;
		readonly System.Threading.CancellationToken _serverToken;

		public AsyncItems<Chat> Chats { get; private set; }
		public ValueProperty<string> WarningText { get; private set; }

		public ChatsPageContext(string serverId, System.Threading.CancellationToken serverToken, IMessagingProvider provider)
		{
			_provider = provider ?? throw new ArgumentNullException(nameof(provider));
			_serverId = serverId;
			_serverToken = serverToken;

			// Dispose removes this subscription, so the provider stops referencing this instance.
			_provider.ChatsUpdated += ProviderOnChatsUpdated;

			WarningText = new ValueProperty<string>();
			Chats = new AsyncItems<Chat>()
			{
				LoadingTask = async (w) =>
				{
					var result = await provider.GetAllChats(serverId, w.Token);
					return result;
				}
			};
		}

		public async Task UpdateChats()
		{
			// Returns no chats itself; Chats reloads through the ChatsUpdated handler.
			await _provider.UpdateChats(_serverId, _serverToken);
		}

		void ProviderOnChatsUpdated(object sender, EventArgs eventArgs)
		{
			// Chats is null after Dispose, so a late event does nothing.
			if (Chats == null)
				return;
			Chats.LoadAsync("Loading data...");
		}

		public void Dispose()
		{
			if (_provider != null)
				_provider.ChatsUpdated -= ProviderOnChatsUpdated;
			if (Chats != null)
			{
				Chats.Dispose();
				// Nulling lets a repeated Dispose skip disposing Chats twice.
				Chats = null;
			}
		}
	}
}

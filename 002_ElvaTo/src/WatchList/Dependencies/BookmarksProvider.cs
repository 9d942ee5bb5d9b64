/*
 * Subscribes an account to real-time values for a set of variables and polls them on a timer. The
 * variable set either comes from the caller or, in bookmark mode, is loaded from bookmark storage
 * in InitializeAsync, which then subscribes and starts a background poll loop. Each poll stores
 * the values in the shared variables storage when one is registered and raises ValueReceived.
 * Failures are reported through Error instead of being thrown. Dispose stops the loop, cancels any
 * poll in progress and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Net.Shared;
using Net.Shared.Property;
using ElvaTo.Exceptions;
using ElvaTo.Interfaces;
using ElvaTo.Models;
using ElvaTo.WatchList.EventArgs;
using ElvaTo.WatchList.Interfaces;
using ElvaTo.WebClient.Const;
using ElvaTo.WebServices.RealTimeData;
using ElvaTo.WebServices.RealTimeData.Models;

namespace ElvaTo.WatchList.Dependencies
{
	public class BookmarksProvider : IBookmarksProvider
	{
		private CancellationTokenSource _cancellationTokenSource;
		private readonly IBookmarkStorage _storage;
		private readonly IRealTimeDataWebClient _realTimeDataWebClient;
		private string _subscriptionId;
		private bool _disposed;

		public string Alias { get { return Account.Alias; } }
		public TaldaTec Account { get; }
		public bool Bookmarks { get; }
		public List<BookmarkedVariable> Variables { get; set; }
		public ValueProperty<string> Error { get; set; }

		public event EventHandler<RealTimeValuesUpdatedArgs> ValueReceived;

		public BookmarksProvider(TaldaTec account, IEnumerable<BookmarkedVariable> variables)
		{
			Account = account;
			// Caller-supplied variables mean no bookmark storage is held, so Remove deletes
			// nothing for this instance.
			Bookmarks = false;
			Variables = variables.ToList();
			_realTimeDataWebClient = new RealTimeDataWebClient(account.Authenticator, account.RegistryService);
			_cancellationTokenSource = new CancellationTokenSource();
			Error = new ValueProperty<string>("");
		}
		public BookmarksProvider(TaldaTec account) : this(account, Kernel.Get<IBookmarkStorage>(true)) { }
		public BookmarksProvider(TaldaTec account, IBookmarkStorage storage)
		{
			Account = account;
			Bookmarks = true;
			_storage = storage;
			_realTimeDataWebClient = new RealTimeDataWebClient(account.Authenticator, account.RegistryService);
			_cancellationTokenSource = new CancellationTokenSource();
			Error = new ValueProperty<string>("");
		}

		public async Task<bool> InitializeAsync()
		{
			if (Bookmarks)
			{
				// Bookmark mode replaces Variables with the favorites stored for this account,
				// dropping any earlier list.
				Variables = await _storage.GetFavorites(Account.Id);
			}

			return await InitializeAsync(new VariableRequestParameters(Variables.Select(x => x.Name).ToList()));
		}

		public async Task<bool> InitializeAsync(VariableRequestParameters parameters)
		{
			try
			{
				var result = await _realTimeDataWebClient.Subscribe(parameters, _cancellationTokenSource.Token);
				_subscriptionId = result.subscriptionId;

				var i = 0;
				foreach (var item in result.subscriptionResults)
				{
					// Results are matched to Variables by position, so the first result flags the
					// first variable; the bound on i keeps extra results from indexing past the
					// list.
					if (item.Code == ResultCode.E_UnknownVariable && i < Variables.Count)
					{
						Variables[i].UnknownVariable = true;
					}

					i++;
				}

				// Polling starts even when no subscription id came back; the loop then keeps
				// waiting without polling. Each call that reaches here starts its own loop.
				Poll();

				return !string.IsNullOrEmpty(_subscriptionId);
			}
			catch (Exception ex)
			{
				this.Error.Value = ex.Message;
				return false;
			}
		}

		private async void Poll()
		{
			// Only the _disposed flag set by Dispose ends this loop; it is checked before each
			// poll and before each wait.
			while (!_disposed)
			{
				if (!string.IsNullOrEmpty(_subscriptionId))
					await Poll(_cancellationTokenSource.Token);

				if (!_disposed)
					await Task.Delay(TimeSpan.FromSeconds(Core.AppConfiguration.Config.VarUpdatePeriod));
			}
		}

		private async Task Poll(CancellationToken token)
		{
			try
			{
				var result = await _realTimeDataWebClient.PollVariables(_subscriptionId, token);

				// Values go to the shared storage only when Kernel returns one; a null poll result
				// is passed on as null, which VariablesStorage ignores.
				Kernel.Get<IVariablesStorage>(false)?.SaveValues(Account, result?.SelectMany(x => x.Values));

				this.ValueReceived?.Invoke(this, new RealTimeValuesUpdatedArgs()
				{
					Account = this.Account,
					Change = result?.ToList() ?? new List<RealTimePollingResult>()
				});
			}
			catch (Exception ex)
			{
				Error.Value = ex.Message;
			}
		}

		public async Task<bool> Remove(IEnumerable<string> variables)
		{
			if (Bookmarks) 
				await _storage.Remove(Account.Id, variables);

			// Always reports success; outside bookmark mode nothing is removed.
			return true;
		}

		public async void Dispose()
		{
			if (_disposed)
				return;

			// Set before any await, so a second call returns at once and the poll loop stops at
			// its next check.
			_disposed = true;

			try
			{
				_cancellationTokenSource?.Cancel();
				// Unsubscribe uses the account's LifeToken rather than the source just cancelled,
				// so this request is not aborted by the cancel above.
				await _realTimeDataWebClient.UnSubscribe(_subscriptionId, Account?.LifeToken ?? CancellationToken.None);
			}
			catch (Exception ex)
			{
				Error.Value = ex.Message;
			}
			finally
			{
				_cancellationTokenSource?.Dispose();
				_cancellationTokenSource = null;
			}
		}
	}
}

/*
 * Polls real-time variable values for subscriptions held by BaseProvider, supplying its Subscribe
 * and Unsubscribe calls and reusing one web client per account. RefreshVariables groups
 * subscriptions by account and asks that account's scheduler to run the work under the real-time
 * data feature. The work resubscribes broken or id-less entries, polls each one, stores the values
 * and raises the value event. StartPolling runs this at the configured period; StartFastPolling
 * ticks more often and fills the gaps with empty-change events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Net.Shared;
using Net.Shared.Helpers;
using ElvaTo.Core;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Exceptions;
using ElvaTo.Models;
using ElvaTo.WatchList.EventArgs;
using ElvaTo.WatchList.Interfaces;
using ElvaTo.WebClient.Const;
using ElvaTo.WebServices.RealTimeData;
using ElvaTo.WebServices.RealTimeData.Models;

namespace ElvaTo.WatchList.Dependencies
{
	public class WatchListProvider : BaseProvider<VariableSubscription, RealTimeValuesUpdatedArgs>, IWatchListProvider
	{
		protected override string Tag => "[WATCHLIST]";
		private readonly ConcurrentDictionary<TaldaTec, IRealTimeDataWebClient> webClients = new ConcurrentDictionary<TaldaTec, IRealTimeDataWebClient>();

		private IRealTimeDataWebClient GetWebClient(TaldaTec account)
		{
			// One client is created per account on first use and then shared by subscribe,
			// unsubscribe and poll.
			return webClients.GetOrAdd(account, x => new RealTimeDataWebClient(x.Authenticator, x.RegistryService));
		}

		protected override async Task<string> Subscribe(VariableSubscription subscription)
		{
			var client = GetWebClient(subscription.Account);
			// A null subscribe result gives a null subscription id.
			return (await client.Subscribe(subscription.VariableRequestParameters, subscription.Account?.LifeToken ?? CancellationToken.None))?.subscriptionId;
		}

		protected override async Task<bool> Unsubscribe(VariableSubscription subscription)
		{
			var client = GetWebClient(subscription.Account);
			return await client.UnSubscribe(subscription.SubscriptionId, subscription.Account?.LifeToken ?? CancellationToken.None);
		}

		public void StartPolling(Action<Exception> onError)
		{
			RunTask(AppConfiguration.Config.VarUpdatePeriod, () => RefreshVariables(onError));
		}

		public void StartFastPolling(Action<Exception> onError)
		{
			var watch = new Stopwatch();
			var refreshSpan = TimeSpan.FromSeconds(Core.AppConfiguration.Config.VarUpdatePeriod);
			// Ticks every 0.2 seconds, given in seconds like the period passed in StartPolling.
			RunTask(TimeSpan.FromMilliseconds(200).TotalSeconds, () =>
			{
				// The first tick (stopwatch not yet running) and the first tick after refreshSpan
				// has passed do a real refresh. With VarUpdatePeriod 5, that is one poll about
				// every 5 seconds, with empty-change events on the ticks in between.
				if (!watch.IsRunning || watch.Elapsed > refreshSpan)
				{
					watch.Restart();
					RefreshVariables(onError);
				}
				else
				{
					// Distinct accounts, so each account gets one empty event per tick however
					// many subscriptions it has.
					foreach (var account in Subscriptions.Values.Select(x => x.Account).Distinct().ToList())
					{
							OnValueReceived(new RealTimeValuesUpdatedArgs
						{
							Change = new List<RealTimePollingResult>(),
							Account = account
						});
					}
				}
			});
		}

		public void RefreshVariables(Action<Exception> onError)
		{
			if (Subscriptions == null) 
				return;

			// One group per account, so each account gets its own scheduled request.
			var serversForRefresh = Subscriptions.Values.GroupBy(x => x.Account).ToList();
			foreach (var endpointGroup in serversForRefresh)
			{
				// Captured now, so both callbacks work on the subscriptions present when this
				// refresh began.
				var subscriptions = endpointGroup.ToList();
				var scheduler = this.FindScheduler(endpointGroup.Key.Id);
				Net.Shared.Helpers.TaskExtensions.SafeRun(scheduler.RequestLoading(ServerHealthManager.Features.RealTimeData, endpointGroup.Key,
					async (account) =>
					{
						Messager.LogTrace(Tag, $"RefreshVariables for {account?.Alias}");
						foreach (var subscription in subscriptions)
						{
							// Broken entries come from the error callback below; an entry without
							// an id is also resubscribed before it is polled.
							if (subscription.Status == SubscriptionStatus.Broken || string.IsNullOrEmpty(subscription.SubscriptionId))
							{
								await Resubscribe(subscription);
							}

							var client = GetWebClient(account);
							// An exception here ends the loop, so later subscriptions of the same
							// account are not polled in this pass.
							var result = await client.PollVariables(subscription.SubscriptionId, subscription.Account?.LifeToken ?? CancellationToken.None);

							Kernel.Get<IVariablesStorage>(false)?.SaveValues(account, result?.SelectMany(x => x.Values));

							OnValueReceived(new RealTimeValuesUpdatedArgs()
							{
								Change = result?.ToList() ?? new List<RealTimePollingResult>(),
								Account = subscription.Account
							});
						}

						return;
					},
					async (endpoint, ex) =>
					{
						Messager.LogWarn(Tag, $"RefreshVariables error: {ex.Message}");
						// An invalid-id error marks every subscription of this account as Broken,
						// so the next refresh resubscribes them all before polling.
						if (ex is BrareTec brareTec && brareTec.Result == ResultCode.E_InvalidId)
						{
							foreach (var subscription in subscriptions)
							{
								subscription.Status = SubscriptionStatus.Broken;
							}
						}

						// The caller's handler hears about every error, after any subscriptions
						// have been marked.
						onError?.Invoke(ex);
						await Task.Yield();
					}));
			}
		}
	}
}

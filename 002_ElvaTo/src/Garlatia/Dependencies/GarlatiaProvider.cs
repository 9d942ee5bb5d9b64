/*
 * Keeps one request scheduler per active account that supports tracking or geolocation, and runs
 * those schedulers to report the device environment and fetch location actions per server.
 * UpdateServersList must run first, because Run, Stop and AllowBackgroundTrackingService only act
 * on accounts already in Schedulers. Each scheduled load refreshes the geo configuration, takes a
 * snapshot for the hostname and, only when the last recorded state is obsolete, calls tracking and
 * then actions, storing the results in Storage. Failures and Stop clear that server's state, areas
 * and configuration and report to the server health manager when one is registered.
 */
using ElvaTo.Garlatia.Interfaces;
using Net.Shared.Property;
using ElvaTo.Authentication.Interfaces;
using System.Diagnostics;

namespace ElvaTo.Garlatia.Dependencies
{
	using System;
	using System.Collections.Concurrent;
	using System.Linq;
	using System.Threading.Tasks;
	using Core;
	using Core.ServerManagement;
	using Exceptions;
	using Interfaces;
	using Net.Shared;
	using Net.Shared.Helpers;
	using WebServices.GeoServices.GeoLocation;
	using WebServices.GeoServices.Models;
	using WebServices.GeoServices.Tracking;
	using ElvaTo.Interfaces;
	using ElvaTo.Models;

	public class GarlatiaProvider : IGarlatiaProvider
	{
		public IGarlatiaStorage Storage { get; }

		private readonly IAccountManagement _serverManagement;

		readonly Stopwatch _responseWatch = new Stopwatch();

		private ConcurrentDictionary<TaldaTec, IGeoLocationWebClient> GeoLocationWebClients = new ConcurrentDictionary<TaldaTec, IGeoLocationWebClient>();
		private ConcurrentDictionary<TaldaTec, ITrackingWebClient> TrackingWebClients = new ConcurrentDictionary<TaldaTec, ITrackingWebClient>();
		private ConcurrentDictionary<TaldaTec, BaseRequestScheduler<TaldaTec>> Schedulers = new ConcurrentDictionary<TaldaTec, BaseRequestScheduler<TaldaTec>>();
		/// <summary>
		/// Last successful update per hostname, compared case-insensitively under the current
		/// culture, so hostnames differing only in letter case share one entry.
		/// </summary>
		private ConcurrentDictionary<string, TrackingState> States = new ConcurrentDictionary<string, TrackingState>(StringComparer.CurrentCultureIgnoreCase);

		public GarlatiaProvider() : this(Kernel.Get<IGarlatiaStorage>(), Kernel.Get<IAccountManagement>()) { }

		public GarlatiaProvider(IGarlatiaStorage storage, IAccountManagement serverManagement)
		{
			Storage = storage;
			_serverManagement = serverManagement;
		}

		/// <summary>
		/// Syncs the per-account dictionaries with the active accounts: first drops scheduled
		/// accounts that became inactive or no longer support either feature, then adds clients and
		/// schedulers for new active accounts.
		/// </summary>
		public async Task UpdateServersList()
		{
			var accounts = _serverManagement.Accounts.Where(x => x.IsActive).ToList();
			// Keys returns a snapshot copy, so the TryRemove calls inside this loop do not disturb
			// the iteration.
			foreach (var acc in Schedulers.Keys)
			{
				var active = accounts.Contains(acc);
				var trackingSupported = active && TrackingWebClients.TryGetValue(acc, out var c) && await c.IsSupported(acc.LifeToken);
				var geolocationSupported = active && GeoLocationWebClients.TryGetValue(acc, out var gwc) && await gwc.IsSupported(acc.LifeToken);

				if (trackingSupported || geolocationSupported)
					continue;

				// An account is removed completely, with its areas, scheduler, both clients and
				// cached geo configuration, so no stale locations remain for it.
				Storage.ClearAreas(acc);
				Schedulers.TryRemove(acc, out _);
				TrackingWebClients.TryRemove(acc, out _);
				GeoLocationWebClients.TryRemove(acc, out _);
				Singleton<ConfigurationLoader>.Instance.GeoConfigurationLoader.Cleanup(acc);
			}

			// Accounts supporting neither feature get no scheduler, so they come up here again on
			// the next call and are re-checked.
			foreach (var acc in accounts.Except(Schedulers.Keys).ToList())
			{
				var trackingSupported = false;

				var trackingWC = new TrackingWebClient(acc.Authenticator, acc.RegistryService);
				if (await trackingWC.IsSupported(acc.LifeToken))
				{
					TrackingWebClients[acc] = trackingWC;
					trackingSupported = true;
				}

				var geolocWC = new GeoLocationWebClient(acc.Authenticator, acc.RegistryService);
				if (await geolocWC.IsSupported(acc.LifeToken))
				{
					GeoLocationWebClients[acc] = geolocWC;
					// The flag is also set by geolocation support alone, so a scheduler is added
					// when either feature is supported.
					trackingSupported = true;
				}

				if (trackingSupported)
					Schedulers[acc] = new BaseRequestScheduler<TaldaTec>(acc);
			}
		}

		/// <summary>
		/// True when at least one scheduled account allows background tracking; false with no
		/// schedulers.
		/// </summary>
		public bool AllowBackgroundTrackingService => Schedulers.Any(x => x.Key.AllowBackgroundTrackingService);

		/// <summary>
		/// Returns false only when the app is in the background and no scheduled account allows
		/// background tracking; in the foreground it is always true.
		/// </summary>
		public bool TryPutOnSleep()
		{
			if (!App.IsInForeground && !AllowBackgroundTrackingService)
				return false;
			return true;
		}
		private async Task TrackLocation(TaldaTec account, GarlatiaEnvironmentModel environment)
		{
			// Accounts without a supported tracking client are skipped silently.
			if (!TrackingWebClients.TryGetValue(account, out var c))
				return;
			await c.Tracking(environment, account.LifeToken);
		}

		private async Task UpdateActions(TaldaTec account, GarlatiaEnvironmentModel environment, bool forceUiUpdate)
		{
			_responseWatch.Restart();

			if (!GeoLocationWebClients.TryGetValue(account, out var c))
				return;

			// Each returned location and each of its actions is stamped with the owning account
			// before the list replaces that account's previous areas in Storage.
			var response = await c.GetActions(environment, account.LifeToken);

			foreach (var componenet in response)
			{
				componenet.Source = account;
				foreach (var action in componenet.DefinedActions)
					action.Source = account;
			}

			Storage.RegisterAreas(account, response, forceUiUpdate);
		}

		/// <summary>
		/// Starts every scheduler; an exception is logged and rethrown, so true is returned only
		/// when all RunFor calls succeed.
		/// </summary>
		public bool Run()
		{
			try
			{
				foreach (var item in Schedulers)
					RunFor(item.Value);
			}
			catch (Exception ex)
			{
				Messager.LogWarn("[TRACKING]", " GarlatiaProvider error: " + ex.Message);
				throw;
			}

			return true;
		}

		private void RunFor(BaseRequestScheduler<TaldaTec> scheduler)
		{
			scheduler.RequestLoading(async server =>
			{
				// If the geo configuration cannot be loaded, this server's pass ends without
				// tracking, actions or a new state.
				if (!await Singleton<ConfigurationLoader>.Instance.GeoConfigurationLoader.LoadAsync(server))
					return;

				var hostname = server.Hostname;
				var snapshot = Kernel.Get<GarlatiaEnvironment>().ServerSnapshot(hostname);

				// A missing state (first run, or after an error or Stop) or an obsolete one forces
				// a full update; otherwise the pass does nothing.
				if (!States.TryGetValue(hostname, out var lastState) || lastState.IsObsolete(snapshot))
				{
					Messager.LogDebug("[TRACKING]", "TrackingService update for server " + hostname);

					await TrackLocation(server, snapshot);
					await UpdateActions(server, snapshot, forceUiUpdate: true);

					// The state is recorded only after both tracking and actions complete, so a
					// failure in either leaves the old state for the next check.
					States[hostname] = new TrackingState(snapshot, DateTime.UtcNow);

					// The health manager is optional; with none registered the success reports are
					// skipped.
					var sm = Kernel.Get<IServerHealthManager>(false);
					sm?.Success(ServerHealthManager.Features.Geolocation, server);
					sm?.Success(ServerHealthManager.Features.Tracking, server);
				}
			}, async (srv, error) =>
			{
				var hostname = srv.Hostname;
				// Dropping the state makes the next successful load redo tracking and actions for
				// this server.
				States.TryRemove(hostname, out var x);
				Storage.ClearAreas(srv);
				Singleton<ConfigurationLoader>.Instance.GeoConfigurationLoader.Cleanup(srv);

				await Task.Yield();
				var sm = Kernel.Get<IServerHealthManager>(false);
				sm?.HandleErrors(ServerHealthManager.Features.Geolocation, srv, error);
				sm?.HandleErrors(ServerHealthManager.Features.Tracking, srv, error);
			}).SafeRun();
		}

		/// <summary>
		/// Clears state, areas and configuration for every scheduled account and reports a stopped
		/// error for both features, but keeps schedulers and clients so Run can start them again;
		/// errors are only logged.
		/// </summary>
		public void Stop()
		{
			try
			{
				foreach (var item in Schedulers)
				{
					var hostname = item.Key.Hostname;
					States.TryRemove(hostname, out var x);
					Storage.ClearAreas(item.Key);
					Singleton<ConfigurationLoader>.Instance.GeoConfigurationLoader.Cleanup(item.Key);

					var sm = Kernel.Get<IServerHealthManager>(false);
					var e = new SvTrackingServiceStoppedException();
					sm?.HandleErrors(ServerHealthManager.Features.Geolocation, item.Key, e);
					sm?.HandleErrors(ServerHealthManager.Features.Tracking, item.Key, e);
				}
			}
			catch (Exception x)
			{
				Messager.LogWarn("[TRACKING]", "GarlatiaProvider stopping error: " + x.Message);
			}
		}

		private class TrackingState
		{
			private GarlatiaEnvironmentModel _lastSnapshot;
			private DateTime? _lastTimestamp;

			public TrackingState(GarlatiaEnvironmentModel snapshot, DateTime timestamp)
			{
				_lastSnapshot = snapshot;
				_lastTimestamp = timestamp;
			}

			/// <summary>
			/// Obsolete when more than TrackingMaximumTime seconds have passed or the snapshot
			/// differs by TrackingMinimumDistance. For example, with a maximum of 60, an update 61
			/// seconds ago is obsolete even without movement.
			/// </summary>
			public bool IsObsolete(GarlatiaEnvironmentModel snapshot)
			{
				var tooMuchPassed = _lastTimestamp == null || ((DateTime.UtcNow - _lastTimestamp.Value).TotalSeconds > AppConfiguration.Config.TrackingMaximumTime);
				var movedAway = _lastSnapshot == null || GarlatiaEnvironmentModel.IsDifferent(_lastSnapshot, snapshot, AppConfiguration.Config.TrackingMinimumDistance);
				return tooMuchPassed || movedAway;
			}
		}
	}
}

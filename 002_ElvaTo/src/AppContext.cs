/*
 * Registers the app's platform and core services into Kernel in separate stages, tracks which
 * objects hold the app open, and runs Xamarin.Essentials permission checks on the main thread.
 * Each Initialize method checks its flag first without locking, then checks it again under one
 * shared lock. It registers a dependency only when Kernel holds none, so repeated calls keep the
 * first instance. InitalizeFileServiceAndLogger sets up the logger and the default messager that
 * the later stages log through. AddLink and RemoveLink track referers by hash code, and when the
 * set becomes empty Destroy clears Kernel and resets every stage flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using FFImageLoading;
using FFImageLoading.Config;

using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Interfaces;
using Net.Shared.Property;
using ElvaTo.Interfaces;
using ElvaTo.Core;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Garlatia.Dependencies;
using ElvaTo.Garlatia.Interfaces;
using ElvaTo.WatchList.Interfaces;
using ElvaTo.WatchList.Dependencies;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Alarming.Inbox.Interfaces;
using ElvaTo.Alarming.Inbox.Dependencies;
using ElvaTo.Messaging.Dependencies;
using ElvaTo.Messaging.Interfaces;
using ElvaTo.Authentication.Dependencies;
using System.Collections.Concurrent;

using Messaging.Shared.Interfaces;
using ElvaTo.Models;
using ElvaTo.WebClient;
using ElvaTo.Helpers;
using ElvaTo.Dependencies;


namespace ElvaTo
{
	public static class AppContext
	{
		/// <summary>
		/// Stores referers' hash codes rather than the objects, so a second object with an equal
		/// hash code counts as already linked.
		/// </summary>
		static readonly HashSet<int> Links = new HashSet<int>();


		/// <summary>
		/// These flags are read outside the lock for the fast early-out and read again under
		/// initializationLock before any work is done.
		/// </summary>
		public static bool FileServiceAndLoggerInitialized;
		/// <summary>
		/// All Initialize methods and Destroy share this one lock, so no two stages run at the same
		/// time and none overlaps teardown.
		/// </summary>
		static object initializationLock = new object();
		public static bool AppBaseInitialized;
		public static bool AlarmingServicesInitialized;
		public static bool LocationServicesInitialized;
		public static bool MessagingServicesInitialized;

		public static IList<FeatureStatus> SupportedFeatures { get; set; } = new List<FeatureStatus>();


		/// <summary>
		/// The null-conditional calls let this run harmlessly when no log manager is registered.
		/// Maintenance mode shows all logs; otherwise only debug logs are shown.
		/// </summary>
		public static void ResetLogLevel()
		{
			var logManager = Kernel.Get<ILogManager>(false);
			if (AppConfiguration.Config.MaintenanceMode)
				logManager?.DisplayAllLogs();
			else
				logManager?.DisplayDebugLogs();
		}


		/// <summary>
		/// The factories are invoked only inside the lock, on the first successful call; a null
		/// factory passes null to InitializeDependency.
		/// </summary>
		public static void InitalizeFileServiceAndLogger(Func<IFileService> fileservice, Func<ILogManager> logManager)
		{
			// Early out at the first sight
			if (FileServiceAndLoggerInitialized)
				return;

			// Just to ensure we have synced access
			lock (initializationLock)
			{
				// check again after we got the lock
				if (FileServiceAndLoggerInitialized)
					return;

				Kernel.InitializeDependency(fileservice?.Invoke());
				Kernel.InitializeDependency(logManager?.Invoke());

				// Runs right after the log manager is registered, because ResetLogLevel fetches it
				// from Kernel.
				ResetLogLevel();

				// Its important that the messager is initialized as early as possible for guys (like the IHttpMessageHandlerFactory) that needs access to the logger.
				Messager.InitializeDefaultMessager();

				// The flag is set last, so a thread taking the unlocked fast path sees true only
				// after all registration above has finished.
				FileServiceAndLoggerInitialized = true;
			}


		}


		/// <summary>
		/// Initializes a App base.
		/// </summary>
		public static void InitializeAppBase(
	   	    Func<IWakeLocker> wakeLocker,
	   	    Func<IHttpMessageHandlerFactory> httpMessageHandlerFactory,
	   	    Func<ISQLite> sqLite,
	   	    Func<IAccounts> accounts,
	   	    Func<IAuthNotificationClient> notificationBuilder,
	   	    Func<IAudioService> audioService,
	   	    Func<ILocalize> localizeService,
		    Func<IHashService> hashService,
			Func<IManagedConfigurationProvider> managedConfigurationProvider
		)
		{
			// Early out at the first sight
			if (AppBaseInitialized)
				return;

			// This line sits before the lock, so the version is logged on every call that passes
			// the first flag check, even one that then returns at the second check.
			Messager.LogInfo("[MAINAPP]", $"Version Number: {AppConfiguration.Config.FullVersionName}");

			// Just to ensure we have synced access
			lock (initializationLock)
			{
				// check again after we got the lock
				if (AppBaseInitialized)
					return;

				// Each service is registered only if Kernel has none yet, so a dependency
				// registered earlier is kept and its factory is never invoked.
				if (Kernel.Get<ILocalize>(false) == null)
					Kernel.InitializeDependency(localizeService?.Invoke());
				if (Kernel.Get<IWakeLocker>(false) == null)
					Kernel.InitializeDependency(wakeLocker?.Invoke());
				if (Kernel.Get<IHttpMessageHandlerFactory>(false) == null)
					Kernel.InitializeDependency(httpMessageHandlerFactory?.Invoke());
				if (Kernel.Get<IResourceManager>(false) == null)
					Kernel.InitializeDependency<IResourceManager>(new ResourceManager());
				if (Kernel.Get<ISQLite>(false) == null)
					Kernel.InitializeDependency(sqLite?.Invoke());
				if (Kernel.Get<IAuthNotificationClient>(false) == null)
					Kernel.InitializeDependency(notificationBuilder?.Invoke());
				// ServerManagement wraps whatever the accounts factory returns, which is null when
				// the factory itself is null.
				if (Kernel.Get<IAccountManagement>(false) == null)
					Kernel.InitializeDependency<IAccountManagement>(new ServerManagement(accounts?.Invoke()));

				if (Kernel.Get<IServerHealthManager>(false) == null)
					Kernel.InitializeDependency<IServerHealthManager>(new ServerHealthManager());
				if (Kernel.Get<IAudioService>(false) == null)
					Kernel.InitializeDependency(audioService?.Invoke());
				if (Kernel.Get<IHashService>(false) == null)
					Kernel.InitializeDependency(hashService?.Invoke());
				if (Kernel.Get<IBookmarkStorage>(false) == null)
					Kernel.InitializeDependency<IBookmarkStorage>(new BookmarkStorage());
				if (Kernel.Get<ITrendStorage>(false) == null)
					Kernel.InitializeDependency<ITrendStorage>(new TrendStorage());

				if(Kernel.Get<IManagedConfigurationProvider>(false) == null)
					Kernel.InitializeDependency(managedConfigurationProvider?.Invoke());

				// Runs only after the managed configuration provider has been registered just
				// above.
				AppConfiguration.Restrictions.LoadManagedConfiguration();

				// FFImageLoading is configured here once per app-base initialization, with its
				// logging routed to SvMiniLogger.
				ImageService.Instance.Initialize(new FFImageLoading.Config.Configuration()
				{
					Logger = new SvMiniLogger()
				});

				AppBaseInitialized = true;
			}
		}

	   /// <summary>
	   /// Unlike the other stages, this one receives the notification client instance directly
	   /// rather than a factory.
	   /// </summary>
	   public static void InitializeAlarmingServices(
			        IAlarmNotificationClient alarmNotificationClient
		)
	   {
		    // Early out at the first sight
		   if (AlarmingServicesInitialized)
			   return;

			// Just to ensure we have synced access
			lock (initializationLock)
		    {
			    // check again after we got the lock
				if (AlarmingServicesInitialized)
					return;

				if (Kernel.Get<IAlarmingStorage>(false) == null)
					Kernel.InitializeDependency<IAlarmingStorage>(new AlarmingSqLiteStorage());
				if (Kernel.Get<IAlarmNotificationClient>(false) == null)
					Kernel.InitializeDependency(alarmNotificationClient);
				// Routes pushes of the alarming type to AlarmingPushHandler through the shared
				// PushManager singleton.
				Singleton<PushManager>.Instance.Register<AlarmingPushHandler>(PushManager.Types.Alarming);

				AlarmingServicesInitialized = true;
		    }
	   }


		public static void InitializeLocationServices()
		{
			// Early out at the first sight
			if (LocationServicesInitialized)
				return;

			// Just to ensure we have synced access
			lock (initializationLock)
			{
				// check again after we got the lock
				if (LocationServicesInitialized)
					return;
				if (Kernel.Get<IGarlatiaStorage>(false) == null)
					Kernel.InitializeDependency<IGarlatiaStorage>(new GarlatiaStorage());
				if (Kernel.Get<IVariablesStorage>(false) == null)
					Kernel.InitializeDependency<IVariablesStorage>(new VariablesStorage());

				// GarlatiaEnvironment and GpsLocatorService are registered under their concrete
				// types, so lookups must ask for those classes rather than an interface.
				if (Kernel.Get<GarlatiaEnvironment>(false) == null)
					Kernel.InitializeDependency(new GarlatiaEnvironment(true));
				if (Kernel.Get<GpsLocatorService>(false) == null)
					Kernel.InitializeDependency(new GpsLocatorService());

				LocationServicesInitialized = true;
			}
		}

		public static void InitializeMessagingServices(
			Func<IMessagingNotificationClient> messagingNotificationClient
		)
		{
			// Early out at the first sight
			if (MessagingServicesInitialized)
				return;

			// Just to ensure we have synced access
			lock (initializationLock)
			{
				// check again after we got the lock
				if (MessagingServicesInitialized)
					return;

				if (Kernel.Get<IMessagingStorage>(false) == null)
					Kernel.InitializeDependency<IMessagingStorage>(new MessagingSqLiteStorage());
				if (Kernel.Get<IMessagingNotificationClient>(false) == null)
					Kernel.InitializeDependency(messagingNotificationClient?.Invoke());

				// Messaging pushes are keyed by the literal string "messaging", unlike alarming,
				// which uses a PushManager.Types constant.
				Singleton<PushManager>.Instance.Register<MessagingPushHandler>("messaging");

				MessagingServicesInitialized = true;
			}
		}

		/// <summary>
		/// Only logs; no flag is reset and no service is released.
		/// </summary>
		public static void Sleep()
		{
			Messager.LogInfo("[MAINAPP]", "Sleep called");
		}


		/// <summary>
		/// Clears Kernel and all five flags under the lock, so each Initialize method runs in full
		/// again on its next call.
		/// </summary>
		public static void Destroy()
		{
			Messager.LogInfo("[MAINAPP]", "Destroy called");
			lock (initializationLock)
			{
				Kernel.Cleanup();
				AppBaseInitialized = false;
				AlarmingServicesInitialized = false;
				LocationServicesInitialized = false;
				FileServiceAndLoggerInitialized = false;
				MessagingServicesInitialized = false;
			}
		}

		/// <summary>
		/// Returns true only when the hash code is new and false for null. For example, adding the
		/// same page twice returns true, then false.
		/// </summary>
		public static bool AddLink(object referer)
		{
			if (referer == null)
				return false;
			var hash = referer.GetHashCode();
			var result = Links.Add(hash);
			if (result)
				Messager.LogDebug("[MAINAPP]", $"AddLink for {referer}");
			return result;
		}

		public static void RemoveLink(object referer)
		{
			if (referer == null)
				return;
			var hash = referer.GetHashCode();
			if (Links.Remove(hash))
				Messager.LogDebug("[MAINAPP]", $"RemoveLink for {referer}");
			// Destroy runs whenever the set is empty after this call, even if the referer was
			// never added, such as a RemoveLink while no links exist.
			if (Links.Count == 0)
				Destroy();
		}

		static readonly AsyncLock permissionMutex = new AsyncLock();
		/// <summary>
		/// Records each permission type that has been requested, so PermissionsCheck prompts for a
		/// type at most once. Destroy does not clear it.
		/// </summary>
		static Dictionary<Type, PermissionStatus> AskedPermissions = new Dictionary<Type, PermissionStatus>();

		/// <summary>
		/// Each read of this property starts a new acquisition of the async lock, and the
		/// continuation does not return to the calling context.
		/// </summary>
		static ConfiguredTaskAwaitable<IDisposable> PermissionLock => permissionMutex.LockAsync().ConfigureAwait(false);
		/// <summary>
		/// Checks status only and never prompts. The check is posted to the main thread, and the
		/// TaskCompletionSource carries the result back; any failure becomes Unknown and so returns
		/// false.
		/// </summary>
		public static async Task<bool> PermissionsRead<TPermission>() where TPermission : Permissions.BasePermission, new()
		{
			try
			{
				var tcs = new TaskCompletionSource<PermissionStatus>();
				Device.BeginInvokeOnMainThread(async () =>
				{
					try
					{
						tcs.SetResult(await Permissions.CheckStatusAsync<TPermission>().ConfigureAwait(true));
					}
					catch (Exception ex)
					{
						Messager.LogWarn("[MAINAPP]", ex, $"Permission {typeof(TPermission).Name} check failed");
						tcs.SetResult(PermissionStatus.Unknown);
					}
				});
				var status = await tcs.Task;
				Messager.LogInfo("[MAINAPP]", $"Permission {typeof(TPermission).Name} check {status}");
				return status == PermissionStatus.Granted;
			}
			catch (Exception ex)
			{
				Messager.LogWarn("[MAINAPP]", ex, $"Permission {typeof(TPermission).Name} check failed");
				return false;
			}

		}
		/// <summary>
		/// Calls are serialized by permissionMutex, so only one check or request is in progress at
		/// a time. Unlike PermissionsRead, this may show the system prompt.
		/// </summary>
		public static async Task<bool> PermissionsCheck<TPermission>() where TPermission : Permissions.BasePermission, new()
		{
			try
			{
				using (await PermissionLock)
				{
					var tcs = new TaskCompletionSource<PermissionStatus>();
					Device.BeginInvokeOnMainThread(async () =>
					{
						try
						{
							var status = await Permissions.CheckStatusAsync<TPermission>().ConfigureAwait(true);
							// Only the presence of an entry matters here: a type that was
							// requested once is not requested again, even if it was denied then.
							if (status != PermissionStatus.Granted && !AskedPermissions.TryGetValue(typeof(TPermission), out var s))
							{
								status = await Permissions.RequestAsync<TPermission>();
								AskedPermissions[typeof(TPermission)] = status;
							}
							tcs.SetResult(status);
						}
						catch (Exception ex)
						{
							Messager.LogWarn("[MAINAPP]", ex, $"Permission {typeof(TPermission).Name} check failed");
							tcs.SetResult(PermissionStatus.Unknown);
						}
					});
					// The mutex stays held until the main thread sets the result, including the
					// whole time a prompt is on screen.
					var result = await tcs.Task;
					Messager.LogInfo("[MAINAPP]", $"Permission {typeof(TPermission).Name} check {result}");
					return result == PermissionStatus.Granted;
				}
			}
			catch (Exception ex)
			{
				Messager.LogWarn("[MAINAPP]", ex, $"Permission {typeof(TPermission).Name} check failed");
				return false;
			}

		}

	}
}

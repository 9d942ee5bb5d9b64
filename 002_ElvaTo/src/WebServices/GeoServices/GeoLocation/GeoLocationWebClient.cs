/*
 * Sends the app's geolocation requests. Each operation first loads the service registry and reads
 * the GeoLocation endpoint, then checks that endpoint's version. Only then does it call the web
 * client through the authenticator, which hands the request lambda a secure flag and a pair. URLs
 * come from GeoLocationRegistry, joined to the endpoint URL. When the version check fails, the
 * operation logs a warning and throws NotSupportedException. Ping keeps its results in one shared
 * Status object. GetImage layers a caller-supplied ImageCacheManager over the image storage, which
 * Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Net.Shared.Helpers;
using ElvaTo.Authenticator;
using ElvaTo.Core;
using ElvaTo.Core.RegistryService;
using ElvaTo.Core.ServerManagement;
using ElvaTo.Exceptions;
using ElvaTo.Helpers;
using ElvaTo.Garlatia.Models;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WebClient;
using ElvaTo.WebClient.Models;
using ElvaTo.WebServices.GeoServices.Models;
using Xamarin.Forms;

namespace ElvaTo.WebServices.GeoServices.GeoLocation
{
	public class GeoLocationWebClient : IGeoLocationWebClient, IPingableService, IDisposable
	{
		/// <summary>
		/// Upper bound on the endpoint's VersionNumber for IsSupported, Ping and the action, image,
		/// tag-list and configuration calls. The tag write calls use a separate
		/// greater-than-"2.0.0" check instead.
		/// </summary>
		public const string MaxSupportedVersion = "2.0";
		/// <summary>
		/// A single instance is mutated and returned by every Ping call, so anyone holding it sees
		/// Error, Accessible and Loading change on each ping.
		/// </summary>
		public FeatureStatus Status { get; }

		readonly IWebClient _webClient;
		/// <summary>
		/// Byte storage for downloaded images, keyed by image id plus size; it is disposed in
		/// Dispose.
		/// </summary>
		readonly IDataStorage<byte[]> _imageCache;
		readonly GeoLocationRegistry _registry;
		readonly IRegistryService _registryService;
		readonly IAuthenticator _authenticator;

		/// <summary>
		/// Supplies a NoCacheStorage as the image storage.
		/// </summary>
		public GeoLocationWebClient(IAuthenticator authenticator, IRegistryService registryService)
			: this(new NoCacheStorage<byte[]>(), authenticator, registryService)
		{
		}

		/// <summary>
		/// imageCache must be non-null. authenticator and registryService are stored unchecked, and
		/// every request method dereferences them.
		/// </summary>
		public GeoLocationWebClient(IDataStorage<byte[]> imageCache, IAuthenticator authenticator, IRegistryService registryService)
		{
			Status = new FeatureStatus(ServerHealthManager.Features.Geolocation, true);
			// Each client builds its own WebClient rather than receiving one.
			_webClient = new WebClient.WebClient();
			_imageCache = imageCache ?? throw new ArgumentNullException(nameof(imageCache));
			_registry = new GeoLocationRegistry();
			_authenticator = authenticator;
			_registryService = registryService;
		}

		public async Task<bool> IsSupported(CancellationToken token)
		{
			// Check whether the supported version is equal to or less than the MaxSupportedVersion
			// Note that update time is 0, so the service registry should be loaded already by ServerConfiguration
			try
			{
				await _registryService.EnsureLoaded(token, 0);

				var endPoint = _registryService.GeoLocationEndPoint.Value;
				// A null endpoint means unsupported. Any exception from loading, including
				// cancellation, is swallowed by the catch below and also reported as unsupported.
				return endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion;
			}
			catch
			{
				// Actually, not supported
				return false;
			}
		}

		public async Task<FeatureStatus> Ping(CancellationToken token)
		{
			// The frame number ties together the log lines, the registry load and the web request
			// of this one ping.
			var frame = AppConfiguration.Config.GetFrameNumber();
			ServiceEndpoint endPoint = null;
			try
			{
				// Cleared first, so a previous ping's error does not outlive a successful ping.
				Status.Error = null;

				await _registryService.EnsureLoaded(token, frame);

				endPoint = _registryService.GeoLocationEndPoint.Value;
				Messager.LogTrace("[LOCATING]", $"[{frame}] Pinging {endPoint}...");

				// A missing or too-new endpoint throws here and lands in the general catch, which
				// marks Status inaccessible and returns it instead of rethrowing.
				if (endPoint == null || endPoint.VersionNumber > MaxSupportedVersion)
					throw new Exception(AppResources.ExceptionServiceNotSupported);

				// The ping endpoint is read as an ErrorModel; a null result means no error payload
				// came back.
				var pingResult =
					await _authenticator.Request(
					 (secure, pair) => _webClient.GetJson<ErrorModel>(_registry.PingGeoLocation(endPoint.Url), secure, pair, frame, token));

				if (pingResult != null)
				{
					Messager.LogDebug("[LOCATING]", $"[{frame}] Ping {endPoint} error returned: Code={pingResult.Code} Message={pingResult.Message}");
					Status.Error = pingResult.Message;
				}
				// Accessible when no error model came back, or when one came back with Result
				// equal to 1. For example, Result 0 with a message sets Error and makes Accessible
				// false.
				Status.Accessible = pingResult == null || pingResult.Result == 1;
				Messager.LogTrace("[LOCATING]", $"[{frame}] Ping {endPoint} result: Accessible={Status.Accessible}");

				return Status;
			}
			catch (TaskCanceledException)
			{
				// Cancellation is rethrown after marking the status, unlike the general failures
				// below, which are swallowed.
				Status.Accessible = false;
				Messager.LogTrace("[LOCATING]", $"[{frame}] Ping {endPoint} cancelled");
				throw;
			}
			catch (SvRequestCancelledException e)
			{
				// Like the task cancellation path, but it also records the exception message in
				// Error.
				Status.Error = e.Message;
				Status.Accessible = false;
				Messager.LogTrace("[LOCATING]", $"[{frame}] Ping {endPoint} cancelled: SvRequestCancelledException");
				throw;
			}
			catch (Exception e)
			{
				Status.Error = e.Message;
				Status.Accessible = false;
				Messager.LogDebug("[LOCATING]", $"[{frame}] Ping {endPoint} error: {e.Message}");
			}
			finally
			{
				// Runs on every exit, including the rethrows, so Loading is false after any ping
				// ends.
				Status.Loading = false;
			}

			return Status;
		}

		public async Task PerformActionOnServer(GeoActionModel geoAction, CancellationToken token)
		{
			var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);

			var endPoint = _registryService.GeoLocationEndPoint.Value;
			Messager.LogTrace("[LOCATING]", $"[{frame}] PerformActionOnServer {endPoint}. ActionID={geoAction.ActionFullName}");

			// The gate shared by most calls: an endpoint must exist with a version at most
			// MaxSupportedVersion, otherwise the call warns and throws NotSupportedException.
			if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
			{
				// Posts an anonymous object carrying only the target location name, the location
				// full name and the action name, not the whole model as AddAction does.
				await _authenticator.Request((secure, pair) => _webClient
					.PostJson(_registry.PerformAction(endPoint.Url), secure, pair, new { TargetLocationName = geoAction.TargetLocationName, LocationFullName = geoAction.LocationFullName, ActionName = geoAction.Name }, frame, token));
			}
			else
			{
				Messager.LogWarn("[LOCATING]", $"[{frame}] PerformActionOnServer is not supported {endPoint}");
				throw new NotSupportedException("GeoLocation");
			}
		}

		public async Task AddAction(GeoActionModel geoAction, CancellationToken token)
		{
			var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);

			var endPoint = _registryService.GeoLocationEndPoint.Value;
			Messager.LogTrace("[LOCATING]", $"[{frame}] AddAction {endPoint}. ActionID={geoAction.ActionFullName}");

			if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
			{
				await _authenticator.Request((secure, pair) => _webClient.PostJson(_registry.AddAction(endPoint.Url), secure, pair, geoAction, frame, token));
			}
			else
			{
				Messager.LogWarn("[LOCATING]", $"[{frame}] AddAction is not supported {endPoint}");
				throw new NotSupportedException("GeoLocation");
			}
		}

		public async Task<List<GeoLocationModel>> GetActions(GarlatiaEnvironmentModel env, CancellationToken token)
		{
			var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);

			var endPoint = _registryService.GeoLocationEndPoint.Value;
			// env may be null; the log then reports 0 tags, and env is still posted as the body.
			Messager.LogTrace("[LOCATING]", $"[{frame}] GetActions from {endPoint}. Env={env?.Tags?.Count ?? 0} tags");

			if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
			{
				// POST is used because the environment model travels as the request body. The list
				// is returned as received and may be null.
				var response = await _authenticator.Request((secure, pair) => _webClient
					.PostJson<List<GeoLocationModel>>(_registry.GetActions(endPoint.Url), secure, pair, env, frame, token));

				Messager.LogTrace("[LOCATING]", $"[{frame}] GetActions returned {response?.Count ?? 0} locations from {endPoint}");
				return response;
			}

			Messager.LogWarn("[LOCATING]", $"[{frame}] GetActions is not supported {endPoint}");
			throw new NotSupportedException("GeoLocation");
		}

		public async Task<ImageSource> GetImage(ImageCacheManager cacheManager, string imageId, int width, int height, CancellationToken token, IProgress<double> progress = null)
		{
			var frame = AppConfiguration.Config.GetFrameNumber();
			// A null or empty id returns null before any cache, registry or network access.
			if (string.IsNullOrEmpty(imageId)) return null;

			// Width and height are part of the key, so one image at two sizes is cached
			// separately. For example, id abc at 100 by 80 gives abc_100_80.
			var imageIdCacheKey = $"{imageId}_{width}_{height}";
			// cacheManager is optional. On a hit, the registry and network are skipped, and each
			// stream request opens a new MemoryStream over the cached bytes.
			var cached = cacheManager?.Get(imageIdCacheKey);
			if (cached != null)
			{
				return new CustomStreamImageSource { Key = imageIdCacheKey, Stream = x => Task.FromResult(new System.IO.MemoryStream(cached) as System.IO.Stream) };
			}

			// Registry loading sits outside the try, so its failures and cancellation reach the
			// caller, while later failures become a null result.
			await _registryService.EnsureLoaded(token, frame);

			var endPoint = _registryService.GeoLocationEndPoint.Value;
			Messager.LogTrace("[LOCATING]", $"[{frame}] GetImage from {endPoint}. ImageID={imageId}; W={width} px; H={height} px");

			try
			{
				// RequestFileAsync receives the composite key and a download delegate. The
				// delegate builds the image URL, which carries the size only when both dimensions
				// are non-zero.
				if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
				{
					// The data storage is keyed by imageId together with the size.
					var bytes = await _authenticator.Request((secure, pair) => _imageCache
						.RequestFileAsync(imageIdCacheKey, id => _webClient.GetBytes(_registry.GetImage(imageId, width, height, endPoint.Url), secure, pair, progress, frame, token)));

					Messager.LogTrace("[LOCATING]", $"[{frame}] GetImage returned {bytes?.Length ?? 0} bytes from {endPoint}");

					// The result is put into cacheManager before the emptiness check, so null or
					// empty results are stored too.
					cacheManager?.Put(imageIdCacheKey, bytes);

					if (bytes == null || bytes.Length == 0) return null;

					// Each stream request opens a new MemoryStream over the same byte array.
					return new CustomStreamImageSource { Key = imageId, Stream = x => Task.FromResult(new System.IO.MemoryStream(bytes) as System.IO.Stream) };
				}
				Messager.LogWarn("[LOCATING]", $"[{frame}] GetImage is not supported {endPoint}");
				// This throw is caught just below, so an unsupported endpoint, like a download
				// failure, makes GetImage log and return null.
				throw new NotSupportedException("GeoLocation");
			}
			catch (Exception e)
			{
				Messager.LogDebug("[LOCATING]", $"[{frame}] GetImage error: {e.Message}");
				return null;
			}
		}

		public async Task<List<TemporaryObject>> GetTags(CancellationToken token)
		{
			var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);

			var endPoint = _registryService.GeoLocationEndPoint.Value;
			Messager.LogTrace("[LOCATING]", $"[{frame}] GetTags from {endPoint}...");

			if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
			{
				var tags = await _authenticator.Request((secure, pair) => _webClient
					.GetJson<List<TemporaryObject>>(_registry.GetLocatingTags(endPoint.Url), secure, pair, frame, token));
				Messager.LogTrace("[LOCATING]", $"[{frame}] GetTags returned {tags?.Count ?? 0} tags from {endPoint}...");
				return tags;
			}
			Messager.LogWarn("[LOCATING]", $"[{frame}] GetTags is not supported {endPoint}");
			throw new NotSupportedException("GeoLocation");
		}

		public async Task<GeoConfigurationModel> GetConfiguration(CancellationToken token)
		{
			var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);

			var endPoint = _registryService.GeoLocationEndPoint.Value;
			Messager.LogTrace("[LOCATING]", $"[{frame}] GetConfiguration from {endPoint}...");

			if (endPoint != null && endPoint.VersionNumber <= MaxSupportedVersion)
			{
				var configuration = await _authenticator.Request((secure, pair) => _webClient
					.GetJson<GeoConfigurationModel>(_registry.GetLocatingConfiguration(endPoint.Url), secure, pair, frame, token));

				// Passes the endpoint's version number to Initialize on the returned model before
				// handing it back.
				configuration.Initialize(endPoint?.VersionNumber);

				Messager.LogTrace("[LOCATING]", $"[{frame}] GetConfiguration returned configuration from {endPoint}...");
				return configuration;
			}
			Messager.LogWarn("[LOCATING]", $"[{frame}] GetConfiguration is not supported {endPoint}");
			throw new NotSupportedException("GeoLocation");
		}

		public async Task SetGeoTag(GeoTagModel geotag, CancellationToken token)
		{
			var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);

			var endPoint = _registryService.GeoLocationEndPoint.Value;
			Messager.LogTrace("[LOCATING]", $"[{frame}] SetTag {endPoint}. PhysicalID={geotag.PhysicalID}");

			// Tag writes use their own gate: the endpoint's version must compare greater than
			// "2.0.0", not at most MaxSupportedVersion. Otherwise the call warns and throws
			// NotSupportedException.
			if (endPoint != null && endPoint.VersionNumber > "2.0.0")
			{
				await _authenticator.Request((secure, pair) => _webClient.PostJson(_registry.SetGeoTag(endPoint.Url), secure, pair, geotag, frame, token));
			}
			else
			{
				Messager.LogWarn("[LOCATING]", $"[{frame}] SetTag is not supported {endPoint}");
				throw new NotSupportedException("GeoLocation");
			}
		}

		public async Task AddLocationTag(GeoLocationTagModel locationTag, CancellationToken token)
		{
			var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);

			var endPoint = _registryService.GeoLocationEndPoint.Value;
			Messager.LogTrace("[LOCATING]", $"[{frame}] AddLocationTag {endPoint}. TagName={locationTag.TagName} LocationName={locationTag.LocationFullName}");

			// Same version gate as SetGeoTag.
			if (endPoint != null && endPoint.VersionNumber > "2.0.0")
			{
				await _authenticator.Request((secure, pair) => _webClient.PostJson(_registry.AddLocationTag(endPoint.Url), secure, pair, locationTag, frame, token));
			}
			else
			{
				Messager.LogWarn("[LOCATING]", $"[{frame}] AddLocationTag is not supported {endPoint}");
				throw new NotSupportedException("GeoLocation");
			}
		}

		public async Task DeleteLocationTag(string tagName, string locationFullName, CancellationToken token)
		{
			var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);

			var endPoint = _registryService.GeoLocationEndPoint.Value;
			Messager.LogTrace("[LOCATING]", $"[{frame}] DeleteLocationTag {endPoint}. TagName={tagName} LocationName={locationFullName}");

			if (endPoint != null && endPoint.VersionNumber > "2.0.0")
			{
				// A DELETE with no body; the tag name and location travel in the query string
				// built by the registry.
				await _authenticator.Request((secure, pair) => _webClient.Delete(_registry.DeleteLocationTag(endPoint.Url, tagName, locationFullName), secure, pair, frame, token));
			}
			else
			{
				Messager.LogWarn("[LOCATING]", $"[{frame}] DeleteLocationTag is not supported {endPoint}");
				throw new NotSupportedException("GeoLocation");
			}
		}

		public async Task ReplaceTagPhysicalId(string oldPhysicalId, string newPhysicalId, string tagName, CancellationToken token)
		{
			var frame = AppConfiguration.Config.GetFrameNumber();
			await _registryService.EnsureLoaded(token, frame);

			var endPoint = _registryService.GeoLocationEndPoint.Value;
			Messager.LogTrace("[LOCATING]", $"[{frame}] ReplaceTagPhysicalId {endPoint}. oldID={oldPhysicalId} newID={newPhysicalId}");

			if (endPoint != null && endPoint.VersionNumber > "2.0.0")
			{
				// A PUT with a null body. All data is in the query, and tagName is dropped from it
				// when null or empty.
				await _authenticator.Request((secure, pair) => _webClient.PutJson(_registry.ReplaceTag(endPoint.Url, oldPhysicalId, newPhysicalId, tagName), secure, pair, null, frame, token));
			}
			else
			{
				Messager.LogWarn("[LOCATING]", $"[{frame}] ReplaceTagPhysicalId is not supported {endPoint}");
				throw new NotSupportedException("GeoLocation");
			}
		}

		public void Dispose()
		{
			// Disposes the storage given to the constructor or the NoCacheStorage from the short
			// constructor. The log line is written only when the storage is non-null.
			_imageCache?.Dispose();
			if (_imageCache != null)
			{
				Messager.LogInfo("[LOCATING]", "Image cache disposed");
			}
		}
	}
}

/*
 * Holds one server connection's settings and wires them to a per-server authenticator and registry
 * service. Host and Port are normalised and composed into an https Hostname, and each change
 * pushes that Hostname to the registry service. Changes to the certificate flag and refresh token
 * are forwarded to the authenticator through this object's own PropertyChanged event.
 * Authenticator events drive notifications, alarm cleanup, saving and the LifeTokenSource, which
 * is cancelled while authentication is Disabled. The order is: construct, then Init before using
 * LifeToken, then Cleanup.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using Xamarin.Forms;
using OxyPlot.Xamarin.Forms;

using SQLite;

using ElvaTo.Authenticator;
using ElvaTo.Core.RegistryService;

using Net.Shared;
using ElvaTo.Authentication.Interfaces;
using ElvaTo.Alarming.Inbox.Interfaces;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Garlatia.Models;

namespace ElvaTo.Models
{
	public class TaldaTec : INotifyPropertyChanged
	{
		public IAuthenticator Authenticator;
		public IRegistryService RegistryService;

		/// <summary>
		/// Feature key to status; see IsFeatureAccessible for how a status is read.
		/// </summary>
		private ConcurrentDictionary<string, string> Features = new ConcurrentDictionary<string, string>();

		private string _alias;
		private bool _ignoreCertificateErrors;
		private string _port;
		private string _host;
		private string _refreshToken;

		[PrimaryKey]
		public string Id
		{
			get;
			set;
		}
		/// <summary>
		/// Unlike Id, this is a fresh random value for every instance, Clone included, so it tells
		/// two objects with the same Id apart.
		/// </summary>
		[Ignore]
		public string uId
        {
			get;
			private set;
        } = Guid.NewGuid().ToString();

		public bool ReadOnly
		{
			get;
			set;
		}

		public string Alias
		{
			get { return _alias; }
			set
			{
				_alias = value;
				OnPropertyChanged("Alias");
			}
		}

		public bool IgnoreCertificateErrors
		{
			get { return _ignoreCertificateErrors; }
			set
			{
				_ignoreCertificateErrors = value;
				OnPropertyChanged("IgnoreCertificateErrors");
			}
		}

		public bool IgnoreNotifications
		{
			get;
			set;
		}

		public string Port
		{
			get { return _port; }
			set
			{
				_port = value;
				// Sends the new Hostname to the registry service, so RegistryService must already
				// exist whenever Port is set.
				UpdateRegistryService();
				// Hostname is raised too, because it is built from Port.
				OnPropertyChanged("Port", "Hostname");
			}
		}

		public string Protocol
		{
			get { return "https://"; }
		}

		public string Hostname
		{
			get { return Protocol + Host + ":" + Port; }
		}

		public string Host
		{
			get { return _host; }
			set {
				value = value?.Trim();
				if (value != null)
				{
					if (value.ToLower().StartsWith("http://"))
					{
						value = value.Substring("http://".Length);
					}
					if (value.ToLower().StartsWith("https://"))
					{
						value = value.Substring("https://".Length);
					}
				}
				_host = value;
				UpdateRegistryService();
				OnPropertyChanged("Host", "Hostname");
			}
		}

		[Ignore]
		public bool IsActive
		{
			// Null-conditional, so with no Authenticator this is false rather than throwing.
			get { return Authenticator?.State == AuthenticationState.Working || Authenticator?.State == AuthenticationState.AccessTokenExpired; }
		}

		public string RefreshToken
		{
			get { return _refreshToken; }
			set
			{
				_refreshToken = value;
				OnPropertyChanged("RefreshToken");
			}
		}

		public string Username
		{
			get;
			set;
		}

		public DateTime Expiration
		{
			get;
			set;
		}

		[Ignore]
		public bool IsTemporary
		{
			get;
			set;
		}

		[Ignore]
		public AuthenticationState State
		{
			get { return Authenticator.State; }
		}

		[Ignore]
		public CancellationTokenSource LifeTokenSource
		{
			get;
			private set;
		}

		[Ignore]
		public CancellationToken LifeToken
		{
			// With no source, as after Cleanup, this gives default(CancellationToken), which can
			// never be cancelled.
			get { return LifeTokenSource?.Token ?? default(CancellationToken); }
		}

		[Ignore]
		public WebServices.RealtimeAlarm.Models.AlarmRequestParameters AlarmFilter
		{
			get;
			set;
		}

		[Ignore]
		public WebServices.RealtimeAlarm.Models.AlarmRequestParameters AlarmNotificationFilter
		{
			get;
			set;
		}

		[Ignore]
		public bool AllowBackgroundAlarmingService
		{
			get { return AlarmNotificationFilter?.NotificationsEnabled ?? false; }
		}

		[Ignore]
		public bool AllowBackgroundMessagingService
		{
			get { return true; }
		}

		[Ignore]
		public bool AllowBackgroundTrackingService
		{
			get { return GeoLocationsConfigurationModel.BackgroundTracking(Hostname); }
		}

		public event EventHandler SaveRequested;
		public event EventHandler RemoveRequested;

		public TaldaTec(TaldaTecModel model)
			:this(model.Id)
		{
			// Set again after the chained constructor, which already used model.Id.
			Id = model.Id;
			ReadOnly = model.ReadOnly;
			Alias = model.Alias;
			Host = model.Host;
			IgnoreCertificateErrors = model.IgnoreCertificateErrors;
			Port = model.Port.ToString();
			Username = model.Username;
		}

		public TaldaTec()
			: this(Guid.NewGuid().ToString())
		{
		}

		private TaldaTec(string id)
		{
			// Must come before Port is set below, because the Port setter calls
			// RegistryService.Update.
			RegistryService = new RegistryService();
			Id = id;
			Port = "443";
			// Built while RefreshToken is still null and IgnoreCertificateErrors is false; later
			// values reach it only through the PropertyChanged handler attached at the end.
			Authenticator = new Authenticator.Authenticator(Id, RefreshToken, IgnoreCertificateErrors, IgnoreNotifications, RegistryService);
			Authenticator.AuthError += (string serverId, string message) =>
			{
				Messager.LogInfo("[Authenticator]", "Sending auth notification for server: " + Id);
				Kernel.Get<IAuthNotificationClient>(false)?.SendNotification(Alias, Id, message);
			};
			Authenticator.LoggedOut += (sender, args) =>
			{
				Kernel.Get<IAlarmNotificationClient>(false)?.ClearNotifications(Id);
				Kernel.Get<IAlarmingStorage>(true).DeleteAlarms(Id).SilentRun();
			};
			Authenticator.RefreshTokenUpdated += (sender, s) =>
			{
				RefreshToken = s;
				// Stores the new token, then asks listeners to persist this server.
				SaveRequested?.Invoke(this, EventArgs.Empty);
			};
			Authenticator.Working.PropertyChanged += (a, b) =>
			{
				if (State != AuthenticationState.Disabled)
				{
					// Leaving Disabled replaces a null or cancelled source with a new one; a live
					// source is kept.
					if ((LifeTokenSource == null) || LifeTokenSource.IsCancellationRequested)
					{
						LifeTokenSource?.Dispose();
						LifeTokenSource = new CancellationTokenSource();
					}
				}
				else
				{
					// Disabled cancels the current token, so work bound to LifeToken stops.
					LifeTokenSource?.Cancel();
				}
				Messager.LogInfo("[SERVER]", $"Server {Hostname} state changed: {State}. Token={LifeTokenSource?.IsCancellationRequested}");
			};

			PropertyChanged += (sender, args) =>
			{
				// Forwards these two settings to the authenticator's properties. Notifications are
				// posted to the main thread, so the forwarding runs later than the setter.
				if (args.PropertyName.Equals("IgnoreCertificateErrors"))
				{
					Authenticator.IgnoreCertificateErrors.Value = IgnoreCertificateErrors;
				}
				if (args.PropertyName.Equals("RefreshToken"))
				{
					Authenticator.RefreshToken.Value = RefreshToken;
				}
			};
		}

		public void Init()
		{
			// A new source is made without disposing any earlier one; if the state is already
			// Disabled it is cancelled at once.
			LifeTokenSource = new CancellationTokenSource();

			if (State == AuthenticationState.Disabled)
				LifeTokenSource.Cancel();

			Messager.LogInfo("[SERVER]", $"Server {Hostname} init called: {State}. Token={LifeTokenSource?.IsCancellationRequested}");
		}

		public void Cleanup()
		{
			// After this, LifeToken returns the default token until Init or a state change makes a
			// new source.
			LifeTokenSource?.Dispose();
			LifeTokenSource = null;
			Messager.LogInfo("[SERVER]", $"Server {Hostname} cleanup called: {State}. Token=null");
		}

		public void Remove()
		{
			Messager.LogInfo("[SERVER]", $"Server '{Hostname}' remove requested");
			RemoveRequested?.Invoke(this, EventArgs.Empty);
		}

		public void Disable()
		{
			// The RefreshToken notification also clears the authenticator's token through the
			// PropertyChanged handler.
			RefreshToken = null;
			Messager.LogInfo("[SERVER]", $"Server '{Hostname}' disabled");
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Takes the handler once and posts one main-thread callback that raises each name in
		/// order, e.g. "Port" then "Hostname". The constructor's own subscription means a handler
		/// is always present.
		/// </summary>
		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			{
				var handler = PropertyChanged;
				if (handler != null)
				{
					AsyncHelper.PostInMainThread(() => {
						foreach (var propertyName in propertyNames)
							handler(this, new PropertyChangedEventArgs(propertyName));
					});
				}
			}
		}

		/// <summary>
		/// Identity is Id alone, so a clone with the same Id compares equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as TaldaTec;
			return other != null && other.Id == Id;
		}

		public override int GetHashCode()
		{
			if (string.IsNullOrEmpty(Id))
			{
				return 0;
			}
			return Id.GetHashCode();

		}

		public TaldaTec Clone()
		{
			// The private constructor gives the copy its own Authenticator and RegistryService.
			// Event subscribers, ReadOnly, IgnoreNotifications and the alarm filters are not
			// carried over.
			return new TaldaTec(Id)
			{
				RefreshToken = RefreshToken,
				Id = Id,
				Alias = Alias,
				IgnoreCertificateErrors = IgnoreCertificateErrors,
				Host = Host,
				Port = Port,
				Expiration = Expiration,
				IsTemporary = IsTemporary,
				Username = Username
			};
		}

		public bool IsFeatureAccessible(string featureKey)
        {
			// A feature is allowed when it has no entry or its status is null or empty.
			// SetFeatureStatus("x", "") allows it, and any non-empty status blocks it.
			return !Features.TryGetValue(featureKey, out var status) || string.IsNullOrEmpty(status);
        }

		public void SetFeatureStatus(string featureKey, string status)
        {
			Features[featureKey] = status;
        }

		private void UpdateRegistryService()
        {
			RegistryService.Update(Hostname);
		}
	}
}

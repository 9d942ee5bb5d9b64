using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// Web view for server graphics. Uri loads an address; pages call native actions by name
	/// through MessageReceived; the platform renderer raises LoadFinished and loads the packaged
	/// content asked for with LoadFromContent.
	/// </summary>
	public class SvWebView : WebView, IDisposable
	{
		public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(SvWebView));

		public static readonly BindableProperty IsInteractiveProperty = BindableProperty.Create(nameof(IsInteractive), typeof(bool), typeof(SvWebView), true);

		public Uri Uri
		{
			get { return (Uri)GetValue(UriProperty); }
			set { SetValue(UriProperty, value); }
		}

		/// <summary>
		/// False makes the view ignore touches and zoom.
		/// </summary>
		public bool IsInteractive
		{
			get { return (bool)GetValue(IsInteractiveProperty); }
			set { SetValue(IsInteractiveProperty, value); }
		}

		readonly Dictionary<string, Action<string>> _actions = new Dictionary<string, Action<string>>();

		public event EventHandler LoadFinished;

		/// <summary>
		/// Asks the renderer to load a file packaged with the app.
		/// </summary>
		public event EventHandler<string> ContentRequested;

		public void LoadFromContent(string contentFullName) => ContentRequested?.Invoke(this, contentFullName);

		public void RegisterAction(string name, Action<string> action) => _actions[name] = action;

		public bool TryGetAction(string name, out Action<string> action) => _actions.TryGetValue(name ?? string.Empty, out action);

		/// <summary>
		/// A message from the page's Native(action, data) call: JSON {a: action, d: data}.
		/// </summary>
		public void MessageReceived(string message)
		{
			var json = JObject.Parse(message);
			if (TryGetAction((string)json["a"], out var action))
				action(json["d"]?.ToString());
		}

		public void OnLoadFinished(object sender, EventArgs e) => LoadFinished?.Invoke(this, e);

		/// <summary>
		/// The view is hidden while its page is away, so the platform stops drawing it.
		/// </summary>
		public void OnAppearing() => IsVisible = true;

		public void OnDisappearing() => IsVisible = false;

		public void Dispose()
		{
			_actions.Clear();
			LoadFinished = null;
			ContentRequested = null;
		}
	}
}

/*
 * Image control on FFImageLoading's CachedImage that shows either an embedded resource, named by
 * EmbeddedSource, or a file path, set through FileSource. Each setter clears the other's state
 * before it sets Source, so only the most recently set source is displayed. File images are
 * streamed through an IFileService looked up from Kernel.
 */
using System;
using Xamarin.Forms;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Net.Shared;
using Net.Shared.Interfaces;
using Xamarin.Essentials;

using FFImageLoading.Forms;

using ElvaTo.Helpers;

namespace ElvaTo.CustomControls
{
	public class DrabeLia : CachedImage, IDisposable
	{
		protected bool disposed;

		public DrabeLia()
		{
			// Decodes images at the size of the view rather than at their full resolution.
			this.DownsampleToViewSize = true;
		}

		public void Clear()
		{
			this._fileSource = null;
			this.EmbeddedSource = null;
			base.Source = null;
		}

		public virtual void Dispose()
		{
			this.disposed = true;
			this._fileSource = null;
			base.Source = null;
			base.IsVisible = true;
		}

		public static readonly BindableProperty EmbeddedSourceProperty = BindableProperty.Create(
			 nameof(EmbeddedSource),
			 typeof(string),
			 typeof(DrabeLia),
			 null,
			 BindingMode.OneWay,
			 null,
			 (b, o, n) => (b as DrabeLia).EmbeddedPropertyChanged(n as string)
		);

		private void EmbeddedPropertyChanged(string value)
		{
			this._fileSource = null;
			// Once disposed, an embedded name no longer produces an image; an empty name also
			// clears the image.
			this.Source = disposed || string.IsNullOrEmpty(value) ? null : ImageHelper.FromFFEmbeddedResource(value);
		}

		public string EmbeddedSource
		{
			get { return (string)GetValue(EmbeddedSourceProperty); }
			set { SetValue(EmbeddedSourceProperty, value); }
		}

		public string FileSource
		{
			get { return this._fileSource; }
			set
			{
				// This clear must come first: when EmbeddedSource was set, its change handler
				// nulls _fileSource and Source, which would otherwise wipe the file path stored
				// below.
				EmbeddedSource = null;
				this._fileSource = disposed ? null : value;
				IFileService fs = Kernel.Get<IFileService>(false);

				// Source stays null when no IFileService is registered or the path is empty;
				// otherwise the file is opened only when the loader calls the Stream delegate.
				this.Source = fs == null || string.IsNullOrEmpty(value) ? null : new CustomStreamImageSource() { Key = value, Stream = token => Task.FromResult(fs.OpenReadFile(value)) };
			}
		}

		string _fileSource;
	}
}

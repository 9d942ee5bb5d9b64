using System;
using System.Threading.Tasks;
using ElvaTo.Messaging.Helpers;
using Messaging.Shared.Models;
using Net.Shared.Helpers;
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
	/// <summary>
	/// Row showing a file's name; a tap picks another file and reports it by ValueChanged.
	/// </summary>
	public class SvFileCell : SettingsCell
	{
		readonly Label _label = new Label { HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.MiddleTruncation };
		readonly Func<Task<MediaFile>> _pick;
		MediaFile _value;

		public SvFileCell() : this(null)
		{
		}

		/// <summary>
		/// pick chooses the file; when null, a photo, video or document is picked by Type.
		/// </summary>
		public SvFileCell(Func<Task<MediaFile>> pick)
		{
			_pick = pick;
			_label.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "Black01");
		}

		public MediaTypes Type { get; set; }

		public MediaFile Value { get => _value; set { _value = value; _label.Text = value?.FileName; } }

		public event Action<MediaFile> ValueChanged;

		protected override View CreateView() => _label;

		protected override async void OnTapped()
		{
			if (!IsEnabled)
				return;
			try
			{
				var file = await (_pick?.Invoke() ?? (Type == MediaTypes.Photo ? MediaHelper.PickPhotoAsync() : Type == MediaTypes.Video ? MediaHelper.PickVideoAsync() : MediaHelper.PickDocumentAsync()));
				if (file == null)
					return;
				Value = file;
				ValueChanged?.Invoke(file);
			}
			catch (Exception ex)
			{
				Messager.Error(ex);
			}
		}
	}
}

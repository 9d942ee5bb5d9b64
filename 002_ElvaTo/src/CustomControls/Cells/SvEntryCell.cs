/*
 * Settings row around an entry whose text is two-way bound to Text. Completion and loss of focus
 * both call Report, which passes the text on only when it differs from the last one reported, so
 * each change is reported once.
 */
using System;
using Xamarin.Forms;

namespace ElvaTo.CustomControls.Cells
{
	/// <summary>
	/// Settings row with a text entry. TextCompleted reports the text when the entry is completed
	/// or loses focus with a text not reported yet.
	/// </summary>
	public class SvEntryCell : SettingsCell
	{
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SvEntryCell), null, BindingMode.TwoWay);

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		protected Entry Entry { get; private set; }

		/// <summary>
		/// Forwards to Entry, as do MaxLength and Keyboard, so all three work only after CreateView
		/// has set Entry.
		/// </summary>
		public string Placeholder { get => Entry.Placeholder; set => Entry.Placeholder = value; }

		public int MaxLength { get => Entry.MaxLength; set => Entry.MaxLength = value; }

		public Keyboard Keyboard { get => Entry.Keyboard; set => Entry.Keyboard = value; }

		public event Action<string> TextCompleted;

		string _reported;

		protected override View CreateView()
		{
			Entry = new SvEntry { AutomationId = "SvEntry" };
			Entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
			Entry.Completed += (s, e) => Report();
			Entry.Unfocused += (s, e) => Report();
			return Entry;
		}

		void Report()
		{
			// Completing the entry and then losing focus both call Report; the second call returns
			// here.
			if (_reported == Text)
				return;
			OnTextCompleted(Text);
			// This is recorded after OnTextCompleted, so a text that an override rewrites (such as
			// a formatted number) counts as reported.
			_reported = Text;
		}

		protected virtual void OnTextCompleted(string text) => TextCompleted?.Invoke(text);
	}
}

using ElvaTo.Helpers;
using Net.Shared.Property;
using Xamarin.Forms;

namespace ElvaTo.CustomControls
{
	/// <summary>
	/// RootPage holding text entries: IsKeyboardOpened is true while one of its entries has the
	/// focus (the soft keyboard is up), and leaving the page unfocuses it, which closes the
	/// keyboard.
	/// </summary>
	public class KeyboardPage : RootPage
	{
		public ValueProperty<bool> IsKeyboardOpened { get; } = new ValueProperty<bool>(false);

		public KeyboardPage()
		{
			DescendantAdded += (s, e) =>
			{
				if (e.Element is InputView input)
				{
					input.Focused += Input_FocusChanged;
					input.Unfocused += Input_FocusChanged;
				}
			};
		}

		void Input_FocusChanged(object sender, FocusEventArgs e) => IsKeyboardOpened.Value = e.IsFocused;

		protected override void OnDisappearing()
		{
			foreach (var input in this.GetChildren<InputView>())
				if (input.IsFocused)
					input.Unfocus();
			base.OnDisappearing();
		}
	}
}

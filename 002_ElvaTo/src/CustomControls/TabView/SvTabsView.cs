/*
 * Stacks a tab bar and a page area, with the bar first when IsTabBarOnTop is set. The bar is a
 * grid holding a border line, the tabs in the middle star row and a slider row, and the page shows
 * the selected tab's TabView. Every bindable property routes to Refresh, while the Tabs setter
 * rebuilds columns and tap handlers and then refreshes. A tap sets SelectedTabIndex before running
 * TabSelectedCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElvaTo.CustomControls.TabView
{
	/// <summary>
	/// Bar of tabs (with a border line and a slider under the selected tab) and the selected tab's
	/// TabView. A tap on a tab selects it and runs TabSelectedCommand with the tab.
	/// </summary>
	public class SvTabsView : ContentView, IDisposable
	{
		public static readonly BindableProperty BorderColorProperty = Create(nameof(BorderColor), typeof(Color), Color.Gray);
		public static readonly BindableProperty SliderColorProperty = Create(nameof(SliderColor), typeof(Color), Color.Accent);
		public static readonly BindableProperty IsBorderOnBottomProperty = Create(nameof(IsBorderOnBottom), typeof(bool), true);
		public static readonly BindableProperty IsBorderVisibleProperty = Create(nameof(IsBorderVisible), typeof(bool), true);
		public static readonly BindableProperty IsSliderVisibleProperty = Create(nameof(IsSliderVisible), typeof(bool), true);
		public static readonly BindableProperty IsTabBarOnTopProperty = Create(nameof(IsTabBarOnTop), typeof(bool), true);
		/// <summary>
		/// The index is not clamped on set; an out-of-range value hides the slider and leaves the
		/// page empty.
		/// </summary>
		public static readonly BindableProperty SelectedTabIndexProperty = Create(nameof(SelectedTabIndex), typeof(int), 0);

		static BindableProperty Create(string name, Type type, object value) =>
			BindableProperty.Create(name, type, typeof(SvTabsView), value, propertyChanged: (b, o, n) => ((SvTabsView)b).Refresh());

		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
		public Color SliderColor { get => (Color)GetValue(SliderColorProperty); set => SetValue(SliderColorProperty, value); }
		public bool IsBorderOnBottom { get => (bool)GetValue(IsBorderOnBottomProperty); set => SetValue(IsBorderOnBottomProperty, value); }
		public bool IsBorderVisible { get => (bool)GetValue(IsBorderVisibleProperty); set => SetValue(IsBorderVisibleProperty, value); }
		public bool IsSliderVisible { get => (bool)GetValue(IsSliderVisibleProperty); set => SetValue(IsSliderVisibleProperty, value); }
		public bool IsTabBarOnTop { get => (bool)GetValue(IsTabBarOnTopProperty); set => SetValue(IsTabBarOnTopProperty, value); }
		public int SelectedTabIndex { get => (int)GetValue(SelectedTabIndexProperty); set => SetValue(SelectedTabIndexProperty, value); }

		public ICommand TabSelectedCommand { get; set; }

		readonly Grid _bar = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
		readonly BoxView _border = new BoxView { HeightRequest = 1 };
		readonly BoxView _slider = new BoxView { HeightRequest = 3 };
		readonly ContentView _page = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
		readonly StackLayout _root = new StackLayout { Spacing = 0 };
		IList<SvTab> _tabs = new List<SvTab>();

		public SvTabsView()
		{
			// Row 0 holds the border when it is on top, row 1 the tabs, and row 2 the slider and a
			// bottom border.
			_bar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			_bar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			_bar.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			Content = _root;
			// Property callbacks do not fire for default values, so this call applies them once.
			Refresh();
		}

		public IList<SvTab> Tabs
		{
			get => _tabs;
			set
			{
				// Null becomes an empty list, which is how Dispose clears the bar.
				_tabs = value ?? new List<SvTab>();
				// Clearing also removes the border and slider, so they are added back after the
				// tabs.
				_bar.Children.Clear();
				_bar.ColumnDefinitions.Clear();
				for (var i = 0; i < _tabs.Count; i++)
				{
					var tab = _tabs[i];
					_bar.ColumnDefinitions.Add(new ColumnDefinition());
					_bar.Children.Add(tab, i, 1);
					// Old recognizers are dropped so that a tab passed in again does not gain a
					// second handler.
					tab.GestureRecognizers.Clear();
					var tap = new TapGestureRecognizer();
					tap.Tapped += (s, e) =>
					{
						// The index is looked up at tap time; a tab no longer in the list gives
						// -1, which Refresh treats as no selection.
						SelectedTabIndex = _tabs.IndexOf(tab);
						TabSelectedCommand?.Execute(tab);
					};
					tab.GestureRecognizers.Add(tap);
				}
				_bar.Children.Add(_border, 0, 0);
				_bar.Children.Add(_slider, 0, 2);
				Refresh();
			}
		}

		void Refresh()
		{
			if (_tabs == null)
				return;
			_root.Children.Clear();
			_root.Children.Add(IsTabBarOnTop ? _bar : _page);
			_root.Children.Add(IsTabBarOnTop ? _page : _bar);
			Grid.SetRow(_border, IsBorderOnBottom ? 2 : 0);
			// The span is at least one column, so an empty bar still gets a valid span.
			Grid.SetColumnSpan(_border, Math.Max(1, _tabs.Count));
			_border.Color = BorderColor;
			_border.IsVisible = IsBorderVisible;
			_slider.Color = SliderColor;
			var index = SelectedTabIndex;
			_slider.IsVisible = IsSliderVisible && index >= 0 && index < _tabs.Count;
			// With index -1 the slider would need a negative column, so the column is clamped to 0
			// while the slider stays hidden.
			Grid.SetColumn(_slider, Math.Max(0, index));
			for (var i = 0; i < _tabs.Count; i++)
				_tabs[i].IsSelected = i == index;
			// ElementAtOrDefault returns null outside the list, leaving the page empty.
			_page.Content = _tabs.ElementAtOrDefault(index)?.TabView;
		}

		public void Dispose()
		{
			TabSelectedCommand = null;
			Tabs = null;
		}
	}
}

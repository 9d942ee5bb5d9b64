/*
 * Builds the list-cell templates for loading earlier or later messages: each template makes a
 * button cell wired to its load handler, with text colour bound to the page's chat colour.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.DeviceInfo;
using Plugin.Connectivity;
using ElvaTo.Core;
using ElvaTo.Interfaces;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Lists;
using ElvaTo.Resources;

namespace ElvaTo.Messaging.Pages
{
	public partial class MessagesListView : ContentView, IDisappearable, IDisposable
	{
		private DataTemplate CreatePrevMessagesTemplate()
		{
			// The factory runs for every cell the list creates, so each cell gets its own button
			// and handler subscription.
			return new DataTemplate( () => CreateLoadMessagesCell( AppResources.ButtonPrevMessages, LoadPrevMessages_Execute ) );
		}

		private DataTemplate CreateNextMessagesTemplate()
		{
			return new DataTemplate( () => CreateLoadMessagesCell( AppResources.ButtonNextMessages, LoadNextMessages_Execute ) );
		}

		private ViewCell CreateLoadMessagesCell( string text, EventHandler clicked )
		{
			var button = new Button
			{
				Text = text,
				Margin = new Thickness( 20 )
			};
			button.Clicked += clicked;
			// The explicit Page source ignores the cell's binding context.
			button.SetBinding( Button.TextColorProperty, new Binding( "ChatColor.Value", source: Page ) );
			// Being dynamic, the background follows later changes to the "Pearl09" resource.
			button.SetDynamicResource( VisualElement.BackgroundColorProperty, "Pearl09" );

			return new ViewCell { View = button };
		}
	}
}

/*
 * Builds the chat screen in code. Nine data templates are registered in Resources and handed to a
 * MessageCellTemplateSelector, then a grid holds the message list, an empty-state label, the input
 * row, a recording overlay and a scroll-down button. Bindings given source: this read this view's
 * own properties; the others resolve against the BindingContext.
 */
using System;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Lists;
using ElvaTo.Interfaces;
using ElvaTo.Messaging.Views;
using ElvaTo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ImageButton = ElvaTo.CustomControls.ImageButton;

namespace ElvaTo.Messaging.Pages
{
	public partial class MessagesListView : ContentView, IDisappearable, IDisposable
	{
		/// <summary>
		/// Builds the chat layout in code: templates first, since the selector and list reference
		/// them by instance.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ResourceDictionary();
			var root = new Grid();

			Page = this;
			Resources = resources;

			var textMessageCellTemplate = new DataTemplate();
			((IDataTemplate)textMessageCellTemplate).LoadTemplate = new TextMessageCellTemplateLoader
			{
				parentValues = new object[] { textMessageCellTemplate, resources, this },
				root = this
			}.LoadDataTemplate;
			resources.Add("TextMessageCellTemplate", textMessageCellTemplate);

			var audioMessageCellTemplate = new DataTemplate();
			((IDataTemplate)audioMessageCellTemplate).LoadTemplate = new AudioMessageCellTemplateLoader
			{
				parentValues = new object[] { audioMessageCellTemplate, resources, this },
				root = this
			}.LoadDataTemplate;
			resources.Add("AudioMessageCellTemplate", audioMessageCellTemplate);

			var photoMessageCellTemplate = new DataTemplate();
			((IDataTemplate)photoMessageCellTemplate).LoadTemplate = new PhotoMessageCellTemplateLoader
			{
				parentValues = new object[] { photoMessageCellTemplate, resources, this },
				root = this
			}.LoadDataTemplate;
			resources.Add("PhotoMessageCellTemplate", photoMessageCellTemplate);

			var videoMessageCellTemplate = new DataTemplate();
			((IDataTemplate)videoMessageCellTemplate).LoadTemplate = new VideoMessageCellTemplateLoader
			{
				parentValues = new object[] { videoMessageCellTemplate, resources, this },
				root = this
			}.LoadDataTemplate;
			resources.Add("VideoMessageCellTemplate", videoMessageCellTemplate);

			var attachmentMessageCellTemplate = new DataTemplate();
			((IDataTemplate)attachmentMessageCellTemplate).LoadTemplate = new AttachmentMessageCellTemplateLoader
			{
				parentValues = new object[] { attachmentMessageCellTemplate, resources, this },
				root = this
			}.LoadDataTemplate;
			resources.Add("AttachmentMessageCellTemplate", attachmentMessageCellTemplate);

			var loadPrevTemplate = new DataTemplate();
			((IDataTemplate)loadPrevTemplate).LoadTemplate = new LoadPrevTemplateLoader
			{
				parentValues = new object[] { loadPrevTemplate, resources, this },
				root = this
			}.LoadDataTemplate;
			resources.Add("LoadPrevTemplate", loadPrevTemplate);

			var loadNextTemplate = new DataTemplate();
			((IDataTemplate)loadNextTemplate).LoadTemplate = new LoadNextTemplateLoader
			{
				parentValues = new object[] { loadNextTemplate, resources, this },
				root = this
			}.LoadDataTemplate;
			resources.Add("LoadNextTemplate", loadNextTemplate);

			var noMoreFilterLoadingTemplatePrev = new DataTemplate();
			((IDataTemplate)noMoreFilterLoadingTemplatePrev).LoadTemplate = new NoMoreFilterLoadingTemplatePrevLoader
			{
				parentValues = new object[] { noMoreFilterLoadingTemplatePrev, resources, this },
				root = this
			}.LoadDataTemplate;
			resources.Add("NoMoreFilterLoadingTemplatePrev", noMoreFilterLoadingTemplatePrev);

			var noMoreFilterLoadingTemplateNext = new DataTemplate();
			((IDataTemplate)noMoreFilterLoadingTemplateNext).LoadTemplate = new NoMoreFilterLoadingTemplateNextLoader
			{
				parentValues = new object[] { noMoreFilterLoadingTemplateNext, resources, this },
				root = this
			}.LoadDataTemplate;
			resources.Add("NoMoreFilterLoadingTemplateNext", noMoreFilterLoadingTemplateNext);

			var messageTemplateSelector = new MessageCellTemplateSelector
			{
				TextMessageTemplate = textMessageCellTemplate,
				AudioMessageTemplate = audioMessageCellTemplate,
				PhotoMessageTemplate = photoMessageCellTemplate,
				VideoMessageTemplate = videoMessageCellTemplate,
				AttachmentMessageTemplate = attachmentMessageCellTemplate,
				LoadPrevTemplate = loadPrevTemplate,
				LoadNextTemplate = loadNextTemplate,
				NoMoreFilterLoadingTemplatePrev = noMoreFilterLoadingTemplatePrev,
				NoMoreFilterLoadingTemplateNext = noMoreFilterLoadingTemplateNext
			};
			resources.Add("MessageTemplateSelector", messageTemplateSelector);
			Resources = resources;

			root.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoaded.Value", source: this));
			root.RowDefinitions.Add(new RowDefinition());
			root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			root.ColumnDefinitions.Add(new ColumnDefinition());
			root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var messagesListView = new RecycleListView();
			Grid.SetRow(messagesListView, 0);
			Grid.SetColumn(messagesListView, 0);
			Grid.SetColumnSpan(messagesListView, 3);
			messagesListView.SetDynamicResource(VisualElement.BackgroundColorProperty, "Pearl09");
			messagesListView.HasUnevenRows = true;
			messagesListView.SeparatorVisibility = SeparatorVisibility.None;
			messagesListView.ItemTemplate = messageTemplateSelector;
			root.Children.Add(messagesListView);

			var noItemsLabel = new Label();
			noItemsLabel.Text = AppResources.LabelEmptyFilter;
			noItemsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasNoMessages.Value"));
			Grid.SetColumn(noItemsLabel, 0);
			Grid.SetColumnSpan(noItemsLabel, 3);
			Grid.SetRow(noItemsLabel, 0);
			noItemsLabel.VerticalOptions = LayoutOptions.Start;
			noItemsLabel.FontSize = Device.GetNamedSize(NamedSize.Large, noItemsLabel);
			noItemsLabel.HorizontalTextAlignment = TextAlignment.Center;
			root.Children.Add(noItemsLabel);

			var attachButton = new ImageButton();
			attachButton.SetDynamicResource(ThemedIcon.ForegroundProperty, "Black01");
			attachButton.SetBinding(ImageButton.PressedColorProperty, new Binding("ChatColor.Value", source: this));
			attachButton.WidthRequest = 64d;
			attachButton.HeightRequest = 32d;
			Grid.SetRow(attachButton, 1);
			Grid.SetColumn(attachButton, 0);
			attachButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanAttachFiles.Value"));
			attachButton.SetBinding(ImageButton.CommandProperty, new Binding("AttachFilesCommand", source: this));
			attachButton.SetValue(ThemedIcon.SourceProperty, "attachment.png");
			attachButton.HorizontalOptions = LayoutOptions.Center;
			attachButton.VerticalOptions = LayoutOptions.Center;
			root.Children.Add(attachButton);

			var messagingDataEntry = new MessagingEntry();
			Grid.SetRow(messagingDataEntry, 1);
			messagingDataEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanWriteText.Value"));
			messagingDataEntry.SetBinding(Entry.TextProperty, new Binding("Text.Value", BindingMode.TwoWay));
			Grid.SetColumn(messagingDataEntry, 1);
			messagingDataEntry.Placeholder = AppResources.LabelEntryPlaceholder;
			messagingDataEntry.SetBinding(MessagingEntry.CommandProperty, new Binding("SendCommand"));
			root.Children.Add(messagingDataEntry);

			var attachmentBox = new ContentView();
			attachmentBox.IsVisible = false;
			attachmentBox.Margin = new Thickness(0, 0, 0, 8);
			Grid.SetColumn(attachmentBox, 1);
			Grid.SetRow(attachmentBox, 1);
			root.Children.Add(attachmentBox);

			var recordMicro = new ImageButton();
			recordMicro.SetDynamicResource(ThemedIcon.ForegroundProperty, "Black01");
			recordMicro.SetBinding(ImageButton.PressedColorProperty, new Binding("ChatColor.Value", source: this));
			recordMicro.WidthRequest = 64d;
			recordMicro.HeightRequest = 32d;
			Grid.SetRow(recordMicro, 1);
			Grid.SetColumn(recordMicro, 2);
			recordMicro.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanRecord.Value"));
			recordMicro.SetBinding(ImageButton.CommandProperty, new Binding("RecordCommand"));
			recordMicro.SetValue(ThemedIcon.SourceProperty, "microphone.png");
			recordMicro.HorizontalOptions = LayoutOptions.Center;
			recordMicro.VerticalOptions = LayoutOptions.Center;
			root.Children.Add(recordMicro);

			var cancelButton = new Button();
			cancelButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanCancel.Value"));
			Grid.SetRow(cancelButton, 1);
			cancelButton.HorizontalOptions = LayoutOptions.Start;
			cancelButton.VerticalOptions = LayoutOptions.End;
			cancelButton.WidthRequest = 100d;
			cancelButton.HeightRequest = 48d;
			Grid.SetColumn(cancelButton, 0);
			cancelButton.SetBinding(Button.CommandProperty, new Binding("CancelCommand"));
			cancelButton.Text = AppResources.ButtonCancel;
			root.Children.Add(cancelButton);

			var sendButton = new Button();
			sendButton.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ChatColor.Value", source: this));
			Grid.SetRow(sendButton, 1);
			sendButton.WidthRequest = 110d;
			sendButton.HeightRequest = 48d;
			sendButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanSend.Value"));
			sendButton.SetBinding(Button.CommandProperty, new Binding("SendCommand"));
			sendButton.HorizontalOptions = LayoutOptions.Center;
			sendButton.VerticalOptions = LayoutOptions.End;
			Grid.SetColumn(sendButton, 2);
			sendButton.Text = AppResources.ButtonSend;
			sendButton.TextColor = Color.White;
			root.Children.Add(sendButton);

			var recordingOverlay = new ContentView();
			Grid.SetRow(recordingOverlay, 0);
			Grid.SetRowSpan(recordingOverlay, 2);
			Grid.SetColumnSpan(recordingOverlay, 3);
			Grid.SetColumn(recordingOverlay, 0);
			recordingOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanStopRecord.Value"));
			recordingOverlay.VerticalOptions = LayoutOptions.Fill;
			recordingOverlay.HorizontalOptions = LayoutOptions.Fill;
			recordingOverlay.Padding = new Thickness(12);
			recordingOverlay.SetDynamicResource(VisualElement.BackgroundColorProperty, "LightGrey08");

			var recordingGrid = new Grid();
			recordingGrid.WidthRequest = 250d;
			recordingGrid.HeightRequest = 250d;
			recordingGrid.VerticalOptions = LayoutOptions.Center;
			recordingGrid.HorizontalOptions = LayoutOptions.Center;
			recordingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			recordingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			recordingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			recordingGrid.RowDefinitions.Add(new RowDefinition());

			var recordingTimeLabel = new Label();
			recordingTimeLabel.Text = AppResources.LabelRecordingNow;
			recordingTimeLabel.FontSize = 14d;
			recordingTimeLabel.HorizontalOptions = LayoutOptions.Center;
			Grid.SetRow(recordingTimeLabel, 0);
			recordingGrid.Children.Add(recordingTimeLabel);

			var recordingTime = new Label();
			recordingTime.SetBinding(Label.TextProperty, new Binding("RecordingTime.Value"));
			recordingTime.FontSize = 24d;
			Grid.SetRow(recordingTime, 2);
			recordingTime.HorizontalOptions = LayoutOptions.Center;
			recordingGrid.Children.Add(recordingTime);

			var stopButton = new Button();
			stopButton.HorizontalOptions = LayoutOptions.Fill;
			stopButton.VerticalOptions = LayoutOptions.Fill;
			Grid.SetRow(stopButton, 3);
			stopButton.TextColor = Color.White;
			stopButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Theme30");
			stopButton.SetBinding(Button.CommandProperty, new Binding("StopRecordCommand"));
			stopButton.Text = AppResources.ButtonStopRecord;
			recordingGrid.Children.Add(stopButton);

			recordingOverlay.Content = recordingGrid;
			root.Children.Add(recordingOverlay);

			var scrollDownBox = new ContentView();
			scrollDownBox.HorizontalOptions = LayoutOptions.Start;
			scrollDownBox.VerticalOptions = LayoutOptions.End;
			scrollDownBox.SetDynamicResource(VisualElement.BackgroundColorProperty, "Theme30");
			Grid.SetRow(scrollDownBox, 0);
			Grid.SetColumn(scrollDownBox, 0);
			Grid.SetColumnSpan(scrollDownBox, 3);
			scrollDownBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLastMessageNotVisible.Value", source: this));
			scrollDownBox.WidthRequest = 36d;
			scrollDownBox.HeightRequest = 30d;
			scrollDownBox.TranslationX = 10d;
			scrollDownBox.TranslationY = -10d;

			var scrollDownImageButton = new ImageButton();
			scrollDownImageButton.WidthRequest = 64d;
			scrollDownImageButton.HeightRequest = 32d;
			scrollDownImageButton.SetBinding(ImageButton.CommandProperty, new Binding("ScrollDownCommand", source: this));
			scrollDownImageButton.SetValue(ThemedIcon.ForegroundProperty, Color.White);
			scrollDownImageButton.SetValue(ThemedIcon.SourceProperty, "ArrowDown.png");
			scrollDownImageButton.SetBinding(ImageButton.PressedColorProperty, new Binding("ChatColor.Value", source: this));
			scrollDownBox.Content = scrollDownImageButton;
			root.Children.Add(scrollDownBox);

			messagesList = messagesListView;
			AttachmentBox = attachmentBox;
			scrollDownButton = scrollDownImageButton;

			Content = root;
		}

		/// <summary>
		/// Filled in by InitializeComponent; Page is this view itself.
		/// </summary>
		MessagesListView Page;
		RecycleListView messagesList;
		ContentView AttachmentBox;
		ImageButton scrollDownButton;

		/// <summary>
		/// Loads the cell of a list template from the template factories of this view.
		/// </summary>
		abstract class TemplateLoader
		{
			public object[] parentValues;
			public MessagesListView root;
			protected abstract DataTemplate Template { get; }
			/// <summary>
			/// Template is read again for every cell, so loaders that call a Create method build a
			/// new DataTemplate each time before CreateContent.
			/// </summary>
			public object LoadDataTemplate() => Template.CreateContent();
		}

		class TextMessageCellTemplateLoader : TemplateLoader { protected override DataTemplate Template => root.CreateTextMessageTemplate(); }
		class AudioMessageCellTemplateLoader : TemplateLoader { protected override DataTemplate Template => root.CreateAudioMessageTemplate(); }
		/// <summary>
		/// The photo, video, attachment and no-more loaders read properties of the view instead of
		/// calling a factory.
		/// </summary>
		class PhotoMessageCellTemplateLoader : TemplateLoader { protected override DataTemplate Template => root.PhotoMessageTemplate; }
		class VideoMessageCellTemplateLoader : TemplateLoader { protected override DataTemplate Template => root.VideoMessageTemplate; }
		class AttachmentMessageCellTemplateLoader : TemplateLoader { protected override DataTemplate Template => root.AttachmentMessageTemplate; }
		class LoadPrevTemplateLoader : TemplateLoader { protected override DataTemplate Template => root.CreatePrevMessagesTemplate(); }
		class LoadNextTemplateLoader : TemplateLoader { protected override DataTemplate Template => root.CreateNextMessagesTemplate(); }
		class NoMoreFilterLoadingTemplatePrevLoader : TemplateLoader { protected override DataTemplate Template => root.NoMorePreviousTemplate; }
		class NoMoreFilterLoadingTemplateNextLoader : TemplateLoader { protected override DataTemplate Template => root.NoMoreNextTemplate; }
	}
}

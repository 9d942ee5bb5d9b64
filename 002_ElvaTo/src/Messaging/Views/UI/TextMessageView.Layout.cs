/*
 * Builds the message view in code. A two-row grid holds a scrolling input panel, shown while
 * AnswerMessage is empty, and a loading and error panel over the same row otherwise. The timestamp
 * sits below. The fields keep the controls that the handlers wired here use.
 */
using System;
using SignaturePad.Forms;
using ElvaTo.Core.Converters;
using ElvaTo.CustomControls;
using ElvaTo.Interfaces;
using ElvaTo.Resources;
using ViewTypes = Messaging.Shared.Helpers.ViewTypes;

using ElvaTo.Messaging.Interfaces;
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI {
    public partial class TextMessageView : ContentView, IMessagingUIView, IDisposable, IDisappearable {

        /// <summary>
        /// Builds the view in code; only the input control whose ViewTypes value matches ViewType
        /// is visible, via OneTime bindings.
        /// </summary>
        private void InitializeComponent() {
            MessageView = this;

            Binding ViewTypeVisibility(ViewTypes viewType) =>
                new Binding("ViewType", BindingMode.OneTime, Converter.IsEqualToParamConverter, viewType, source: this);

            var contentGrid = new Grid();
            contentGrid.RowDefinitions.Add(new RowDefinition());
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var scrollView = new ScrollView { VerticalOptions = LayoutOptions.CenterAndExpand };

            var inputPanel = new StackLayout {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(inputPanel, 0);
            inputPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("AnswerMessage", converter: Converter.IsEmpty));

            imageView = new DrabeLia {
                Margin = new Thickness(40, 20, 40, 0),
                DownsampleToViewSize = true,
                WidthRequest = 256,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            imageView.SizeChanged += ImageView_SizeChanged;
            inputPanel.Children.Add(imageView);

            var messageLabel = new Label {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20)
            };
            messageLabel.SetBinding(Label.TextProperty, "Message.Text");
            messageLabel.SetDynamicResource(Label.TextColorProperty, "Black01");
            messageLabel.SetDynamicResource(VisualElement.StyleProperty, "Title7");
            messageLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Message.Text", converter: Converter.IsNotEmpty));
            inputPanel.Children.Add(messageLabel);

            entryText = new MessagingEntry {
                Margin = new Thickness(40, 0, 40, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Placeholder = AppResources.LabelEntryPlaceholder
            };
            entryText.SetBinding(VisualElement.IsVisibleProperty, ViewTypeVisibility(ViewTypes.TextInput));
            entryText.Completed += Entry_OnCompleted;
            entryText.SetDynamicResource(Entry.TextColorProperty, "Black01");
            inputPanel.Children.Add(entryText);

            var sliderGrid = new Grid {
                Margin = new Thickness(20, 0, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            sliderGrid.SetBinding(VisualElement.IsVisibleProperty, ViewTypeVisibility(ViewTypes.NumericInput));
            sliderGrid.RowDefinitions.Add(new RowDefinition());
            sliderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            sliderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            sliderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            sliderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            sliderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var decreaseBtn = new SvButton {
                Margin = new Thickness(0),
                Text = "-",
                CornerRadius = 0,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 60,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent
            };
            Grid.SetRow(decreaseBtn, 0);
            Grid.SetColumn(decreaseBtn, 0);
            decreaseBtn.SetDynamicResource(VisualElement.StyleProperty, "SvButtonLarge");
            decreaseBtn.SetDynamicResource(Button.TextColorProperty, "Black01");
            decreaseBtn.Clicked += Decrease_OnClicked;
            sliderGrid.Children.Add(decreaseBtn);

            ValueEntry = new SvEntry {
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Numeric,
                Placeholder = AppResources.LabelNoTextValue
            };
            Grid.SetRow(ValueEntry, 0);
            Grid.SetColumn(ValueEntry, 1);
            ValueEntry.TextChanged += ValueEntry_TextChanged;
            ValueEntry.Completed += ValueEntry_OnCompleted;
            ValueEntry.SetDynamicResource(VisualElement.StyleProperty, "Title7");
            ValueEntry.SetDynamicResource(Entry.TextColorProperty, "Black01");
            sliderGrid.Children.Add(ValueEntry);

            var increaseBtn = new SvButton {
                Margin = new Thickness(0),
                Text = "+",
                CornerRadius = 0,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 60,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent
            };
            Grid.SetRow(increaseBtn, 0);
            Grid.SetColumn(increaseBtn, 2);
            increaseBtn.SetDynamicResource(VisualElement.StyleProperty, "SvButtonLarge");
            increaseBtn.SetDynamicResource(Button.TextColorProperty, "Black01");
            increaseBtn.Clicked += Increase_OnClicked;
            sliderGrid.Children.Add(increaseBtn);

            svSlider = new SvSlider { Margin = new Thickness(0) };
            Grid.SetColumn(svSlider, 0);
            Grid.SetColumnSpan(svSlider, 3);
            Grid.SetRow(svSlider, 1);
            svSlider.ValueChanged += SvSlider_ValueChanged;
            sliderGrid.Children.Add(svSlider);

            minLabel = new Label {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(minLabel, 2);
            Grid.SetColumn(minLabel, 0);
            minLabel.SetDynamicResource(VisualElement.StyleProperty, "Title7");
            sliderGrid.Children.Add(minLabel);

            maxLabel = new Label {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(maxLabel, 2);
            Grid.SetColumn(maxLabel, 2);
            maxLabel.SetDynamicResource(VisualElement.StyleProperty, "Title7");
            sliderGrid.Children.Add(maxLabel);
            inputPanel.Children.Add(sliderGrid);

            var recordingGrid = new Grid { Margin = new Thickness(20, 0, 20, 0) };
            recordingGrid.SetBinding(VisualElement.IsVisibleProperty, ViewTypeVisibility(ViewTypes.AudioInput));

            var recordingPanel = new StackLayout {
                Padding = new Thickness(12),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            recordingPanel.SetBinding(BindableObject.BindingContextProperty, new Binding("Manager", source: this));
            recordingPanel.SetBinding(VisualElement.IsVisibleProperty, "CanStopRecord.Value");
            recordingPanel.SetDynamicResource(VisualElement.BackgroundColorProperty, "LightGrey08");

            var recordingText = new Label {
                Text = AppResources.LabelRecordingNow,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center
            };
            recordingPanel.Children.Add(recordingText);

            var recordingDuration = new Label {
                FontSize = 24,
                HorizontalOptions = LayoutOptions.Center
            };
            recordingDuration.SetBinding(Label.TextProperty, "RecordingTime.Value");
            recordingPanel.Children.Add(recordingDuration);

            var stopRecordBtn = new Button {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                TextColor = Color.White,
                Text = AppResources.ButtonStopRecord
            };
            stopRecordBtn.SetDynamicResource(VisualElement.BackgroundColorProperty, "Theme30");
            stopRecordBtn.SetBinding(Button.CommandProperty, "StopRecordCommand");
            recordingPanel.Children.Add(stopRecordBtn);
            recordingGrid.Children.Add(recordingPanel);
            inputPanel.Children.Add(recordingGrid);

            var signatureGrid = new Grid { Margin = new Thickness(20, 0, 20, 0) };
            signatureGrid.SetBinding(VisualElement.IsVisibleProperty, ViewTypeVisibility(ViewTypes.SignatureInput));
            signatureView = new SignaturePadView {
                HeightRequest = 256,
                StrokeWidth = 3f,
                StrokeColor = Color.Black,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ClearText = AppResources.ButtonClear,
                CaptionText = AppResources.LabelSignatureText
            };
            signatureGrid.Children.Add(signatureView);
            inputPanel.Children.Add(signatureGrid);

            var datePickerGrid = new Grid { Margin = new Thickness(20, 0, 20, 0) };
            datePickerGrid.SetBinding(VisualElement.IsVisibleProperty, ViewTypeVisibility(ViewTypes.DateInput));
            datePicker = new DatePicker {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Format = "D"
            };
            datePicker.DateSelected += DatePicker_DateSelected;
            datePickerGrid.Children.Add(datePicker);
            inputPanel.Children.Add(datePickerGrid);

            var timePickerGrid = new Grid { Margin = new Thickness(20, 0, 20, 0) };
            timePickerGrid.SetBinding(VisualElement.IsVisibleProperty, ViewTypeVisibility(ViewTypes.TimeInput));
            timePicker = new TimePicker {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Format = "t"
            };
            timePicker.PropertyChanged += timePicker_PropertyChanged;
            timePickerGrid.Children.Add(timePicker);
            inputPanel.Children.Add(timePickerGrid);

            var dateTimePickerGrid = new Grid { Margin = new Thickness(20, 0, 20, 0) };
            dateTimePickerGrid.SetBinding(VisualElement.IsVisibleProperty, ViewTypeVisibility(ViewTypes.DateTimeInput));
            dateTimePickerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dateTimePickerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dateTimePickerGrid.RowDefinitions.Add(new RowDefinition());
            datePicker2 = new DatePicker {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Format = "D"
            };
            Grid.SetRow(datePicker2, 0);
            datePicker2.DateSelected += DatePicker_DateSelected;
            dateTimePickerGrid.Children.Add(datePicker2);
            timePicker2 = new TimePicker {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Format = "t"
            };
            Grid.SetRow(timePicker2, 1);
            timePicker2.PropertyChanged += timePicker_PropertyChanged;
            dateTimePickerGrid.Children.Add(timePicker2);
            inputPanel.Children.Add(dateTimePickerGrid);

            var comboPickerGrid = new Grid { Margin = new Thickness(20, 0, 20, 0) };
            comboPickerGrid.SetBinding(VisualElement.IsVisibleProperty, ViewTypeVisibility(ViewTypes.Combo));
            comboPicker = new Picker {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            comboPickerGrid.Children.Add(comboPicker);
            inputPanel.Children.Add(comboPickerGrid);

            AutoResponseButtonsPanel = new StackLayout {
                Margin = new Thickness(40, 0, 40, 0),
                Orientation = StackOrientation.Vertical,
                Spacing = 8,
                HorizontalOptions = LayoutOptions.Fill
            };
            inputPanel.Children.Add(AutoResponseButtonsPanel);

            scrollView.Content = inputPanel;
            contentGrid.Children.Add(scrollView);

            var loadingPanel = new StackLayout {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(loadingPanel, 0);
            loadingPanel.SetBinding(BindableObject.BindingContextProperty, "AnswerMessage");
            loadingPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: Converter.IsNotEmpty));

            var loadingIndicator = new ActivityIndicator {
                IsRunning = true,
                WidthRequest = 48,
                HeightRequest = 48,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            loadingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "Theme30");
            loadingPanel.Children.Add(loadingIndicator);

            var textLoading = new Label {
                Text = AppResources.LabelLoading,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20)
            };
            textLoading.SetDynamicResource(Label.TextColorProperty, "Black01");
            loadingPanel.Children.Add(textLoading);

            var errorText = new Label {
                TextColor = Color.FromRgb(244, 67, 54),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20)
            };
            errorText.SetBinding(Label.TextProperty, "Error");
            errorText.SetDynamicResource(VisualElement.StyleProperty, "Title7");
            errorText.SetBinding(VisualElement.IsVisibleProperty, new Binding("Error", converter: Converter.IsNotEmpty));
            loadingPanel.Children.Add(errorText);
            contentGrid.Children.Add(loadingPanel);

            var textMessageDTG = new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.Center
            };
            textMessageDTG.SetBinding(Label.TextProperty, "LocalTime");
            textMessageDTG.SetDynamicResource(Label.TextColorProperty, "Graphite04");
            textMessageDTG.SetDynamicResource(VisualElement.StyleProperty, "Title4");
            Grid.SetRow(textMessageDTG, 1);
            contentGrid.Children.Add(textMessageDTG);

            Content = contentGrid;
        }

        /// <summary>
        /// Set to this at the start of InitializeComponent.
        /// </summary>
        TextMessageView MessageView;
        DrabeLia imageView;
        MessagingEntry entryText;
        SvEntry ValueEntry;
        SvSlider svSlider;
        Label minLabel, maxLabel;
        SignaturePadView signatureView;
        DatePicker datePicker, datePicker2;
        TimePicker timePicker, timePicker2;
        Picker comboPicker;
        StackLayout AutoResponseButtonsPanel;
    }
}

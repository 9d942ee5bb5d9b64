// The platform implementations that shared code reaches through DependencyService.Get<T>(),
// and the renderers and effects for the shared controls.
using Xamarin.Forms;
using ElvaTo.CustomControls;
using ElvaTo.Lib.Droid.Dependencies;
using ElvaTo.Lib.Droid.Dependencies.Accounts;
using ElvaTo.Lib.Droid.Effects;
using ElvaTo.Lib.Droid.Helpers;
using ElvaTo.Lib.Droid.Push;
using ElvaTo.Lib.Droid.Renderers;
using ElvaTo.Lib.Droid.Renderers.Gestures;

[assembly: Dependency(typeof(AppInitializer))]
[assembly: Dependency(typeof(FileService))]
[assembly: Dependency(typeof(NLogManager))]
[assembly: Dependency(typeof(WakeLocker))]
[assembly: Dependency(typeof(ModernHttpMessageHandlerFactory))]
[assembly: Dependency(typeof(SQLiteClient))]
[assembly: Dependency(typeof(AccountsPlatformService))]
[assembly: Dependency(typeof(AuthNotificationClient))]
[assembly: Dependency(typeof(AudioService))]
[assembly: Dependency(typeof(Localize))]
[assembly: Dependency(typeof(HashService))]
[assembly: Dependency(typeof(ManagedConfigurationProvider))]
[assembly: Dependency(typeof(AlarmNotificationClient))]
[assembly: Dependency(typeof(MessagingNotificationClient))]
[assembly: Dependency(typeof(AdapterManager))]
[assembly: Dependency(typeof(AssetService))]
[assembly: Dependency(typeof(ToastService))]
[assembly: Dependency(typeof(NetworkHelper))]
[assembly: Dependency(typeof(WiFiInfo))]
[assembly: Dependency(typeof(PushNotificationManager))]
[assembly: Dependency(typeof(FileUploader))]
[assembly: Dependency(typeof(MediaViewer))]
[assembly: Dependency(typeof(MemoryService))]

[assembly: ExportRenderer(typeof(SvEntry), typeof(SvEntryRenderer))]
[assembly: ExportRenderer(typeof(ElvaTo.Messaging.Views.SvSlider), typeof(SvSliderRenderer))]
[assembly: ExportRenderer(typeof(Picker), typeof(SvPickerRenderer))]
[assembly: ExportRenderer(typeof(Switch), typeof(SvSwitchRenderer))]
[assembly: ExportRenderer(typeof(TimePicker), typeof(SvTimePickerRenderer))]
[assembly: ExportRenderer(typeof(ElvaTo.Helpers.Gestures.TouchSupportFrame), typeof(CustomTouchFrameRenderer))]
[assembly: ExportRenderer(typeof(ElvaTo.CustomControls.Cells.NativeCell), typeof(NativeCellRenderer))]
[assembly: ExportRenderer(typeof(ThemedIcon), typeof(ThemedIconRenderer))]
[assembly: ExportRenderer(typeof(ElvaTo.CustomControls.RadioButton.SvRadioButton), typeof(SvRadioButtonRenderer))]
[assembly: ExportRenderer(typeof(SvTabbedPage), typeof(SvTabbedPageRenderer))]
[assembly: ExportRenderer(typeof(ElvaTo.ApplicationMenu.SvNavigationPage), typeof(SvNavigationPageRenderer))]
[assembly: ExportRenderer(typeof(SvGradientFrame), typeof(SvGradientFrameRenderer))]
[assembly: ExportRenderer(typeof(SvGradientGrid), typeof(SvGradientGridRenderer))]
[assembly: ExportRenderer(typeof(SvStaticListView), typeof(SvStaticListViewRenderer))]
[assembly: ExportRenderer(typeof(SvWebView), typeof(SvWebViewRenderer))]

[assembly: ResolutionGroupName("SvEffects")]
[assembly: ExportEffect(typeof(TintImageEffect), "TintImageEffect")]
[assembly: ExportEffect(typeof(ElvaTo.Lib.Droid.Effects.ShowHidePasswordEffect), "ShowHidePasswordEffect")]

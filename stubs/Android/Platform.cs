// Stand-in for Xamarin.Forms.Platform.Android, AndroidX, Material, Firebase messaging and Xamarin.Android.Net (not served by NuGet): called members only.
// No native views are drawn here: renderer bases keep the element and control that are set on them.
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Xamarin.Forms;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Xamarin.Forms.Color c) =>
            c.IsDefault ? global::Android.Graphics.Color.Transparent : new global::Android.Graphics.Color((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255));
    }

    public static class ResourceManager
    {
        public static Drawable GetDrawable(this Context context, string name) =>
            context.GetDrawable(context.Resources.GetIdentifier(System.IO.Path.GetFileNameWithoutExtension(name ?? "").ToLowerInvariant(), "drawable", context.PackageName));
        // Drawable files are not available here.
        public static Task<Bitmap> GetBitmapAsync(global::Android.Content.Res.Resources resource, string name) => Task.FromResult<Bitmap>(null);
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }
        public TElement Element { get; private set; }
        protected bool AutoPackage { get; set; } = true;
        public ViewGroup ViewGroup => this;
        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
        /// <summary>
        /// This stub reports the constraints themselves as the desired size, unlike Forms, which
        /// measures the native view.
        /// </summary>
        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint) => new SizeRequest(new Size(widthConstraint, heightConstraint));
        protected override void Dispose(bool disposing) { if (disposing && Element != null) Element.PropertyChanged -= OnElementPropertyChanged; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }
        public TNativeView Control { get; private set; }
        protected void SetNativeControl(TNativeView control) { if (Control != null) Children.Remove(Control); Control = control; if (control != null) Children.Add(control); }
    }
    public abstract class ViewRenderer : ViewRenderer<View, AView> { protected ViewRenderer(Context context) : base(context) { } }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText> { public EntryRenderer(Context context) : base(context) { } }
    public class SliderRenderer : ViewRenderer<Slider, global::Android.Widget.SeekBar> { public SliderRenderer(Context context) : base(context) { } }
    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView> { public ListViewRenderer(Context context) : base(context) { } }
    public class FrameRenderer : VisualElementRenderer<Frame> { public FrameRenderer(Context context) : base(context) { } }
    public class TimePickerRenderer : ViewRenderer<TimePicker, global::Android.Widget.EditText>
    {
        public TimePickerRenderer(Context context) : base(context) { }
        /// <summary>
        /// The hours and minutes are ignored here and the dialog is blank, unlike Android, where
        /// the dialog opens set to that time.
        /// </summary>
        protected virtual global::Android.App.TimePickerDialog CreateTimePickerDialog(int hours, int minutes) => new global::Android.App.TimePickerDialog();
    }

    public class CellRenderer : IRegisterable
    {
        /// <summary>
        /// This stub hands back the recycled view or a blank view, unlike Forms, which builds the
        /// cell's native view.
        /// </summary>
        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => convertView ?? new AView(context);
    }
    public class ViewCellRenderer : CellRenderer { }

    public class TableViewModelRenderer : global::Android.Widget.BaseAdapter
    {
        readonly Context context;
        readonly TableView view;
        public TableViewModelRenderer(Context context, global::Android.Widget.ListView listView, TableView view) { this.context = context; this.view = view; }
        /// <summary>
        /// Any position gives the recycled view or a blank view here, unlike Forms, which builds
        /// the section header or cell view for that position.
        /// </summary>
        public override AView GetView(int position, AView convertView, ViewGroup parent) => convertView ?? new AView(context);
        // Sections and their cells, in order; each section's header counts as a position.
        protected Cell GetCellForPosition(int position)
        {
            foreach (var section in view.Root)
            {
                if (position-- == 0) return null;
                if (position < section.Count) return section[position];
                position -= section.Count;
            }
            return null;
        }
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView> { }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }
        Application app;
        bool asleep;
        readonly System.Collections.Generic.HashSet<VisualElement> containers = new System.Collections.Generic.HashSet<VisualElement>();
        // Makes the app current and starts it. As the renderers do when they attach and detach a page's view: a page that
        // reaches the screen is platform-enabled (so its alerts reach the platform) and gets Appearing, the page it hides
        // gets Disappearing (Forms passes both on to a navigation or tabbed page's current page).
        protected void LoadApplication(Application application)
        {
            app = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            application.DescendantAdded += (s, e) => Attach(e.Element);
            application.PropertyChanging += (s, e) => { if (e.PropertyName == "MainPage" && Top() == app.MainPage) Hide(app.MainPage); };
            application.PropertyChanged += (s, e) => { if (e.PropertyName == "MainPage" && Top() == app.MainPage) Show(app.MainPage); };
            application.ModalPushed += (s, e) => { var m = app.MainPage.Navigation.ModalStack; Hide(m.Count > 1 ? m[m.Count - 2] : app.MainPage); Show(e.Modal); };
            application.ModalPopped += (s, e) => { Hide(e.Modal); Show(Top()); };
            if (application.MainPage != null) Attach(application.MainPage);
            application.SendStart();
            Show(application.MainPage);
        }
        Page Top() { var m = app.MainPage?.Navigation.ModalStack; return m?.Count > 0 ? m[m.Count - 1] : app.MainPage; }
        void Show(Page page)
        {
            if (page == null) return;
            Attach(page);
            page.SendAppearing();
            if (page is FlyoutPage f) { Show(f.Flyout); Show(f.Detail); }
        }
        static void Hide(Page page)
        {
            page?.SendDisappearing();
            if (page is FlyoutPage f) { Hide(f.Flyout); Hide(f.Detail); }
        }
        void Attach(Element e)
        {
            foreach (var v in e.Descendants().Prepend(e).OfType<VisualElement>())
            {
                v.IsPlatformEnabled = true;
                if ((v is IPageContainer<Page> || v is FlyoutPage) && containers.Add(v))
                {
                    v.PropertyChanging += (s, a) => Hide(Shown(v, a.PropertyName));
                    v.PropertyChanged += (s, a) => Show(Shown(v, a.PropertyName));
                }
            }
        }
        // The container's page that the property names, when the container is on the screen.
        Page Shown(VisualElement container, string property)
        {
            var page = property == "CurrentPage" ? (container as IPageContainer<Page>)?.CurrentPage : property == nameof(FlyoutPage.Detail) ? (container as FlyoutPage)?.Detail : null;
            for (Element e = container; page != null && e != null; e = e.Parent)
                if (e == Top()) return page;
                else if (e.Parent is IPageContainer<Page> c && c.CurrentPage != e) return null;
            return null;
        }
        protected override void OnResume() { base.OnResume(); if (app != null && asleep) { asleep = false; app.SendResume(); } }
        protected override void OnPause() { base.OnPause(); if (app != null && !asleep) { asleep = true; app.SendSleep(); } }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    using global::Google.Android.Material.Tabs;
    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText> { public PickerRenderer(Context context) : base(context) { } }
    public class SwitchRenderer : ViewRenderer<Switch, global::Android.Widget.Switch> { public SwitchRenderer(Context context) : base(context) { } }
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context) { }
        /// <summary>
        /// This stub completes with true at once and removes no view, unlike Forms, which pops the
        /// page's view from the native stack.
        /// </summary>
        protected virtual Task<bool> OnPopViewAsync(Page page, bool animated) => Task.FromResult(true);
    }
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        public TabbedPageRenderer(Context context) : base(context) { }
        protected virtual void SetTabIconImageSource(TabLayout.Tab tab, Drawable icon) => tab.SetIcon(icon);
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : global::Android.App.Activity { }
}

namespace AndroidX.Core.App
{
    using global::Android.App;
    public class NotificationCompat
    {
        public class Style : Java.Lang.Object { internal virtual void Apply(Notification n) { } }
        public class InboxStyle : Style
        {
            readonly System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
            public InboxStyle AddLine(string line) { lines.Add(line); return this; }
            internal override void Apply(Notification n) => n.Lines.AddRange(lines);
        }
        public class Action : Java.Lang.Object
        {
            public class Builder : Java.Lang.Object
            {
                /// <summary>
                /// The icon, title and intent are dropped here, so a built action carries nothing,
                /// unlike AndroidX, which keeps them on the action.
                /// </summary>
                public Builder(int icon, string title, PendingIntent intent) { }
                public Action Build() => new Action();
            }
        }
        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            Style style;
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
            public Builder SetStyle(Style s) { style = s; return this; }
            /// <summary>
            /// Ticker, small icon, time, ongoing, auto-cancel, number and added actions are ignored
            /// by this stub, unlike AndroidX, which records each on the notification.
            /// </summary>
            public Builder SetTicker(string text) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetWhen(long when) => this;
            public Builder SetOngoing(bool ongoing) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetNumber(int number) => this;
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder AddAction(Action action) => this;
            public Notification Build() { n.Lines.Clear(); style?.Apply(n); return n; }
        }
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// This stub builds the URI from the absolute path, unlike AndroidX, which maps the file
        /// through the provider's configured paths and throws IllegalArgumentException for a file
        /// outside them.
        /// </summary>
        public static global::Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            global::Android.Net.Uri.Parse("content://" + authority + "/" + Uri.EscapeUriString(file.AbsolutePath.TrimStart('/')));
    }
}

namespace AndroidX.Core.Graphics
{
    public enum BlendModeCompat { SrcIn = 5, SrcAtop = 9 }
    public static class BlendModeColorFilterCompat
    {
        /// <summary>
        /// The color and mode are ignored here and a plain filter is returned, unlike AndroidX,
        /// which builds a filter with that color and blend mode.
        /// </summary>
        public static ColorFilter CreateBlendModeColorFilterCompat(int color, BlendModeCompat mode) => new ColorFilter();
    }
}

namespace Google.Android.Material.Tabs
{
    public class TabLayout : ViewGroup
    {
        public TabLayout(Context context) : base(context) { }
        public int SelectedTabPosition { get; set; }
        public void SetSelectedTabIndicatorColor(int color) { }
        public void SetTabTextColors(int normalColor, int selectedColor) { }
        /// <summary>
        /// This stub makes a new tab for any index, unlike Material's TabLayout, which returns the
        /// existing tab and gives null for an index out of range.
        /// </summary>
        public Tab GetTabAt(int index) => new Tab { Position = index };
        public class Tab : Java.Lang.Object
        {
            public int Position { get; internal set; }
            public Tab SetIcon(Drawable icon) => this;
        }
    }
}

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        internal System.Threading.Tasks.Task<Java.Lang.Object> Inner;
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static async System.Threading.Tasks.Task<T> AsAsync<T>(this Android.Gms.Tasks.Task task) where T : Java.Lang.Object => (T)await task.Inner;
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(System.Collections.Generic.IDictionary<string, string> data) { Data = data; }
        public System.Collections.Generic.IDictionary<string, string> Data { get; }
    }
    public abstract class FirebaseMessagingService : global::Android.App.Service
    {
        public override IBinder OnBind(Intent intent) => null;
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
    }
    // No Google Play services here: no token can be had.
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
        public bool AutoInitEnabled { get; set; }
        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task { Inner = Task.FromException<Java.Lang.Object>(new Java.IO.IOException("SERVICE_NOT_AVAILABLE")) };
        public Android.Gms.Tasks.Task DeleteToken() => new Android.Gms.Tasks.Task { Inner = Task.FromResult<Java.Lang.Object>(null) };
    }
}

namespace Xamarin.Android.Net
{
    using Javax.Net.Ssl;
    // An HttpClientHandler whose certificate check asks the socket factory and hostname verifier the subclass gives.
    public class AndroidClientHandler : HttpClientHandler
    {
        public AndroidClientHandler()
        {
            ServerCertificateCustomValidationCallback = (m, cert, chain, errors) =>
            {
                var c = new HttpsURLConnection(new Java.Net.URL(m.RequestUri.ToString()));
                c.SSLSocketFactory = ConfigureCustomSSLSocketFactory(c) ?? c.SSLSocketFactory;
                c.HostnameVerifier = GetSSLHostnameVerifier(c) ?? c.HostnameVerifier;
                return c.Accept(cert, chain, errors);
            };
        }
        protected virtual SSLSocketFactory ConfigureCustomSSLSocketFactory(HttpsURLConnection connection) => null;
        protected virtual IHostnameVerifier GetSSLHostnameVerifier(HttpsURLConnection connection) => null;
    }
}

// Stand-in for Mono.Android's Android.Views / Widget / Graphics / Webkit / Text (not served by NuGet): called members only.
// There is no screen here: views only keep what is set on them; a toast is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(byte r, byte g, byte b, byte a) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public static Color Transparent => new Color(0);
        public byte A => (byte)(argb >> 24);
        public int ToArgb() => argb;
        public static implicit operator int(Color c) => c.argb;
    }
    public class ColorFilter : Java.Lang.Object { }
    public class LightingColorFilter : ColorFilter { public LightingColorFilter(int mul, int add) { } }
    public static class PorterDuff { public enum Mode { SrcIn = 5 } }
    public class PorterDuffColorFilter : ColorFilter { public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { } }
    public class Shader : Java.Lang.Object { public enum TileMode { Mirror = 2 } }
    public class LinearGradient : Shader { public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile) { } }
    public class Paint : Java.Lang.Object
    {
        public bool Dither { get; set; }
        public Shader SetShader(Shader shader) => shader;
    }
    public class Canvas : Java.Lang.Object { public void DrawPaint(Paint paint) { } }
    // No image has a size here.
    public class Rect : Java.Lang.Object { public int Width() => 0; }
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2 }
    public class Typeface : Java.Lang.Object { public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(); }

    // No image codec here: a bitmap keeps the file's bytes and writes them back unchanged.
    public class Bitmap : Java.Lang.Object
    {
        internal byte[] Bytes;
        public enum CompressFormat { Jpeg, Png, Webp }
        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => stream.WriteAsync(Bytes, 0, Bytes.Length).ContinueWith(t => !t.IsFaulted);
        /// <summary>
        /// Recycling here only empties the bytes, so a later CompressAsync writes nothing and still
        /// reports success, unlike Android, which refuses to compress a recycled bitmap.
        /// </summary>
        public void Recycle() => Bytes = new byte[0];
    }
    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }
        /// <summary>
        /// With InJustDecodeBounds this gives null as Android does, but OutWidth and OutHeight stay
        /// 0 here instead of holding the image size, and InSampleSize is ignored.
        /// </summary>
        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts) =>
            Task.FromResult(!File.Exists(pathName) || opts?.InJustDecodeBounds == true ? null : new Bitmap { Bytes = File.ReadAllBytes(pathName) });
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int Alpha { get; set; } = 255;
        public Rect Bounds { get; } = new Rect();
        public void SetColorFilter(ColorFilter filter) { }
        public Drawable Mutate() => this;
    }
    public class BitmapDrawable : Drawable { public Bitmap Bitmap { get; } }
    public class GradientDrawable : Drawable
    {
        public enum Orientation { TopBottom, LeftRight }
        public GradientDrawable(Orientation orientation, int[] colors) { }
    }
}

namespace Android.Text
{
    [Flags] public enum InputTypes { ClassNumber = 2, NumberFlagSigned = 4096, NumberFlagDecimal = 8192 }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod : Android.Runtime.IJavaObject { }
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}

namespace Android.Views
{
    [Flags] public enum SoftInput { AdjustPan = 32 }
    [Flags] public enum GravityFlags { End = 8388613 }
    public enum ViewStates { Visible = 0, Gone = 8 }
    public enum ScrollbarStyles { OutsideOverlay = 33554432 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; set; }
        public float RawX { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float GetX() => X;
        public float GetY() => Y;
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.App.Application.Context.Resources;
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public int Right { get; protected set; }
        public void SetBackgroundColor(Color color) { }
        public void SetBackground(Drawable background) { }
        public void SetMinimumHeight(int minHeight) { }
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void SetForegroundGravity(GravityFlags gravity) { }
        public void SetScrollContainer(bool isScrollContainer) { }
        public virtual bool DispatchTouchEvent(MotionEvent e) { Touch?.Invoke(this, new TouchEventArgs(e)); return false; }
        public T FindViewById<T>(int id) where T : View => this as T is T t && t.Id == id ? t : (this as ViewGroup)?.Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(c => c != null);
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<GenericMotionEventArgs> GenericMotion;
        /// <summary>
        /// Each call adds another handler and the listener's return value is dropped, unlike
        /// Android, where a view keeps only the last listener set.
        /// </summary>
        public void SetOnTouchListener(IOnTouchListener l) => Touch += (s, e) => l.OnTouch(this, e.Event);
        public interface IOnTouchListener : Android.Runtime.IJavaObject { bool OnTouch(View v, MotionEvent e); }
        public class TouchEventArgs : EventArgs { public TouchEventArgs(MotionEvent e) { Event = e; } public MotionEvent Event { get; } }
        public class GenericMotionEventArgs : EventArgs { public GenericMotionEventArgs(MotionEvent e) { Event = e; } public MotionEvent Event { get; } }
    }
    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;
        public void RemoveView(View view) => Children.Remove(view);
        protected virtual void DispatchDraw(Canvas canvas) { }
    }
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        public LayoutInflater(Context context) { this.context = context; }
        // Layout files are not available here; an inflated layout is an empty group.
        public View Inflate(int resource, ViewGroup root) => new ViewGroup(context);
    }
    // Down, move and up become down, scroll and a confirmed tap.
    public class GestureDetector : Java.Lang.Object
    {
        readonly SimpleOnGestureListener listener;
        MotionEvent down;
        public GestureDetector(Context context, SimpleOnGestureListener listener) { this.listener = listener; }
        /// <summary>
        /// A move with no earlier down gives false without calling the listener; OnDoubleTap and
        /// OnLongPress are never called here.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down: down = e; return listener.OnDown(e);
                case MotionEventActions.Move: return down != null && listener.OnScroll(down, e, down.GetX() - e.GetX(), down.GetY() - e.GetY());
                // Up and any other action count at once as a confirmed single tap, unlike Android,
                // which waits to rule out a double tap first.
                default: return listener.OnSingleTapConfirmed(e);
            }
        }
        public class SimpleOnGestureListener : Java.Lang.Object
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual void OnLongPress(MotionEvent e) { }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;
    public enum ToastLength { Short = 0, Long = 1 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Console.WriteLine("[Toast] " + text);
    }
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public GravityFlags Gravity { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
        public void SetTextColor(Color color) { }
        public void SetHintTextColor(Color color) { }
        public void SetTypeface(Typeface tf, TypefaceStyle style) { }
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) { }
        public void SetAllCaps(bool allCaps) { }
        Drawable[] compound = new Drawable[4];
        public Drawable[] GetCompoundDrawables() => compound;
        /// <summary>
        /// Resource ids are not looked up: each nonzero id becomes a new blank drawable and each
        /// zero id leaves that side null.
        /// </summary>
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom) =>
            compound = new[] { start, top, end, bottom }.Select(id => id == 0 ? null : new Drawable()).ToArray();
    }
    public class EditText : TextView { public EditText(Context context) : base(context) { } }
    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Drawable Drawable { get; private set; }
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        /// <summary>
        /// The new drawable's Bitmap stays null here, unlike Android, where the view draws the
        /// given bitmap.
        /// </summary>
        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable();
        public void SetColorFilter(ColorFilter cf) { }
        public void SetColorFilter(Color color) { }
    }
    public class CompoundButton : TextView
    {
        bool isChecked;
        public CompoundButton(Context context) : base(context) { }
        public bool Checked { get => isChecked; set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); } }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; } public bool IsChecked { get; } }
    }
    public class RadioButton : CompoundButton { public RadioButton(Context context) : base(context) { } }
    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Drawable ThumbDrawable { get; } = new Drawable();
    }
    public class SeekBar : View
    {
        public SeekBar(Context context) : base(context) { }
        public Drawable ProgressDrawable { get; } = new Drawable();
        public Drawable Thumb { get; } = new Drawable();
    }
    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
    public class ListView : ViewGroup { public ListView(Context context) : base(context) { } }
    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }
}

namespace Android.Webkit
{
    using Android.Views;
    [AttributeUsage(AttributeTargets.Method)] public sealed class JavascriptInterfaceAttribute : Attribute { }
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool DatabaseEnabled { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 13) AppleWebKit/537.36 (KHTML, like Gecko) Mobile Safari/537.36";
        public void SetSupportZoom(bool support) { }
    }
    // No browser engine here: the view keeps its last URL.
    public class WebView : ViewGroup
    {
        readonly Dictionary<string, Java.Lang.Object> js = new Dictionary<string, Java.Lang.Object>();
        public WebView(Context context) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public string Url { get; private set; }
        public void SetWebViewClient(WebViewClient client) { }
        public void SetWebChromeClient(WebChromeClient client) { }
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => js[name] = obj;
        public void RemoveJavascriptInterface(string name) => js.Remove(name);
        public void LoadUrl(string url) { if (!url.StartsWith("javascript:")) Url = url; }
        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders) => LoadUrl(url);
        public void LoadData(string data, string mimeType, string encoding) => Url = "data:" + mimeType;
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Url = baseUrl;
        public void Destroy() { }
    }
    public interface IWebResourceRequest : Android.Runtime.IJavaObject { Android.Net.Uri Url { get; } }
    public class WebResourceResponse : Java.Lang.Object { public WebResourceResponse(string mimeType, string encoding, Stream data) { } }
    public class RenderProcessGoneDetail : Java.Lang.Object { public bool DidCrash() => false; }
    public class SslErrorHandler : Java.Lang.Object
    {
        public void Proceed() { }
        public void Cancel() { }
    }
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool OnRenderProcessGone(WebView view, RenderProcessGoneDetail detail) => false;
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) => handler?.Cancel();
    }
    public static class GeolocationPermissions
    {
        public interface ICallback : Android.Runtime.IJavaObject { void Invoke(string origin, bool allow, bool retain); }
    }
    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }
    }
    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp", ["pdf"] = "application/pdf",
            ["txt"] = "text/plain", ["html"] = "text/html", ["htm"] = "text/html", ["css"] = "text/css", ["js"] = "application/javascript", ["json"] = "application/json",
            ["mp3"] = "audio/mpeg", ["3gp"] = "video/3gpp", ["aac"] = "audio/aac", ["wav"] = "audio/x-wav", ["mov"] = "video/quicktime",
        };
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
        /// <summary>
        /// Only the extensions in the table above are known and any other gives null, whereas
        /// Android maps far more types.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension) => extension != null && types.TryGetValue(extension.ToLowerInvariant(), out var t) ? t : null;
    }
}

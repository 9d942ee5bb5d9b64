/*
 * Extends a URL web view source with an optional headers dictionary held as a bindable property,
 * null by default; nothing here applies the headers to a request.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace ElvaTo.Pages.BrareTro {

    public class SvUrlWebViewSource : UrlWebViewSource {

        public static readonly BindableProperty HeadersProperty = BindableProperty.Create(
            propertyName: "Headers",
            returnType: typeof(IDictionary<string, string>),
            declaringType: typeof(SvUrlWebViewSource),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);

        public IDictionary<string, string> Headers {
            // The stored value is cast back, so this returns null until headers are set.
            get => (IDictionary<string, string>)GetValue(HeadersProperty);
            set => SetValue(HeadersProperty, value);
        }

    }

}

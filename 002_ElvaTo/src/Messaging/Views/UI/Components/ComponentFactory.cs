/*
 * Builds UI component models from XML elements and chooses a view template for each one. Create
 * resolves a model type from the element's local name inside the Models namespace, reads the
 * element's text as JSON of that type, and then attaches the server and message. TryCreate skips
 * three container element names and turns any failure into a logged warning and a null result.
 * ComponentTemplateSelector then maps each model instance to a view, with HeaderComponent and
 * CoverComponent also split by their Type, and falls back to WarningTemplate for anything it does
 * not recognise.
 */
using System;
using System.Xml.Linq;
using Messaging.Shared.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using ElvaTo.Messaging.Views.UI.Components.Models;
using ElvaTo.Messaging.Views.UI.Components.Views;
using ElvaTo.Models;
using Net.Shared.Helpers;

namespace ElvaTo.Messaging.Views.UI.Components
{
    public static class ComponentFactory
    {
        public static Component Create(XElement xml, TaldaTec server, Message message)
        {
            // Type.GetType with a name that has no assembly part searches only the calling
            // assembly and the core library. For example, an element named TextComponent resolves
            // to ElvaTo.Messaging.Views.UI.Components.Models.TextComponent.
            var type = Type.GetType("ElvaTo.Messaging.Views.UI.Components.Models." + xml.Name.LocalName);
            if (type == null)
                throw new NotSupportedException($"Type {xml.Name.LocalName} not found");
            // xml.Value is the element's concatenated text, so the JSON must be its inner text and
            // not its attributes. The "as" cast yields null when the JSON is the literal null or
            // the resolved type is not a Component.
            var result = JsonConvert.DeserializeObject(xml.Value, type) as Component;

            // A null result is returned as is and is not treated as an error.
            if (result == null)
                return null;

            // These assignments overwrite anything the JSON may have set for Server or Message.
            result.Server = server;
            result.Message = message;
            return result;
        }

        public static Component TryCreate(XElement xml, TaldaTec server, Message message)
        {
            try
            {
                // Elements with these three names are dropped before type lookup, so they never
                // produce a component or a warning.
                if (xml.Name.LocalName == "Tab" || xml.Name.LocalName == "Bubble"|| xml.Name.LocalName == "ToolbarItem")
                    return null;
                
                return Create(xml, server, message);
            }
            catch (Exception exc)
            {
                // An unknown type name (from Create) or malformed JSON ends here, so callers get
                // the same null for skipped elements and for broken ones.
                Messager.LogWarn("[MODEUI]", exc, $"Unable to deserialize component: {xml} : {exc.Message}");
                return null;
            }
        }
    }

    public class ComponentTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Returned for null or non-Component items, for unknown header or cover types, and for any
        /// unmatched type. If this property is unset, the selector returns null in those cases.
        /// </summary>
        public DataTemplate WarningTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var component = item as Component;
            if (component == null) return WarningTemplate;
            
            if (component is HeaderComponent header)
            {
                switch (header.Type)
                {
                    case HeaderTypes.Simple:
                        return new DataTemplate(() => new HeaderComponentSimpleView());
                    case HeaderTypes.Image:
                        
                        // Only Image headers depend on the idiom: phones get the phone view, and
                        // every other idiom gets the general image view.
                        if (Device.Idiom == TargetIdiom.Phone)
                        {
                            return new DataTemplate(() => new HeaderComponentImagePhoneView());
                        }
                          
                        return new DataTemplate(() => new HeaderComponentImageView());
                    default:
                        return WarningTemplate;
                }
            }

            if (component is CoverComponent cover)
            {
                switch (cover.Type)
                {
                    case CoverTypes.Cover:
                        return new DataTemplate(() => new CoverComponentView());
                    case CoverTypes.Profile:
                        return new DataTemplate(() => new CoverComponentProfileView());
                    default:
                        return WarningTemplate;
                }
            }
            // The checks run in order and the first match wins, so a subclass of one of these
            // types gets the view of the earliest base it matches.
            if (component is TextComponent)
                return new DataTemplate(() => new TextComponentView());
            if (component is MarkdownComponent)
                return new DataTemplate(() => new MarkdownComponentView());
            if (component is SeparatorComponent)
                return new DataTemplate(() => new SeparatorComponentView());
            if (component is DividerComponent)
                return new DataTemplate(() => new DividerComponentView());
            if (component is ImageComponent)
                return new DataTemplate(() => new ImageComponentView());
            if (component is WebComponent)
                return new DataTemplate(() => new WebComponentView());
            if (component is KeyValuesCollectionComponent)
                return new DataTemplate(() => new KeyValuesCollectionComponentView());
            if (component is XYChartComponent)
                return new DataTemplate(() => new XYChartComponentView());
            if (component is ListCollectionComponent)
                return new DataTemplate(() => new ListCollectionComponentView());
            if (component is TilesCollectionComponent)
                return new DataTemplate(() => new TilesCollectionComponentView());
            if (component is CheckListCollectionComponent)
                return new DataTemplate(() => new CheckListCollectionComponentView());
            if (component is ButtonComponent)
                return new DataTemplate(() => new ButtonComponentView());
            if (component is ButtonBlockComponent)
                return new DataTemplate(() => new ButtonBlockComponentView());
            if (component is ActionRowComponent)
                return new DataTemplate(() => new ActionRowComponentView());
            if (component is FormContainerComponent)
                return new DataTemplate(() => new FormContainerComponentView());
            
            // A new DataTemplate is created on every call, so no template instance is shared
            // between items.
            return WarningTemplate;
        }
    }
}

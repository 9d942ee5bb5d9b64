namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    // Layout choices read from the component JSON, by name or by number.
    public enum ImageAspect { Fit, Fill }
    public enum ComponentSizes { Normal, Compact }
    public enum CoverTypes { Cover, Profile }
    public enum HeaderTypes { Simple, Image }
    public enum ImagePosition { Left, Top, Right, Bottom }
    public enum TextAlign { Left, Center, Right }
    /// <summary>
    /// Each name is the key of an application style.
    /// </summary>
    public enum TextStyles { Title1, Title2, Title3, Title4, Title5, Title6, Title7, Title8, Value1, Value2 }
    public enum ItemsLayouts { VerticalStack, HorizontalStack, HorizontalUniform, WrapPanel }
    public enum XYChartStyles { Line, Area, Bar, StackedBar, Pie, Radial }
}

/*
 * Builds the app's colour palette and text styles and publishes them into a Xamarin.Forms
 * ResourceDictionary. Fixed and light/dark hex strings come from properties that read
 * AppConfiguration.Config.IsLightTheme each time they are read. Five accent shades, Theme20 to
 * Theme60, are picked from one of the five-shade arrays by matching the configured theme name
 * against the localized Colors list. InitColors must run first: it stores the dictionary, adds
 * every colour key and style, then calls UpdateTheme, which overwrites the Theme keys and raises
 * ThemeChanged. A call to UpdateTheme before InitColors leaves the Theme fields untouched but
 * still raises the event.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ElvaTo.Core;
using Xamarin.Forms.Xaml;
using ElvaTo.CustomControls;
using ElvaTo.Resources;

namespace ElvaTo.Helpers
{
    /// <summary>
    /// Static holder, so all state here is process-wide: the Theme fields, the stored dictionary
    /// and the ThemeChanged handlers are shared by every caller.
    /// </summary>
    public static class AppHexColors
    {
        /// <summary>
        /// Eight-digit hex strings are read by Color.FromHex as ARGB, so the leading C0 gives about
        /// 75% opacity (192 of 255). Unlike the next two, this value is never put into the resource
        /// dictionary by InitColors.
        /// </summary>
        public static string SemiTransparentRed = "#C0D31920";
        /// <summary>
        /// Alpha 0F is 15 of 255, roughly 6% opacity; 19 on the next line is 25 of 255, roughly
        /// 10%. Both are added to the dictionary as strings, not Color values.
        /// </summary>
        public static string VeryTransparentWhite = "#0FFFFFFF";
        public static string VeryTransparentBlack = "#19000000";

        /// <summary>
        /// Each accent palette lists five shades from lightest to darkest. UpdateTheme reads
        /// theme[0] to theme[4], so every array needs at least five entries; a shorter one throws
        /// there, and extra entries are ignored.
        /// </summary>
        public static string[] RedTheme = { "#FF3D44", "#ED1C24", "#D41323", "#BC0921", "#A30020" };
        public static string[] BlueTheme = { "#4FB2FF", "#2196F2", "#007DD6", "#0064BA", "#004D9E" };
        public static string[] GreenTheme = { "#36DD5D", "#30C452", "#2AAA47", "#24913D", "#1D7732" };
        public static string[] OrangeTheme = { "#FFB140", "#FFA627", "#FA980D", "#E68B0D", "#D47800" };
        public static string[] PurpleTheme = { "#CD3BC2", "#B334AA", "#A6209D", "#991791", "#801379" };
        /// <summary>
        /// Selected by index 5 of Colors, the default entry. Its shades equal RedTheme's, so the
        /// default choice looks the same as red.
        /// </summary>
        public static string[] LabelTheme = { "#FF3D44", "#ED1C24", "#D41323", "#BC0921", "#A30020" };

        /// <summary>
        /// Active accent shades, seeded with the red palette so they hold valid colours before
        /// UpdateTheme runs. They are public mutable fields; UpdateThemeColors rewrites them and
        /// mirrors them into the dictionary keys of the same names.
        /// </summary>
        public static string Theme20 = "#FF3D44";
        public static string Theme30 = "#ED1C24";
        public static string Theme40 = "#D41323";
        public static string Theme50 = "#BC0921";
        public static string Theme60 = "#A30020";

        /// <summary>
        /// Forwards to the one-type-argument SetOnAppTheme, which this method cannot call
        /// recursively because it takes two type arguments, and returns the same object so calls
        /// can be chained in code-built layouts.
        /// </summary>
        public static T SetOnAppTheme<T, TP>(this T bindableObject, BindableProperty property, TP light, TP dark) where T : BindableObject
        {
            bindableObject.SetOnAppTheme<TP>(property, light, dark);

            return bindableObject;
        }

        /// <summary>
        /// Raised by UpdateTheme after each call with a null sender, even when UpdateThemeColors
        /// returned early because no dictionary had been stored yet.
        /// </summary>
        public static event EventHandler ThemeChanged;

        /// <summary>
        /// Builds a new list on every read, and its order is what UpdateTheme's switch depends on:
        /// position 0 red through 4 purple, then 5 default. Reordering entries changes which
        /// palette a theme name selects. A CurrentTheme that equals none of these localized names
        /// gives IndexOf -1 and falls back to red.
        /// </summary>
        public static List<string> Colors
        {
            get
            {
                return new List<string>
                {
                    AppResources.EnumColorRed, AppResources.EnumColorBlue, AppResources.EnumColorGreen, AppResources.EnumColorOrange, 
                    AppResources.EnumColorPurple, AppResources.EnumColorDefault
                };
            }
        }

        /// <summary>
        /// Light/dark properties re-read IsLightTheme every time they are read. InitColors copies
        /// their values once, so dictionary entries and styles do not follow a later change of the
        /// flag. Here the text colour is black in light mode and white in dark mode.
        /// </summary>
        public static string Black01
        {
            get { return AppConfiguration.Config.IsLightTheme ? "#000000" : "#FFFFFF"; }
        }

        /// <summary>
        /// Fixed colour that stays the same in both light and dark mode.
        /// </summary>
        public static string Anthracite02
        {
            get { return "#333333"; }
        }

        /// <summary>
        /// Secondary text grey that only lightens slightly in dark mode.
        /// </summary>
        public static string Shadow03
        {
            get { return AppConfiguration.Config.IsLightTheme ? "#6D6D72" : "#8F8F8F"; }
        }

        /// <summary>
        /// Fixed grey shared by both modes.
        /// </summary>
        public static string Graphite04
        {
            get { return "#757575"; }
        }

        public static string DarkGrey05
        {
            get { return "#8F8F8F"; }
        }

        public static string MediumGrey06
        {
            get { return "#BFBFC3"; }
        }

        public static string RegularGrey07
        {
            get { return "#C8C7CC"; }
        }

        /// <summary>
        /// LightGrey08, Pearl09 and White10 become dark greys in dark mode, so surfaces painted
        /// with them invert along with Black01 text.
        /// </summary>
        public static string LightGrey08
        {
            get { return AppConfiguration.Config.IsLightTheme ? "#E6E6E6" : "#424242"; }
        }

        public static string Pearl09
        {
            // Page background: InitColors' implicit ContentPage style paints every page with this
            // value.
            get { return AppConfiguration.Config.IsLightTheme ? "#EFEFF4" : "#111111"; }
        }

        public static string White10
        {
            // Bar and card surface colour; despite the name it is #1C1B1C in dark mode.
            get { return AppConfiguration.Config.IsLightTheme ? "#FFFFFF" : "#1C1B1C"; }
        }

        /// <summary>
        /// Status colours are fixed; Red13 matches the second red accent shade.
        /// </summary>
        public static string Green11
        {
            get { return "#5FC45C"; }
        }
        public static string Orange12
        {
            get { return "#F88018"; }
        }
        public static string Red13
        {
            get { return "#ED1C24"; }
        }
        /// <summary>
        /// Gradient ends reuse White10 and Pearl09, so they follow the light/dark flag through
        /// those properties.
        /// </summary>
        public static string Gradient14Start
        {
            get { return White10; }
        }
            
        public static string Gradient14End
        {
            get { return Pearl09; }
        }

        /// <summary>
        /// Pale blue in light mode and deep blue in dark mode; InitColors also uses it as the
        /// selected list item background.
        /// </summary>
        public static string BlueIce15
        {
            get { return AppConfiguration.Config.IsLightTheme ? "#F2F9FF" : "#093254"; }
        }

        /// <summary>
        /// Maps the configured theme name to a palette and pushes its shades into the fields and
        /// dictionary. For example, if CurrentTheme equals AppResources.EnumColorGreen, IndexOf
        /// returns 2 and GreenTheme's five shades become Theme20 to Theme60.
        /// </summary>
        public static void UpdateTheme()
        {
            var currentTheme = AppConfiguration.Config.CurrentTheme;
            var index = AppHexColors.Colors.IndexOf(currentTheme);
            // Preset to red so the variable is definitely assigned; the default branch also picks
            // red, which covers -1 when the name is not in Colors.
            var theme = AppHexColors.RedTheme;
            switch (index)
            {
                case 0:
                    theme = AppHexColors.RedTheme;
                    break;
                case 1:
                    theme = AppHexColors.BlueTheme;
                    break;
                case 2:
                    theme = AppHexColors.GreenTheme;
                    break;
                case 3:
                    theme = AppHexColors.OrangeTheme;
                    break;
                case 4:
                    theme = AppHexColors.PurpleTheme;
                    break;
                case 5:
                    theme = AppHexColors.LabelTheme;
                    break;
                default:
                    theme = AppHexColors.RedTheme;
                    break;
            }

            // Shade order matters: theme[0] becomes Theme20 and theme[4] becomes Theme60.
            AppHexColors.UpdateThemeColors(theme[0], theme[1], theme[2], theme[3], theme[4]);

            // Fires after the dictionary update, so handlers that read the Theme fields or the
            // dictionary see the new values. The sender is null because the class is static.
            ThemeChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Returns without changing anything when InitColors has not stored a dictionary, so the
        /// static fields and dictionary entries are changed together or not at all. The indexer is
        /// used rather than Add because the keys already exist; Add would throw on an existing key,
        /// while the indexer replaces the value, which DynamicResource references then pick up.
        /// </summary>
        private static void UpdateThemeColors(string theme20, string theme30, string theme40, string theme50, string theme60)
        {
            if (_resourceDictionary == null)
            {
                return;
            }

            Theme20 = theme20;
            Theme30 = theme30;
            Theme40 = theme40;
            Theme50 = theme50;
            Theme60 = theme60;

            _resourceDictionary["Theme20"] = Theme20;
            _resourceDictionary["Theme30"] = Theme30;
            _resourceDictionary["Theme40"] = Theme40;
            _resourceDictionary["Theme50"] = Theme50;
            _resourceDictionary["Theme60"] = Theme60;
        }

        /// <summary>
        /// Set only by InitColors and null until then, which UpdateThemeColors treats as not ready.
        /// </summary>
        private static ResourceDictionary _resourceDictionary;
        /// <summary>
        /// Fills the given dictionary with implicit page styles, colour keys, accent keys and keyed
        /// text styles, then applies the configured accent. Every value is computed at this call,
        /// so light/dark colours reflect IsLightTheme as it is now.
        /// </summary>
        public static void InitColors(ResourceDictionary resourceDictionary)
        {
            // Stored first so the UpdateTheme call further down can write into this dictionary
            // instead of returning early.
            _resourceDictionary = resourceDictionary;
            // Adding a Style without a key registers it as an implicit style for its target type,
            // and ApplyToDerivedTypes extends it to ContentPage subclasses. The colour is captured
            // as a Color here, so it keeps the mode in force at this call.
            var pageStyle = new Style(typeof(ContentPage))
            {
                ApplyToDerivedTypes = true,
                Setters =
                {
                    new Setter
                    {
                        Property = VisualElement.BackgroundColorProperty,
                        Value = Color.FromHex(AppHexColors.Pearl09)
                    }
                }
            };
            // Implicit style for navigation pages and their subclasses: bar background White10 and
            // bar text Black01, so the bar inverts with the light/dark flag.
            var navigationStyle = new Style(typeof(NavigationPage))
            {
                ApplyToDerivedTypes = true,
                Setters =
                {
                    new Setter
                    {
                        Property = NavigationPage.BarBackgroundColorProperty,
                        Value = Color.FromHex(AppHexColors.White10)
                    },
                    new Setter
                    {
                        Property = NavigationPage.BarTextColorProperty,
                        Value = Color.FromHex(AppHexColors.Black01)
                    }
                }
            };
            // Add throws on a key already present, so calling InitColors twice with the same
            // dictionary fails here at the first implicit style.
            resourceDictionary.Add(pageStyle);
            resourceDictionary.Add(navigationStyle);
            // Colour keys are stored as hex strings, not Color objects, and hold the light/dark
            // values read at this moment.
            resourceDictionary.Add("Black01", AppHexColors.Black01);
            resourceDictionary.Add("Anthracite02", AppHexColors.Anthracite02);
            resourceDictionary.Add("Shadow03", AppHexColors.Shadow03);
            resourceDictionary.Add("Graphite04", AppHexColors.Graphite04);
            resourceDictionary.Add("DarkGrey05", AppHexColors.DarkGrey05);
            resourceDictionary.Add("MediumGrey06", AppHexColors.MediumGrey06);
            resourceDictionary.Add("RegularGrey07", AppHexColors.RegularGrey07);
            resourceDictionary.Add("LightGrey08", AppHexColors.LightGrey08);
            resourceDictionary.Add("Pearl09", AppHexColors.Pearl09);
            resourceDictionary.Add("White10", AppHexColors.White10);
            resourceDictionary.Add("Green11", AppHexColors.Green11);
            resourceDictionary.Add("Orange12", AppHexColors.Orange12);
            resourceDictionary.Add("Red13", AppHexColors.Red13);
            resourceDictionary.Add("Gradient14Start", AppHexColors.Gradient14Start);
            resourceDictionary.Add("Gradient14End", AppHexColors.Gradient14End);
            resourceDictionary.Add("BlueIce15", AppHexColors.BlueIce15);
            resourceDictionary.Add("VeryTransparentWhite", AppHexColors.VeryTransparentWhite);
            resourceDictionary.Add("VeryTransparentBlack", AppHexColors.VeryTransparentBlack);

            // The Theme keys must exist before UpdateTheme, which replaces them through the
            // indexer; they start as the red seeds and are overwritten with the configured palette
            // on the next line.
            resourceDictionary.Add("Theme20", AppHexColors.Theme20);
            resourceDictionary.Add("Theme30", AppHexColors.Theme30);
            resourceDictionary.Add("Theme40", AppHexColors.Theme40);
            resourceDictionary.Add("Theme50", AppHexColors.Theme50);
            resourceDictionary.Add("Theme60", AppHexColors.Theme60);
            // By now _resourceDictionary is set and the Theme keys exist, so UpdateThemeColors
            // writes through; this also raises ThemeChanged during startup.
            AppHexColors.UpdateTheme();

            #region Assigning of Styles and ControlTemplates
            // Every font size below is chosen once from the device idiom. For example, Display1
            // gets 60 on a tablet and 48 otherwise; many sizes grow by four on a tablet, but
            // Display2 goes from 36 to 45 and TitleGroup from 14 to 20.
            bool isTablet = Device.Idiom == TargetIdiom.Tablet;

            // Keyed styles such as this one apply only where a page refers to the key, here
            // Display1; unlike the implicit styles above they do not affect every Label.
            Style displayStyle1 = new Style(typeof(Label))
            {
                Setters =
				{
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = Color.FromHex(AppHexColors.Black01)
					},
					new Setter
					{
						Property = Label.FontFamilyProperty,
						Value = "sans-serif-light"
					}
				}
            };
            displayStyle1.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 60 : 48 });
            resourceDictionary.Add("Display1", displayStyle1);

            // Same colour and font family as Display1, one size step smaller (36 phone, 45
            // tablet).
            Style displayStyle2 = new Style(typeof(Label))
            {
                Setters =
				{
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = Color.FromHex(AppHexColors.Black01)
					},
					new Setter
					{
						Property = Label.FontFamilyProperty,
						Value = "sans-serif-light"
					}
				}
            };
            displayStyle2.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 45 : 36 });
            resourceDictionary.Add("Display2", displayStyle2);

            // Stored under the key TitleBar, not under the variable's name.
            Style pageTitleStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = Color.FromHex(AppHexColors.Black01)
                    }
                }
            };
            pageTitleStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 24 : 20 });
            resourceDictionary.Add("TitleBar", pageTitleStyle);

            // Keyed as Button, so it is not an implicit style; Buttons get size 16 only when they
            // reference this key. The size is the same on phones and tablets.
            Style buttonStyle = new Style(typeof(Button))
            {
                Setters =
				{
					new Setter
					{
						Property = Button.FontSizeProperty,
						Value = 16
					}
				}
            };
            resourceDictionary.Add("Button", buttonStyle);

            // The Small and Large variants differ only in size: 18 or 20 on a phone, 20 or 24 on a
            // tablet.
            Style svButtonStyleSmall = new Style(typeof(SvButton))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Button.FontFamilyProperty,
                        Value = "sans-serif-light"
                    }
                }
            };
            svButtonStyleSmall.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = isTablet ? 20 : 18 });
            resourceDictionary.Add("SvButtonSmall", svButtonStyleSmall);

            Style svButtonStyleLarge = new Style(typeof(SvButton))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Button.FontFamilyProperty,
                        Value = "sans-serif-light"
                    }
                }
            };
            svButtonStyleLarge.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = isTablet ? 24 : 20 });
            resourceDictionary.Add("SvButtonLarge", svButtonStyleLarge);

            // Entry styles carry no colour, so entries keep their own text colour in both modes.
            Style textBoxStyle1 = new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Entry.FontFamilyProperty,
                        Value = "sans-serif-light"
                    }
                }
            };
            textBoxStyle1.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = isTablet ? 45 : 36 });
            resourceDictionary.Add("TextBox1", textBoxStyle1);

            Style textBoxStyle3 = new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Entry.FontFamilyProperty,
                        Value = "sans-serif-light"
                    }
                }
            };
            textBoxStyle3.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = isTablet ? 20 : 16 });
            resourceDictionary.Add("TextBox3", textBoxStyle3);

            // Link1 and Link2 carry identical setters; they are separate keys with the same
            // result.
            Style linkStyle1 = new Style(typeof(Label));
            linkStyle1.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 18 : 14 });
            resourceDictionary.Add("Link1", linkStyle1);

            Style linkStyle2 = new Style(typeof(Label));
            linkStyle2.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 18 : 14 });
            resourceDictionary.Add("Link2", linkStyle2);

            Style infoStyle = new Style(typeof(Label));
            infoStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 16 : 12 });
            resourceDictionary.Add("Info", infoStyle);

            Style title8Style = new Style(typeof(Label));
            title8Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 30 : 22 });
            resourceDictionary.Add("Title8", title8Style);

            Style title7Style = new Style(typeof(Label));
            title7Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 24 : 20 });
            resourceDictionary.Add("Title7", title7Style);

            // Of the Title styles, only Title6 uses the regular sans-serif family.
            Style title6Style = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.FontFamilyProperty,
                        Value = "sans-serif"
                    }
                }
            };
            title6Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 20 : 16 });
            title6Style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(AppHexColors.Black01) });
            resourceDictionary.Add("Title6", title6Style);

            Style title5Style = new Style(typeof(Label));
            title5Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 18 : 14 });
            title5Style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(AppHexColors.Black01) });
            resourceDictionary.Add("Title5", title5Style);

            Style title4Style = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.FontFamilyProperty,
                        Value = "sans-serif-light"
                    }
                }
            };
            title4Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 18 : 14 });
            title4Style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(AppHexColors.Black01) });
            resourceDictionary.Add("Title4", title4Style);

            Style title3Style = new Style(typeof(Label));
            title3Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 17 : 13 });
            title3Style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(AppHexColors.Black01) });
            resourceDictionary.Add("Title3", title3Style);

            Style title2Style = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.FontFamilyProperty,
                        Value = "sans-serif-light"
                    }
                }
            };
            title2Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 16 : 12 });
            title2Style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(AppHexColors.Black01) });
            resourceDictionary.Add("Title2", title2Style);

            // Title1 is the only Title style coloured Anthracite02, a fixed grey that stays
            // #333333 in dark mode too.
            Style title1Style = new Style(typeof(Label));
            title1Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 16 : 12 });
            title1Style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(AppHexColors.Anthracite02) });
            resourceDictionary.Add("Title1", title1Style);

            Style selectedStyle = new Style(typeof(Label));
            selectedStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 18 : 14 });
            resourceDictionary.Add("Selected", selectedStyle);

            Style rules2Style = new Style(typeof(Label));
            rules2Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 14 : 10 });
            resourceDictionary.Add("Rules2", rules2Style);

            // Smallest text size defined here: 8 on a phone, 12 on a tablet.
            Style rules1Style = new Style(typeof(Label));
            rules1Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 12 : 8 });
            resourceDictionary.Add("Rules1", rules1Style);

            Style value3Style = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.FontFamilyProperty,
                        Value = "sans-serif-light"
                    }
                }
            };
            value3Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 45 : 36 });
            resourceDictionary.Add("Value3", value3Style);

            Style value2Style = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.FontFamilyProperty,
                        Value = "sans-serif-light"
                    }
                }
            };
            value2Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 30 : 24 });
            value2Style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(AppHexColors.Black01) });
            resourceDictionary.Add("Value2", value2Style);

            Style value1Style = new Style(typeof(Label));
            value1Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 20 : 16 });
            value1Style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(AppHexColors.Black01) });
            resourceDictionary.Add("Value1", value1Style);

            Style command3Style = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.FontFamilyProperty,
                        Value = "sans-serif"
                    }
                }
            };
            command3Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 20 : 16 });
            command3Style.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(AppHexColors.Black01) });
            resourceDictionary.Add("Command3", command3Style);

            Style command2Style = new Style(typeof(Label));
            command2Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 21 : 17 });
            resourceDictionary.Add("Command2", command2Style);

            Style command1Style = new Style(typeof(Label));
            command1Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 18 : 14 });
            resourceDictionary.Add("Command1", command1Style);

            Style smallLabelStyle = new Style(typeof(Label));
            smallLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 14 : 10 });
            resourceDictionary.Add("SmallLabel", smallLabelStyle);

            Style labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 15 : 11 });
            resourceDictionary.Add("Label", labelStyle);

            Style titleGroupStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.FontFamilyProperty,
                        Value = "sans-serif-light"
                    }
                }
            };
            titleGroupStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 20 : 14 });
            resourceDictionary.Add("TitleGroup", titleGroupStyle);

            // Segmented2 and Segmented1 carry identical setters.
            Style segmented2Style = new Style(typeof(Label));
            segmented2Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 36 : 28 });
            resourceDictionary.Add("Segmented2", segmented2Style);

            Style segmented1Style = new Style(typeof(Label));
            segmented1Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 36 : 28 });
            resourceDictionary.Add("Segmented1", segmented1Style);

            Style titleBody1Style = new Style(typeof(Label));
            titleBody1Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 16 : 12 });
            resourceDictionary.Add("TitleBody1", titleBody1Style);

            Style body1Style = new Style(typeof(Label));
            body1Style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 17 : 13 });
            resourceDictionary.Add("Body1", body1Style);

            // Coloured White10, so this text is white in light mode and dark grey in dark mode.
            Style dashboardActionLabelStyle = new Style(typeof(Label));
            dashboardActionLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 24 : 20 });
            dashboardActionLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex(AppHexColors.White10) });
            resourceDictionary.Add("DashboardActionLabel", dashboardActionLabelStyle);

            // These two backgrounds are added as Color objects, unlike the hex strings above; in
            // light mode the selected one is BlueIce15's pale blue and the default is white.
            Color selected = Color.FromHex(AppHexColors.BlueIce15);
            Color unSelected = Color.FromHex(AppHexColors.White10);

            resourceDictionary.Add("SelectedListItemBackground", selected);
            resourceDictionary.Add("DefaultListItemBackground", unSelected);
            // The default and selected bolded styles carry identical setters; both are keyed and
            // added together at the end.
            Style boldedListViewDefault = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = Color.FromHex(AppHexColors.Black01)
                    }
                }
            };
            boldedListViewDefault.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 18 : 14 });
            boldedListViewDefault.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = Xamarin.Forms.TextAlignment.Start });
            boldedListViewDefault.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = Xamarin.Forms.TextAlignment.Center });
            boldedListViewDefault.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = Xamarin.Forms.FontAttributes.Bold });


            Style boldedListViewSelected = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = Color.FromHex(AppHexColors.Black01)
                    }
                }
            };
            boldedListViewSelected.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 18 : 14 });
            boldedListViewSelected.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = Xamarin.Forms.TextAlignment.Start });
            boldedListViewSelected.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = Xamarin.Forms.TextAlignment.Center });
            boldedListViewSelected.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = Xamarin.Forms.FontAttributes.Bold });

            // Variant with a smaller size, a LightGrey08 background and no bold, unlike the two
            // styles above.
            Style boldedListViewLabel = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = AppHexColors.White10
                    }
                }
            };
            boldedListViewLabel.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = isTablet ? 14 : 10 });
            boldedListViewLabel.Setters.Add(new Setter { Property = Label.BackgroundColorProperty, Value = Color.FromHex(AppHexColors.LightGrey08) });
            boldedListViewLabel.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = Xamarin.Forms.TextAlignment.Start });
            boldedListViewLabel.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = Xamarin.Forms.TextAlignment.Center });
            boldedListViewLabel.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = Xamarin.Forms.FontAttributes.None });
            // The three list styles are added only after all their setters are in place.
            resourceDictionary.Add("boldedListViewDefault", boldedListViewDefault);
            resourceDictionary.Add("boldedListViewSelected", boldedListViewSelected);
            resourceDictionary.Add("boldedListViewLabel", boldedListViewLabel);
			#endregion
			new ControlTemplate();
        }
    }
}

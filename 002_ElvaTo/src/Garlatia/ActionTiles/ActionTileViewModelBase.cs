/*
 * Drives a tile that shows a configured image, a live variable value or a symbol, with settings
 * taken from the ActionTileParameters a subclass supplies. UpdateView reads the parameters for the
 * current TileType into colors, size and title layout, and registers the watched variable.
 * LoadVariables then applies stored values once. After that, UpdateVariables receives polled
 * values, formats the matching one, and passes it to UpdateImage, which chooses an image and
 * downloads it in the background through LoadImage. Variables, imageVariable,
 * _runtimeValuesAvailable, _lastQualityGood and VariableValue carry state between these calls, and
 * VariableValue also serves for change detection.
 */
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Core.Const;
using ElvaTo.Helpers;
using ElvaTo.Garlatia.ActionViews;
using ElvaTo.Garlatia.Models;
using ElvaTo.Models;
using ElvaTo.Resources;
using ElvaTo.WatchList.Interfaces;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using ElvaTo.WebServices.GeoServices.Models;
using ElvaTo.WebServices.GraphicalData;
using ElvaTo.WebServices.RealTimeData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TaskExtensions = Net.Shared.Helpers.TaskExtensions;

namespace ElvaTo.Garlatia.ActionTiles
{
    /// <summary>
    /// Subclasses supply the server, tile type, order, parameter dictionary and default image, and
    /// the base turns them into bindable properties. Call order: UpdateView first, then
    /// LoadVariables, then UpdateVariables for each poll.
    /// </summary>
    public abstract class ActionTileViewModelBase : NotifyProperty, IActionTileViewModel, IActionTileVariableViewModel, IDisposable
    {
        /// <summary>
        /// Shown instead of the value whenever quality is neither Good nor GoodLocalOverride. It is
        /// also the initial VariableValue, so a tile shows it until its first good update.
        /// </summary>
        private const string BadQualityValue = "?";

        public abstract string TileError { get; set; }
        public abstract TaldaTec Server { get; }
        public abstract int Order { get; }
        public abstract ActionTileTypes TileType { get; }
        protected abstract CaseInsensitiveDictionary<string> ActionTileParameters { get; }
        protected abstract string ActionDefaultImage { get; }

        /// <summary>
        /// Set by the first UpdateVariables call and never cleared. Once live or cached values have
        /// been applied, LoadVariables no longer overwrites them with stored values.
        /// </summary>
        private bool _runtimeValuesAvailable;

        /// <summary>
        /// Quality of the last value accepted by UpdateImage. It is null until the first call, so
        /// that call can never be skipped as unchanged.
        /// </summary>
        private bool? _lastQualityGood;

        public ValueProperty<double> Opacity { get; private set; }

        public ValueProperty<Color> Foreground { get; set; }

        public ValueProperty<Color> Background { get; set; }

        public ValueProperty<Color> Background2 { get; set; }

        public ValueProperty<string> DisplayName { get; set; }

        public Cached<bool> DescriptionVisibility { get; set; }

        public ValueProperty<LayoutOptions> DescriptionAlignment { get; set; }

        /// <summary>
        /// Names of watched variables, rebuilt by every UpdateView and filled through AddVariable.
        /// UpdateVariables ignores any value whose name is not in this list.
        /// </summary>
        public IList<string> Variables { get; private set; }

        /// <summary>
        /// Name of the variable that drives the image or value, as returned by AddVariable with a
        /// leading @ removed. It is null until UpdateView sets it for a BitImage, Value or
        /// RegisterImage tile, and also null when that tile's variable is blank, so UpdateVariables
        /// then skips every value.
        /// </summary>
        private string imageVariable;

        public ValueProperty<int> TileWidth { get; private set; }

        public ValueProperty<int> TileHeight { get; private set; }

        public ValueProperty<string> TileImageName { get; private set; }
                
        public ValueProperty<bool> ThemedIconVisibility { get; private set; }

        public ValueProperty<ImageSource> TileImageSource { get; private set; }

        public ValueProperty<int> DisplayTitle { get; private set; }

        protected ImageCacheManager _cacheManager = null;

        protected ActionTileViewModelBase(ImageCacheManager cacheManager)
        {
            _cacheManager = cacheManager;
            // Defaults give a 2 by 2 tile with a White10 background and Black01 text until
            // UpdateView applies the parameters.
            Opacity = new ValueProperty<double>(1);
            Variables = new List<string>();
            TileWidth = new ValueProperty<int>(2);
            TileHeight = new ValueProperty<int>(2);
            Background = new ValueProperty<Color>(Color.FromHex(AppHexColors.White10));
            Background2 = new ValueProperty<Color>(Color.FromHex(AppHexColors.White10));
            Foreground = new ValueProperty<Color>(Color.FromHex(AppHexColors.Black01));
            DisplayName = new ValueProperty<string>(String.Empty);
            VariableValue = new ValueProperty<object>(BadQualityValue);
            LineBreak = new ValueProperty<LineBreakMode>(LineBreakMode.NoWrap);
            UnitValue = new ValueProperty<string>();
            DescriptionAlignment = new ValueProperty<LayoutOptions>(LayoutOptions.Start);
            ThemedIconVisibility = new ValueProperty<bool>(true);
            TileImageName = new ValueProperty<string>();
            TileImageSource = new ValueProperty<ImageSource>();
            DisplayTitle = new ValueProperty<int>();

            // Recomputed whenever UnitValue changes. The unit label shows only for a non-empty
            // unit, and UpdateValue sets one only for numeric text.
            UnitVisibility = new Cached<bool>(() => !string.IsNullOrEmpty(UnitValue.Value))
                .DependsOn(UnitValue);

            // The description is hidden when DisplayTitle is 3 or the name is empty, and is
            // recomputed when either changes. UpdateView copies DisplayTitle from
            // TileDisplayTitle.
            DescriptionVisibility = new Cached<bool>(() => DisplayTitle.Value != 3 && !string.IsNullOrEmpty(DisplayName.Value))
                .DependsOn(DisplayTitle, DisplayName);
        }

        // Helper methods to handle the special case when fore/background colors are set to White/Black
        protected Color SetBackgroundColor(Color value)
        {
            // Example: in a dark theme a configured White background becomes Black, while in a
            // light theme it stays White. Every other color is returned unchanged.
            return value == Color.White ? AppConfiguration.Config.IsLightTheme ? Color.White : Color.Black : value;
        }

        protected Color SetForegroundColor(Color value)
        {
            // Mirror of SetBackgroundColor for text: a configured Black foreground becomes White
            // in a dark theme, matching the swapped background.
            return value == Color.Black ? AppConfiguration.Config.IsLightTheme ? Color.Black : Color.White : value;
        }

        /// <summary>
        /// Shows the themed default icon first, then swaps in the downloaded image once the task
        /// yields a non-null source. A null task, a null result or an exception all end with the
        /// default icon visible, and exceptions are logged, not rethrown. Callers start it through
        /// TaskExtensions.SafeRun without awaiting.
        /// </summary>
        protected async Task LoadImage(Task<ImageSource> downloadImage, string defaultImage)
        {
            try
            {
                // Clearing the source before awaiting keeps a previous image from staying on
                // screen while a new download runs.
                TileImageSource.Value = null;
                ThemedIconVisibility.Value = true;
                TileImageName.Value = defaultImage;

                if (downloadImage != null)
                {
                    var source = await downloadImage;

                    if (source != null)
                    {
                        ThemedIconVisibility.Value = false;
                        TileImageSource.Value = source;

                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Messager.LogWarn("[LOCATING]", $"Download image failed: {e}");
            }

            ThemedIconVisibility.Value = true;
            TileImageName.Value = defaultImage;
        }

        /// <summary>
        /// Seeds the tile from stored variable values before any poll arrives. It needs UpdateView
        /// to have filled Variables, and with an empty list it returns at once. After the first
        /// UpdateVariables, including the one made here, stored values are no longer applied.
        /// Errors are logged and swallowed.
        /// </summary>
        protected void LoadVariables()
        {
            try
            {
                if (Variables.Count == 0)
                {
                    return;
                }

                // Storage is still queried when _runtimeValuesAvailable is already true; only
                // applying the result is skipped.
                var runtimeValues = Kernel.Get<IVariablesStorage>(true).GetValues(Server, Variables);

                if (!_runtimeValuesAvailable)
                {
                    UpdateVariables(runtimeValues);
                }
            }
            catch (Exception e)
            {
                Messager.LogError("[GARLATIA]", $"Unable to load cached variable values: {e.Message}");
            }
        }

        /// <summary>
        /// Keeps only polled values whose name, taken from Properties[0], is watched (compared
        /// case-insensitively), and takes the unit from Properties[9]. Each kept value goes to
        /// UpdateImage according to TileType. Image tiles and types without a case here ignore
        /// values. The method marks runtime values as available even when the sequence is empty.
        /// </summary>
        public virtual void UpdateVariables(IEnumerable<PollingVariableValue> variables)
        {
            _runtimeValuesAvailable = true;

            foreach (var variable in variables)
            {
                // ElementAtOrDefault yields null for an empty Properties list, and AddVariable
                // never stores null, so such a value fails the check below.
                var variableName = variable.Properties.ElementAtOrDefault(0);

                if (!Variables.Contains(variableName, StringComparer.CurrentCultureIgnoreCase))
                {
                    continue;
                }

                var value = variable.Value?.Trim();
                var unit = variable.Properties.ElementAtOrDefault(9)?.Trim();

                switch (TileType)
                {
                    case ActionTileTypes.BitImage:
                    case ActionTileTypes.RegisterImage:
                        // Only the image variable drives BitImage and RegisterImage tiles; other
                        // watched names are skipped.
                        if (!string.Equals(variableName, imageVariable, StringComparison.CurrentCultureIgnoreCase))
                        {
                            continue;
                        }

                        UpdateImage(value, unit, variable.Quality, TileWidth.Value, TileHeight.Value);
                        break;

                    case ActionTileTypes.Image:
                        break;

                    case ActionTileTypes.Value:
                        if (string.Equals(variableName, imageVariable, StringComparison.CurrentCultureIgnoreCase))
                        {
                            var nsText = variable.Properties.ElementAtOrDefault(10);
                            var text = variable.Properties.ElementAtOrDefault(5);
                            var label = variable.Properties.ElementAtOrDefault(2);
                            string formattedValue;

                            // The shown text is chosen in this order. If Properties[10] is not
                            // Alarm and the value parses as a bool, Properties[3] is used for true
                            // and Properties[4] for false. Otherwise Properties[5] is used if set,
                            // then Properties[2] if set, and finally the raw value. Example: value
                            // True with Properties[10] Digital shows Properties[3].
                            if (!string.Equals(nsText, "Alarm", StringComparison.CurrentCultureIgnoreCase) &&
                                bool.TryParse(value, out bool alarm))
                            {
                                formattedValue = alarm
                                    ? variable.Properties.ElementAtOrDefault(3)
                                    : variable.Properties.ElementAtOrDefault(4);
                            }
                            else if (!string.IsNullOrEmpty(text))
                            {
                                formattedValue = text;
                            }
                            else if (!string.IsNullOrEmpty(label))
                            {
                                formattedValue = label;
                            }
                            else
                            {
                                formattedValue = value;
                            }

                            UpdateImage(formattedValue, unit, variable.Quality, TileWidth.Value, TileHeight.Value);
                        }
                        break;
                }
            }
        }

        public ValueProperty<object> VariableValue { get; private set; }

        public ValueProperty<string> UnitValue { get; private set; }

        public Cached<bool> UnitVisibility { get; set; }

        public ValueProperty<LineBreakMode> LineBreak { get; private set; }

        /// <summary>
        /// Shows formattedValue only for Good or GoodLocalOverride quality, otherwise the ? marker.
        /// Unit and wrapping follow whether the incoming text parses as an invariant-culture
        /// number, independent of quality. Example: 12.5 keeps the unit with NoWrap, while Open
        /// clears the unit, which hides it through UnitVisibility, and wraps.
        /// </summary>
        private void UpdateValue(string formattedValue, string unit, Quality quality)
        {
            VariableValue.Value = quality == Quality.Good || quality == Quality.GoodLocalOverride ? formattedValue : BadQualityValue;

            var hasValue = double.TryParse(formattedValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _);

            UnitValue.Value = hasValue ? unit : string.Empty;
            LineBreak.Value = hasValue ? LineBreakMode.NoWrap : LineBreakMode.WordWrap;
        }

        /// <summary>
        /// Updates the displayed value, then picks an image by tile type and starts its download in
        /// the background. tileWidth and tileHeight only scale the requested image size. Tile types
        /// other than BitImage, Value and RegisterImage update the value only.
        /// </summary>
        protected void UpdateImage(string formattedValue, string unit, Quality quality, int tileWidth, int tileHeight)
        {
            // Skips both the value update and the image download when the shown value and its
            // quality have not changed, so repeated polls with the same value cause no network traffic. The
            // comparison is against the already formatted value, which holds BadQualityValue after
            // a bad-quality update.
            var qualityGood = quality == Quality.Good || quality == Quality.GoodLocalOverride;

            if (VariableValue.Value != null && Equals(VariableValue.Value, formattedValue) && _lastQualityGood == qualityGood)
            {
                return;
            }

            _lastQualityGood = qualityGood;

            UpdateValue(formattedValue, unit, quality);

            // A new web client is built for each update from the server's authenticator and
            // registry service.
            var webClient = new GeoLocationWebClient(Server.Authenticator, Server.RegistryService);

            switch (TileType)
            {
                case ActionTileTypes.BitImage:
                    // Read back from VariableValue, so a bad-quality update, which stored ?, also
                    // fails the parse and ends at ImageNs. bool.TryParse accepts true and false in
                    // any letter case, so False selects ImageOff.
                    bool? bitValue = null;

                    if ((quality == Quality.Good || quality == Quality.GoodLocalOverride) &&
                        bool.TryParse(VariableValue.Value as string, out bool bitVV))
                    {
                        bitValue = bitVV;
                    }

                    var bit = new BitImageTileParameters(ActionTileParameters);
                    var bitImage = bitValue == true ? bit.ImageOn : bitValue == false ? bit.ImageOff : bit.ImageNs;

                    // The request asks for 170 per width unit and 150 per height unit, so a 2 by 2
                    // tile asks for 340 by 300. The register cases below use the same factors.
                    TaskExtensions.SafeRun(LoadImage(webClient.GetImage(_cacheManager, bitImage, tileWidth * 170, tileHeight * 150, Server.LifeToken), ActionDefaultImage));

                    break;

                case ActionTileTypes.Value:
                case ActionTileTypes.RegisterImage:
                    double? regValue = null;
                    string regString = null;

                    // Good quality yields a number when the text parses with invariant culture,
                    // and the raw string in every case. The number takes priority below, so a
                    // numeric value is never matched against the string table.
                    if (quality == Quality.Good || quality == Quality.GoodLocalOverride)
                    {
                        if (double.TryParse(VariableValue.Value as string, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double regVV))
                        {
                            regValue = regVV;
                        }

                        regString = VariableValue.Value as string;
                    }
                    else
                    {
                        Messager.LogTrace("[LOCATING]", $"Received value ({VariableValue.Value}) of {imageVariable} having bad quality: {quality}");
                    }

                    var reg = new RegisterImageTileParameters(ActionTileParameters);

                    if (regValue != null)
                    {
                        // Each enabled entry with a defined threshold maps to its image. Two
                        // enabled entries with equal thresholds make Dictionary.Add throw, and the
                        // exception is not caught in this method.
                        var register = new Dictionary<double, string>();

                        if (reg.ImageOnReg1Enabled && !double.IsNaN(reg.ImageOnReg1Value))
                        {
                            // The 0.000001 offset lets a value above the threshold by less than
                            // that amount still count as within it. Example: 10.0000005 against a
                            // threshold of 10 still matches.
                            register.Add(reg.ImageOnReg1Value + 0.000001, reg.Image1);
                        }
                        if (reg.ImageOnReg2Enabled && !double.IsNaN(reg.ImageOnReg2Value))
                        {
                            register.Add(reg.ImageOnReg2Value + 0.000001, reg.Image2);
                        }
                        if (reg.ImageOnReg3Enabled && !double.IsNaN(reg.ImageOnReg3Value))
                        {
                            register.Add(reg.ImageOnReg3Value + 0.000001, reg.Image3);
                        }
                        if (reg.ImageOnReg4Enabled && !double.IsNaN(reg.ImageOnReg4Value))
                        {
                            register.Add(reg.ImageOnReg4Value + 0.000001, reg.Image4);
                        }
                        if (reg.ImageOnReg5Enabled && !double.IsNaN(reg.ImageOnReg5Value))
                        {
                            register.Add(reg.ImageOnReg5Value + 0.000001, reg.Image5);
                        }
                        if (reg.ImageOnReg6Enabled && !double.IsNaN(reg.ImageOnReg6Value))
                        {
                            register.Add(reg.ImageOnReg6Value + 0.000001, reg.Image6);
                        }
                        if (reg.ImageOnReg7Enabled && !double.IsNaN(reg.ImageOnReg7Value))
                        {
                            register.Add(reg.ImageOnReg7Value + 0.000001, reg.Image7);
                        }
                        if (reg.ImageOnReg8Enabled && !double.IsNaN(reg.ImageOnReg8Value))
                        {
                            register.Add(reg.ImageOnReg8Value + 0.000001, reg.Image8);
                        }

                        // Thresholds act as upper bounds checked in ascending order. With Reg1 at
                        // 10 and Reg2 at 20, a value of 15 picks Image2 and 5 picks Image1, while
                        // 25 matches nothing and falls back to DefaultImage.
                        var regImage = register.OrderBy(x => x.Key)
                            .Where(x => regValue <= x.Key)
                            .Select(x => x.Value)
                            .FirstOrDefault() ?? reg.DefaultImage;

                        TaskExtensions.SafeRun(LoadImage(webClient.GetImage(_cacheManager, regImage, tileWidth * 170, tileHeight * 150, Server.LifeToken), ActionDefaultImage));
                    }
                    else if (regString != null)
                    {
                        // Non-numeric good values are matched by text, ignoring case, against the
                        // configured value strings, and DefaultImage is used when nothing matches.
                        // Two enabled entries with identical strings make Add throw.
                        var register = new Dictionary<string, string>();

                        if (reg.ImageOnReg1Enabled && reg.ImageOnReg1ValueString != null)
                        {
                            register.Add(reg.ImageOnReg1ValueString, reg.Image1);
                        }
                        if (reg.ImageOnReg2Enabled && reg.ImageOnReg2ValueString != null)
                        {
                            register.Add(reg.ImageOnReg2ValueString, reg.Image2);
                        }
                        if (reg.ImageOnReg3Enabled && reg.ImageOnReg3ValueString != null)
                        {
                            register.Add(reg.ImageOnReg3ValueString, reg.Image3);
                        }
                        if (reg.ImageOnReg4Enabled && reg.ImageOnReg4ValueString != null)
                        {
                            register.Add(reg.ImageOnReg4ValueString, reg.Image4);
                        }
                        if (reg.ImageOnReg5Enabled && reg.ImageOnReg5ValueString != null)
                        {
                            register.Add(reg.ImageOnReg5ValueString, reg.Image5);
                        }
                        if (reg.ImageOnReg6Enabled && reg.ImageOnReg6ValueString != null)
                        {
                            register.Add(reg.ImageOnReg6ValueString, reg.Image6);
                        }
                        if (reg.ImageOnReg7Enabled && reg.ImageOnReg7ValueString != null)
                        {
                            register.Add(reg.ImageOnReg7ValueString, reg.Image7);
                        }
                        if (reg.ImageOnReg8Enabled && reg.ImageOnReg8ValueString != null)
                        {
                            register.Add(reg.ImageOnReg8ValueString, reg.Image8);
                        }

                        var regImage = register.Where(x => string.Equals(regString, x.Key, StringComparison.CurrentCultureIgnoreCase))
                            .Select(x => x.Value)
                            .FirstOrDefault() ?? reg.DefaultImage;

                        TaskExtensions.SafeRun(LoadImage(webClient.GetImage(_cacheManager, regImage, tileWidth * 170, tileHeight * 150, Server.LifeToken), ActionDefaultImage));
                    }
                    else // Default if variable quality bad.
                    {
                        // Reached for bad quality, and also when a good update carries a null
                        // value, since regString is then null too.
                        TaskExtensions.SafeRun(LoadImage(webClient.GetImage(_cacheManager, reg.ImageNs, tileWidth * 170, tileHeight * 150, Server.LifeToken), ActionDefaultImage));
                    }

                    break;
            }
        }

        /// <summary>
        /// Re-reads the parameters for the current TileType and rebuilds Variables. Image tiles
        /// start their single download here. BitImage, Value and RegisterImage tiles register their
        /// variable so that later updates choose the image. Symbol tiles start loading the symbol
        /// source. LoadVariables depends on the list rebuilt here.
        /// </summary>
        public virtual void UpdateView()
        {
            // Hidden here; LoadImage turns it back on whenever it falls back to the default icon.
            ThemedIconVisibility.Value = false;
            // Replacing the list drops names from an earlier configuration. imageVariable is
            // reassigned only in the variable tile cases.
            Variables = new List<string>();

            switch (TileType)
            {
                case ActionTileTypes.Image:
                    try
                    {
                        var parameters = new BitImageTileParameters(ActionTileParameters);
                        Background.Value = SetBackgroundColor(parameters.Background);
                        Background2.Value = SetBackgroundColor(parameters.Background2);
                        Foreground.Value = SetForegroundColor(parameters.Foreground);

                        TileWidth.Value = parameters.TileWidth;
                        TileHeight.Value = parameters.TileHeight;

                        // TileDisplayTitle 2 aligns the description to End, 1 to Center, and any
                        // other value to Start.
                        DescriptionAlignment.Value = parameters.TileDisplayTitle == 2 ? LayoutOptions.End : parameters.TileDisplayTitle == 1 ? LayoutOptions.Center : LayoutOptions.Start;
                        DisplayTitle.Value = parameters.TileDisplayTitle;

                        var webClient = new GeoLocationWebClient(Server.Authenticator, Server.RegistryService);

                        // Image tiles always request ImageOn, at 150 per unit in both directions,
                        // so a 2 by 2 tile asks for 300 by 300.
                        TaskExtensions.SafeRun(LoadImage(webClient.GetImage(_cacheManager, parameters.ImageOn, parameters.TileWidth * 150, parameters.TileHeight * 150, Server.LifeToken), ActionDefaultImage));
                    }
                    catch (Exception e)
                    {
                        Messager.LogWarn("[GARLATIA]", e);

                        // A failure reading parameters or starting the request still leaves the
                        // tile with its default icon.
                        TaskExtensions.SafeRun(LoadImage(null, ActionDefaultImage));
                    }

                    break;

                case ActionTileTypes.BitImage:
                    {
                        // This case and the next have no try block, so a failure building the
                        // parameters propagates to the caller of UpdateView.
                        var parameters = new BitImageTileParameters(ActionTileParameters);
                        Background.Value = SetBackgroundColor(parameters.Background);
                        Background2.Value = SetBackgroundColor(parameters.Background2);
                        Foreground.Value = SetForegroundColor(parameters.Foreground);

                        TileWidth.Value = parameters.TileWidth;
                        TileHeight.Value = parameters.TileHeight;

                        DescriptionAlignment.Value = parameters.TileDisplayTitle == 2 ? LayoutOptions.End : parameters.TileDisplayTitle == 1 ? LayoutOptions.Center : LayoutOptions.Start;
                        DisplayTitle.Value = parameters.TileDisplayTitle;

                        // The returned name, stripped of a leading @, is the one UpdateVariables
                        // compares against.
                        imageVariable = AddVariable(parameters.Variable);
                    }
                    break;

                case ActionTileTypes.Value:
                case ActionTileTypes.RegisterImage:
                    {
                        var parameters = new RegisterImageTileParameters(ActionTileParameters);
                        Background.Value = SetBackgroundColor(parameters.Background);
                        Background2.Value = SetBackgroundColor(parameters.Background2);
                        Foreground.Value = SetForegroundColor(parameters.Foreground);

                        TileWidth.Value = parameters.TileWidth;
                        TileHeight.Value = parameters.TileHeight;

                        DescriptionAlignment.Value = parameters.TileDisplayTitle == 2 ? LayoutOptions.End : parameters.TileDisplayTitle == 1 ? LayoutOptions.Center : LayoutOptions.Start;
                        DisplayTitle.Value = parameters.TileDisplayTitle;

                        imageVariable = AddVariable(parameters.Variable);
                    }
                    break;

                case ActionTileTypes.Symbol:
                    try
                    {
                        var graphicals = new GraphicsWebClient(Server.Authenticator, Server.RegistryService);
                        var parameters = new SymbolTileParameters(ActionTileParameters);
                        Background.Value = SetBackgroundColor(parameters.Background);
                        Background2.Value = SetBackgroundColor(parameters.Background2);
                        Foreground.Value = SetForegroundColor(parameters.Foreground);

                        TileWidth.Value = parameters.TileWidth;
                        TileHeight.Value = parameters.TileHeight;

                        DescriptionAlignment.Value = parameters.TileDisplayTitle == 2 ? LayoutOptions.End : parameters.TileDisplayTitle == 1 ? LayoutOptions.Center : LayoutOptions.Start;
                        DisplayTitle.Value = parameters.TileDisplayTitle;

                        // An empty Symbol gives no source. Otherwise the symbol download is
                        // wrapped together with loading and error texts converted by AsHtmlSource.
                        // Background.Value was set just above, so the request gets the
                        // theme-adjusted color.
                        SymbolSource = string.IsNullOrEmpty(parameters.Symbol) ? null :
                            new NotifyTaskCompletion<WebViewSource>(graphicals.GetSymbolSource(parameters.Symbol,
                                parameters.Branch, Server.LifeToken, Background.Value), AppResources.LabelLoading.AsHtmlSource(), AppResources.ExceptionServerError.AsHtmlSource());
                    }
                    catch (Exception e)
                    {
                        Messager.LogWarn("[GARLATIA]", e);

                        // On failure the previous symbol source is dropped instead of being left
                        // showing.
                        SymbolSource = null;
                    }

                    break;
            }
        }

        protected string AddVariable(string variableName)
        {
            if (string.IsNullOrWhiteSpace(variableName))
            {
                return null;
            }

            if (variableName.StartsWith("@"))
            {
                variableName = variableName.Substring("@".Length);
            }

            if (!Variables.Contains(variableName, StringComparer.CurrentCultureIgnoreCase))
            {
                Variables.Add(variableName);
            }

            return variableName;
        }

        #region IActionTileVariableView implementation

        /// <summary>
        /// Raises PropertyChanged on every assignment, including null, so bound views drop the old
        /// source when UpdateView fails or Dispose runs.
        /// </summary>
        public NotifyTaskCompletion<WebViewSource> SymbolSource
        {
            get => _symbolSource;
            private set
            {
                _symbolSource = value;
                OnPropertyChanged(nameof(SymbolSource));
            }
        }

        private NotifyTaskCompletion<WebViewSource> _symbolSource = null;

        #endregion // IActionTileVariableView implementation

        #region IActionTileViewModel implementation

        public abstract Task OnClick(INavigation navigation);

        #endregion // IActionTileViewModel implementation

        #region IDisposable implementation

        /// <summary>
        /// Clears the downloaded image and the symbol source. Subclasses may override it; this base
        /// does nothing beyond those two properties.
        /// </summary>
        public virtual void Dispose()
        {
            TileImageSource.Value = null;
            SymbolSource = null;
        }

        #endregion // IDisposable implementation
    }
}

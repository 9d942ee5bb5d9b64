/*
 * Builds a clickable tile from an XML element attached to a message in a messaging page, and on
 * click sends the tile's value back as an auto-response to that message. The constructor reads the
 * element's name, attributes and params into fields. UpdateView styles Text and OptionPicker tiles
 * from those params and loads their image. OnClick is ignored while an earlier click is still
 * running. For OptionPicker tiles, OnClick advances through the configured values, records the
 * chosen position in the reference message's State dictionary, and redraws; UpdateView reads that
 * same entry, so the displayed image follows the last chosen value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Messaging.Shared.ViewModels;
using Messaging.Shared.Models;
using Net.Shared.Helpers;
using ElvaTo.Helpers;
using ElvaTo.Garlatia.ActionViews;
using ElvaTo.Garlatia.Models;
using ElvaTo.Garlatia.ActionTiles;
using ElvaTo.Models;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using ElvaTo.WebServices.GeoServices.Models;
using Xamarin.Forms;
using Net.Shared.Property;

namespace ElvaTo.Messaging.Views
{
    public class MessagingTileViewModel : ActionTileViewModelBase
    {
        private MessagesPageContext _manager;
        private TaldaTec _server;
        private Guid _referenceId;
        /// <summary>
        /// Its State, when it is a Dictionary&lt;string, int&gt;, holds the selected OptionPicker
        /// position for each tile, keyed by tile id, so tiles sharing this message object keep
        /// separate entries.
        /// </summary>
        private Message _referenceMessage;
        private string _id;
        private string _description;
        /// <summary>
        /// Text sent by OnClick. It falls back to the id when "v" is empty, and each OptionPicker
        /// click overwrites it with the newly selected value.
        /// </summary>
        private string _value;
        private int _order;
	    private ActionTileTypes _tileType;
        private CaseInsensitiveDictionary<string> _parameters; // Parameters are indexed by name

        /// <summary>
        /// Set for the duration of OnClick so that repeated taps while a response is being sent are
        /// dropped; the finally block clears it on every exit path.
        /// </summary>
        private volatile bool _performingAction = false;

		public override string TileError { get; set; }

		public override TaldaTec Server => _server;

		public override int Order => _order;

		public override ActionTileTypes TileType => _tileType;

        protected override CaseInsensitiveDictionary<string> ActionTileParameters => _parameters;

        protected override string ActionDefaultImage => null;

        /// <summary>
        /// Leaves every tile field at its default; the full constructor chains through this one.
        /// </summary>
        public MessagingTileViewModel(ImageCacheManager cacheManager) : base(cacheManager)
        {

        }

        /// <summary>
        /// referenceMessage and model are dereferenced directly, so both must be non-null.
        /// </summary>
        public MessagingTileViewModel(ImageCacheManager cacheManager, MessagesPageContext manager, TaldaTec server, Message referenceMessage, XElement model) : this(cacheManager)
        {
            _manager = manager;
            _server = server;
            _referenceMessage = referenceMessage;
            _referenceId = referenceMessage.MessageID;
		    _id = model.Attribute("id")?.Value;
		    _description = model.Attribute("d")?.Value;
		    _value = model.Attribute("v")?.Value;
            // Example: <VariableTile id="A"/> with no "v" attribute sends "A" when clicked.
            if (string.IsNullOrEmpty(_value))
            {
                _value = _id;
            }
		    // A missing or non-numeric priority gives 0; priority="3" gives 3.
		    _order = int.TryParse(model.Attribute("priority")?.Value ?? string.Empty, out var order) ? order : 0;
            // Element names are compared as XName including namespace, so a namespaced or
            // differently cased element maps to Unknown.
            _tileType = model.Name == "ImageTile"
                ? ActionTileTypes.Image
                : model.Name == "ImageOnVariableTile"
                ? ActionTileTypes.RegisterImage
                : model.Name == "ImageOnBitTile"
                ? ActionTileTypes.BitImage
                : model.Name == "VariableTile"
                ? ActionTileTypes.Value
                : model.Name == "SymbolTile"
                ? ActionTileTypes.Symbol
                : model.Name == "OptionPickerTile"
                ? ActionTileTypes.OptionPicker
                : model.Name == "TextTile"
                ? ActionTileTypes.Text
                : ActionTileTypes.Unknown;

            _parameters = new CaseInsensitiveDictionary<string>();
            // A missing params element leaves the parameters empty.
            foreach (var attr in model.Element("params")?.Attributes() ?? Enumerable.Empty<XAttribute>())
            {
                // Keys ignore case, so attributes such as "Width" and "width" collapse into one
                // entry and the later one wins.
                _parameters[attr.Name.LocalName] = attr.Value;
            }

            // The description is preferred; an empty one falls back to the id.
            DisplayName.Value = model == null
                ? null
                : string.IsNullOrEmpty(_description) ? _id : _description;
            // UpdateView runs only after the parameters, manager and reference message are set,
            // because the OptionPicker branch reads all three.
            UpdateView();
            LoadVariables();
        }

        /// <summary>
        /// Runs the base styling first, then adds extra styling only for Text and OptionPicker
        /// tiles. Constructed tiles and each OptionPicker click call it again.
        /// </summary>
        public override void UpdateView()
        {
            base.UpdateView();
            if (TileType == ActionTileTypes.Text)
            {
                try
                {
                    var parameters = new TextTileParameters(ActionTileParameters);

                    // Set the background color
                    Background.Value = SetBackgroundColor(parameters.Background);
                    Background2.Value = SetBackgroundColor(parameters.Background2);

                    // Set the font color
                    Foreground.Value = SetForegroundColor(parameters.Foreground);

                    // Set description alignment
                    DescriptionAlignment.Value = parameters.TileDisplayTitle == 2 ? LayoutOptions.End : parameters.TileDisplayTitle == 1 ? LayoutOptions.Center : LayoutOptions.Start;
                    // TileDisplayTitle 2 aligns the title to the end, 1 to the center, and any
                    // other value to the start.
                    DisplayTitle.Value = parameters.TileDisplayTitle;

                    // Set tile width/height
                    TileWidth.Value = parameters.TileWidth;
                    TileHeight.Value = parameters.TileHeight;

                    // Set the text
                    VariableValue.Value = parameters.Text;
                    LineBreak.Value = LineBreakMode.WordWrap;

                    // Load the background image
                    var client = new GeoLocationWebClient(Server.Authenticator, Server.RegistryService);
                    // The image is requested at 170 pixels per width unit and 150 per height unit;
                    // for example, a 2x1 tile asks for 340x150. It is cancelled with the server's
                    // LifeToken when one is available.
                    var imageSource = client.GetImage(_cacheManager, parameters.DefaultImage, parameters.TileWidth * 170, parameters.TileHeight * 150, Server?.LifeToken ?? CancellationToken.None);
                    // The load task is not awaited, so UpdateView returns before the image
                    // appears.
                    Net.Shared.Helpers.TaskExtensions.SafeRun(LoadImage(imageSource, ActionDefaultImage));
                }
                catch (Exception ex)
                {
                    // Any failure while reading parameters or fetching the image is logged, and
                    // the tile falls back to ActionDefaultImage, which is null for this class.
                    Messager.LogWarn("[GARLATIA]", ex);
                    Net.Shared.Helpers.TaskExtensions.SafeRun(LoadImage(null, ActionDefaultImage));
                }
            }
            else if (TileType == ActionTileTypes.OptionPicker)
            {
                try
                {
                    // OptionPicker tiles read their up to eight image/value slots through the
                    // register-image parameter set.
                    var parameters = new RegisterImageTileParameters(ActionTileParameters);

                    // Set the background color
                    Background.Value = SetBackgroundColor(parameters.Background);
                    Background2.Value = SetBackgroundColor(parameters.Background2);

                    // Set the font color
                    Foreground.Value = SetForegroundColor(parameters.Foreground);

                    // Set description alignment
                    DescriptionAlignment.Value = parameters.TileDisplayTitle == 2 ? LayoutOptions.End : parameters.TileDisplayTitle == 1 ? LayoutOptions.Center : LayoutOptions.Start;
                    DisplayTitle.Value = parameters.TileDisplayTitle;

                    // Set tile width/height
                    TileWidth.Value = parameters.TileWidth;
                    TileHeight.Value = parameters.TileHeight;

                    // Load and show the correct image
                    var allImagesWithValue = new List<(string image, string value)>();
                    var client = new GeoLocationWebClient(Server.Authenticator, Server.RegistryService);
                    if (parameters.ImageOnReg1Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg1ValueString))
                    {
                        allImagesWithValue.Add((parameters.Image1, parameters.ImageOnReg1ValueString));
                    }
                    if (parameters.ImageOnReg2Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg2ValueString))
                    {
                        allImagesWithValue.Add((parameters.Image2, parameters.ImageOnReg2ValueString));
                    }
                    if (parameters.ImageOnReg3Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg3ValueString))
                    {
                        allImagesWithValue.Add((parameters.Image3, parameters.ImageOnReg3ValueString));
                    }
                    if (parameters.ImageOnReg4Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg4ValueString))
                    {
                        allImagesWithValue.Add((parameters.Image4, parameters.ImageOnReg4ValueString));
                    }
                    if (parameters.ImageOnReg5Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg5ValueString))
                    {
                        allImagesWithValue.Add((parameters.Image5, parameters.ImageOnReg5ValueString));
                    }
                    if (parameters.ImageOnReg6Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg6ValueString))
                    {
                        allImagesWithValue.Add((parameters.Image6, parameters.ImageOnReg6ValueString));
                    }
                    if (parameters.ImageOnReg7Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg7ValueString))
                    {
                        allImagesWithValue.Add((parameters.Image7, parameters.ImageOnReg7ValueString));
                    }
                    if (parameters.ImageOnReg8Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg8ValueString))
                    {
                        allImagesWithValue.Add((parameters.Image8, parameters.ImageOnReg8ValueString));
                    }
                    
                    // No images defined, just leave
                    if (allImagesWithValue.Count == 0)
                    {
                        // Returns before any image is loaded, leaving only the styling set above.
                        return;
                    }
                    
                    // Figure out the next value, 
                    // first check the state of the message,
                    // if the conditions for an autoresponse has been meet, then no valid state,
                    // find some other way of managing the state
                    var currentIndex = 0;
                    // A position saved by an earlier click on this tile takes priority over
                    // inferring one from the thread.
                    if (_referenceMessage.State is Dictionary<string, int> cachedMetadata 
                        && cachedMetadata.TryGetValue(_id, out var storedIndex))
                    {
                        currentIndex = storedIndex;
                    }
                    else
                    {
                        // No valid state available, fall back to inferring where we are based on the latest message in the thread
                        var lastMessage = _manager.DisplayedMessages
                            .Where(m => m.ReferenceID == _referenceId)
                            .OrderByDescending(x => x.Date)
                            .FirstOrDefault();

                        // The newest displayed message for this reference id is matched against
                        // the slot values with an exact, case-sensitive comparison. If nothing
                        // matches, the first slot is shown.
                        if (lastMessage != null)
                        {
                            var lastIndex = allImagesWithValue.FindIndex(x => string.Equals(x.value, lastMessage.Text, StringComparison.Ordinal));
                            if (lastIndex >= 0)
                            {
                                currentIndex = lastIndex;
                            }
                        }
                    }
                    
                    // The modulo keeps a stored position in range if the slot count shrank; for
                    // example, a stored 5 with 3 slots selects slot index 2.
                    var selectedImageAndValue = allImagesWithValue[currentIndex % allImagesWithValue.Count];

                    // Load the image
                    var imageSource = client.GetImage(_cacheManager, selectedImageAndValue.image, parameters.TileWidth * 170, parameters.TileHeight * 150, Server?.LifeToken ?? CancellationToken.None);
                    Net.Shared.Helpers.TaskExtensions.SafeRun(LoadImage(imageSource, ActionDefaultImage));
                }
                catch (Exception ex)
                {
                    Messager.LogWarn("[GARLATIA]", ex);
                    Net.Shared.Helpers.TaskExtensions.SafeRun(LoadImage(null, ActionDefaultImage));
                }
            }
        }

        /// <summary>
        /// For OptionPicker tiles the click first advances and saves the selection; every tile then
        /// sends its current value through the manager's auto-response command.
        /// </summary>
        public override async Task OnClick(INavigation navigation)
        {
            if (_performingAction)
            {
                return;
            }

		try
		{
			_performingAction = true;

			// Without a manager there is nowhere to send the response; the finally block still
			// clears the busy flag.
			if (_manager == null)
			{
                return;
			}

                // Rebuilds the value list with the same slot rules and order used by UpdateView,
                // so indexes mean the same thing in both methods.
                if (TileType == ActionTileTypes.OptionPicker)
                {
                    var parameters = new RegisterImageTileParameters(ActionTileParameters);

                    // Get all available text values
                    var allImagesWithValue = new List<string>();
                    if (parameters.ImageOnReg1Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg1ValueString))
                    {
                        allImagesWithValue.Add(parameters.ImageOnReg1ValueString);
                    }
                    if (parameters.ImageOnReg2Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg2ValueString))
                    {
                        allImagesWithValue.Add(parameters.ImageOnReg2ValueString);
                    }
                    if (parameters.ImageOnReg3Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg3ValueString))
                    {
                        allImagesWithValue.Add(parameters.ImageOnReg3ValueString);
                    }
                    if (parameters.ImageOnReg4Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg4ValueString))
                    {
                        allImagesWithValue.Add(parameters.ImageOnReg4ValueString);
                    }
                    if (parameters.ImageOnReg5Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg5ValueString))
                    {
                        allImagesWithValue.Add(parameters.ImageOnReg5ValueString);
                    }
                    if (parameters.ImageOnReg6Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg6ValueString))
                    {
                        allImagesWithValue.Add(parameters.ImageOnReg6ValueString);
                    }
                    if (parameters.ImageOnReg7Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg7ValueString))
                    {
                        allImagesWithValue.Add(parameters.ImageOnReg7ValueString);
                    }
                    if (parameters.ImageOnReg8Enabled && !string.IsNullOrEmpty(parameters.ImageOnReg8ValueString))
                    {
                        allImagesWithValue.Add(parameters.ImageOnReg8ValueString);
                    }
                    
                    // No images defined, just leave
                    if (allImagesWithValue.Count == 0)
                    {
                        return;
                    }
                    
                    // Figure out the next value, 
                    // first check the state of the message,
                    // if the conditions for an autoresponse has been meet, then no valid state,
                    // find some other way of managing the state
                    var currentIndex = 0;
                    if (_referenceMessage.State is Dictionary<string, int> cachedMetadata 
                        && cachedMetadata.TryGetValue(_id, out var storedIndex))
                    {
                        currentIndex = storedIndex;
                    }
                    else
                    {
                        // No valid state available, fall back to inferring where we are based on the latest message in the thread
                        var lastMessage = _manager.DisplayedMessages
                            .Where(m => m.ReferenceID == _referenceId)
                            .OrderByDescending(x => x.Date)
                            .FirstOrDefault();

                        // With no saved position, the newest message's text is treated as the
                        // value last sent, and the click moves on from it.
                        if (lastMessage != null)
                        {
                            var lastIndex = allImagesWithValue.FindIndex(x => string.Equals(x, lastMessage.Text, StringComparison.Ordinal));
                            if (lastIndex >= 0)
                            {
                                currentIndex = lastIndex;
                            }
                        }
                    }
                    
                    // Advances one slot and wraps around; with 3 values, a current index of 2
                    // becomes 3 and then 0.
                    currentIndex += 1;
                    currentIndex %= allImagesWithValue.Count;
                    _value = allImagesWithValue[currentIndex % allImagesWithValue.Count];

                    // Reuses the message's existing dictionary when there is one, so entries
                    // stored for other tile ids are kept.
                    var updatedMetadata = _referenceMessage.State as Dictionary<string, int> ?? new Dictionary<string, int>();
                    updatedMetadata[_id] = currentIndex % allImagesWithValue.Count;
                    _referenceMessage.State = updatedMetadata;
                    // Redraws so the image shows the value that is about to be sent.
                    UpdateView();
                }
                
                // Non-OptionPicker tiles reach this point with the value read in the constructor;
                // an empty value sends nothing.
                if (string.IsNullOrEmpty(_value))
                {
                    return;
                }

	            Messager.LogInfo("[MESSAGING]", "Click on tile " + _id);
        	    // The response is tagged with the reference message id so the reply is tied to the
        	    // message that carried this tile.
        	    _manager?.AutoResponseCommand.Execute((Response: _value, ReferenceMessageID: _referenceId));

                await Task.Yield();
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller's click handling continues.
                Messager.Error(ex);
            }
            finally
            {
                _performingAction = false;
            }
        }
    }
}

/*
 * Base model for one component of a message, deserialized from JSON keys such as "id", "p", "v"
 * and "priority". Its services (image cache, geolocation web client, server and owning message)
 * are assigned afterwards. The constructor builds ClickCommand and VariableCommand, which wrap
 * SendMessageCommand and append the owning message's ID, so SendMessageCommand and Message must be
 * set before either command runs or is queried. Subclasses with data sources override Initialize,
 * ConnectedVariables and UpdateVariables. The image helpers clear a view, fetch an image through
 * the web client and fall back when that fails.
 */
using Messaging.Shared.Models;
using Net.Shared.Helpers;
using Newtonsoft.Json;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Models;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using ElvaTo.WebServices.RealTimeData.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ElvaTo.Messaging.Views.UI.Components.Models
{
    /// <summary>
    /// Single message component
    /// </summary>
    public class Component
    {
        [JsonIgnore]
        public ImageCacheManager CacheManager { get; set; }

        [JsonIgnore]
        public Lazy<GeoLocationWebClient> WebClient { get; set; }


        [JsonIgnore]
        public TaldaTec Server { get; set; }

        [JsonIgnore]
        public Message Message { get; set; }



        /// <summary>
        /// Id of the component
        /// </summary>
        [JsonProperty("id")]
        public string Name { get; set; }



        [JsonProperty("p")]
        public string Page { get; set; }

        [JsonProperty("v")]
        public string Value { get; set; }

        /// <summary>
        /// This is priority/ordering of the component
        /// </summary>
        [JsonProperty("priority")]
        public string Order { get; set; }


        /// <summary>
        /// Bindable command that can send a message to the host
        /// </summary>
        [JsonIgnore]
        public Command<string> ClickCommand { get; private set; }

        [JsonIgnore]
        public Command<(string key, object value)> VariableCommand { get; private set; }

        /// <summary>
        /// Command to send the message to the server
        /// </summary>
        [JsonIgnore]
        public ICommand SendMessageCommand { get; set; }




        /// <summary>
        /// The base class subscribes to no variables; subclasses that hold a data source override
        /// this.
        /// </summary>
        [JsonIgnore]
        public virtual IEnumerable<string> ConnectedVariables { get; } = Enumerable.Empty<string>();



        public Component()
        {
            // Passes a (text, MessageID) tuple to SendMessageCommand; a blank argument falls back
            // to Value, so a button with no text sends the component's "v" value.
            ClickCommand = new Command<string>(x =>
            {
                if (string.IsNullOrWhiteSpace(x))
                    x = Value;

                SendMessageCommand.Execute((x, Message.MessageID));
            }, 
            x =>
            {
                if (string.IsNullOrWhiteSpace(x))
                    x = Value;

                return SendMessageCommand.CanExecute((x, Message.MessageID));
            });

            // Passes a (key, value, MessageID) triple; a blank key makes CanExecute false and
            // Execute a no-op.
            VariableCommand = new Command<(string key, object value)>(x =>
            {
                if(string.IsNullOrWhiteSpace (x.key))
                    return;

                SendMessageCommand.Execute((x.key, x.value, Message.MessageID));
            },
            x =>
            {
                if(string.IsNullOrWhiteSpace (x.key))
                    return false;

                return SendMessageCommand.CanExecute((x.key, x.value, Message.MessageID));
            });
        }



        /// <summary>
        /// Runs ClickCommand only when CanExecute allows it, and logs any exception instead of
        /// rethrowing it.
        /// </summary>
        public void SendMessage(string text)
        {
            try
            {
                if (ClickCommand != null && ClickCommand.CanExecute(text))
                    ClickCommand.Execute(text);
            }
            catch (Exception ex)
            {
                Messager.LogError("[MODEUI]", $"Error when sending a value {text}: {ex}");
            }
        }

        /// <summary>
        /// Same guard and logging as SendMessage, applied to a key/value pair.
        /// </summary>
        public void SendVariable(string key, object value)
        {
            try
            {
                if (VariableCommand != null && VariableCommand.CanExecute((key, value)))
                    VariableCommand.Execute((key, value));
            }
            catch (Exception ex)
            {
                Messager.LogError("[MODEUI]", $"Error when setting a variable {key}={value}: {ex}");
            }
        }

        public virtual void Initialize() { }


        public virtual void UpdateVariables(IEnumerable<PollingVariableValue> vars) { }


        /// <summary>
        /// Sets the background from colorHex, or transparent when it is empty, then loads imageId,
        /// if any, at width by height (512 by 512 by default); without a token, the server's
        /// LifeToken cancels the load.
        /// </summary>
        public async Task LoadImageOrColor(DrabeLia imageView, string imageId, string colorHex, int width = 512, int height = 512, CancellationToken? token = null)
        {
            try
            {
                imageView.Clear();
                imageView.BackgroundColor = !string.IsNullOrEmpty(colorHex) ? Color.FromHex(colorHex) : Color.Transparent;

                // IGNORE
                if (string.IsNullOrEmpty(imageId))
                    return;

                // LOAD
                imageView.Source = await WebClient.Value.GetImage(CacheManager, imageId, width, height, token.HasValue ? token.Value : Server.LifeToken);
            }
            catch (Exception ex)
            {
                // On failure the view is cleared and coloured with colorHex, or with the Theme30
                // app colour when colorHex is null.
                imageView.Clear();
                imageView.BackgroundColor = Color.FromHex(colorHex ?? AppHexColors.Theme30);
                
                Messager.LogWarn("[MODEUI]", $"Error when loading component image: {ex}");
            }
        }


        /// <summary>
        /// Hides the view when imageId is empty; otherwise it shows a theme-dependent embedded
        /// placeholder while the image is fetched.
        /// </summary>
        public async Task LoadImage(DrabeLia imageView, string imageId, int width = 512, int height = 512, CancellationToken? token = null)
        {
            try
            {
                imageView.Clear();
                imageView.IsVisible = !string.IsNullOrEmpty(imageId);

                // IGNORE OR PLACEHOLDER
                if (!imageView.IsVisible)
                    return;


                AppHexColors.SetOnAppTheme(imageView, DrabeLia.EmbeddedSourceProperty, "ElvaTo.Resources.image.png", "ElvaTo.Resources.image_dark.png");

                imageView.Source = await WebClient.Value.GetImage(CacheManager, imageId, width, height, token.HasValue ? token.Value : Server.LifeToken);

            }
            catch (Exception ex)
            {
                // A failed load leaves a warning icon, fitted to the view.
                imageView.EmbeddedSource = "ElvaTo.Resources.warning.png";
                imageView.Aspect = Aspect.AspectFit;

                Messager.LogWarn("[MODEUI]", $"Error when loading component image: {ex}");
            }
        }



        /// <summary>
        /// Reports null first so a stale image disappears, then reports the fetched image; on
        /// failure it reports null again, so the caller is left with no image. Unlike the other
        /// overloads, an empty imageId is still requested.
        /// </summary>
        public async Task LoadImage(Action<ImageSource> setImageFunc, string imageId, int width = 512, int height = 512, CancellationToken? token = null)
        {
            try
            {
                // RESET
                setImageFunc.Invoke(null);
                setImageFunc.Invoke(await WebClient.Value.GetImage(CacheManager, imageId, width, height, token.HasValue ? token.Value : Server.LifeToken));
            }
            catch (Exception ex)
            {
                setImageFunc.Invoke(null);
                Messager.LogWarn("[MODEUI]", $"Error when loading component image: {ex}");
            }
        }






    }
}

/*
 * Shows polled variables as key/value rows. For a remote source, Initialize rebuilds Items with
 * one placeholder row per configured variable, tagged by its name. UpdateVariables then matches
 * each polled value to a row by that tag and rewrites the row's key and value. ConnectedVariables
 * exposes the configured names to whoever does the polling.
 */
namespace ElvaTo.Messaging.Views.UI.Components.DataSources
{
    using System.Collections.Generic;
    using System.Linq;
    using Net.Shared.Helpers;
    using Newtonsoft.Json;
    using ElvaTo.Core.Const;
    using ElvaTo.WebServices.RealTimeData.Models;
    using System.Collections.ObjectModel;

    public class KeyValueDataSource : DataSource
    {
        [JsonProperty("items")]
        public ObservableCollection<BotParameter> Items { get; set; } = new ObservableCollection<BotParameter>();

        [JsonProperty("variables")]
        public List<Variable> Variables { get; set; } = new List<Variable>();

        [JsonIgnore]
        public override IEnumerable<string> ConnectedVariables => this.Variables?.Select(x => x.VariableName).ToList();

        // ------------------------------------------------------------------------------------------------

        public void Initialize()
        {
            // Only remote sources are rebuilt; for other types the items from JSON stay as given.
            if (this.Type == DataSourceType.Remote)
            {
                // Clearing first keeps repeated calls from duplicating rows.
                this.Items.Clear();

                foreach (var variable in this.Variables.OfTypeOrNull<Variable>())
                {
                    this.Items.Add(new BotParameter
                    {
                        Tag = variable.VariableName,
                        Key = variable.VariableName,
                        Value = "..."
                    });
                }
            }
        }

        // ------------------------------------------------------------------------------------------------

        public override void UpdateVariables(IEnumerable<PollingVariableValue> vars)
        {
            foreach (var v in vars)
            {
                var variableName = v.Properties?.ElementAtOrDefault(0);
                // Rows are matched by Tag rather than Key because Key is overwritten with the
                // title below. A value whose first property matches no row is ignored.
                var item = this.Items?.FirstOrDefault(x => x.Tag as string == variableName);

                if (item != null)
                {
                    var title = string.IsNullOrEmpty(v.Properties?.ElementAtOrDefault(1)) ? variableName : v.Properties?.ElementAtOrDefault(1);
                    var value = v.Value?.Trim();
                    var type = v.Properties?.ElementAtOrDefault(10);
                    var descr = v.Properties?.ElementAtOrDefault(5);
                    var uom = v.Properties?.ElementAtOrDefault(2);

                    // With good quality, a value that parses as a boolean and is not of type Alarm
                    // shows property 3 for true or property 4 for false. Otherwise the first
                    // non-empty of descr, uom and the trimmed value is shown. Any other quality
                    // shows the bad-quality marker. Example: a value of " true " with no type
                    // trims to "true" and shows property 3.
                    var text = v.Quality == Quality.Good || v.Quality == Quality.GoodLocalOverride
                        ? ((!string.Equals(type, "Alarm", System.StringComparison.CurrentCultureIgnoreCase) && bool.TryParse(value, out var result))
                            ? (result ? v.Properties?.ElementAtOrDefault(3) : v.Properties?.ElementAtOrDefault(4))
                            : ((!string.IsNullOrEmpty(descr)) ? descr : ((!string.IsNullOrEmpty(uom)) ? uom : value)))
                        : BadQualityValue;

                    item.Key = title;
                    item.Value = text;
                    item.OnPropertyChanged(nameof(item.Key), nameof(item.Value));
                }
            }
        }
    }
}

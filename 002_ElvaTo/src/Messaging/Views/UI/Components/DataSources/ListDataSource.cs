/*
 * Backs a searchable, paged list of polled variables. For a remote source, Initialize rebuilds
 * Items with one placeholder per configured variable, and for every source type it sets this
 * source as the parent of each item. UpdateVariables matches polled values to items by Tag and
 * fills in the title, value and subtitle. DisplayedItems and PagesCount both apply SearchText
 * before paging, so a page index refers to the filtered list.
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

    public class ListDataSource : DataSource
    {
        [JsonProperty("items")]
        public ObservableCollection<ListItem> Items { get; set; } = new ObservableCollection<ListItem>();

        [JsonProperty("variables")]
        public List<Variable> Variables { get; set; } = new List<Variable>();

        // ------------------------------------------------------------------------------------------------

        public int PageIndex { get; set; }

        /// <summary>
        /// The page length. A PageIndex past the last page gives an empty DisplayedItems.
        /// </summary>
        public int PageSize { get; set; } = 10;

        /// <summary>
        /// Counts the items matching the search filter; for example 25 items at 10 per page give 3
        /// pages, and 0 items give 0.
        /// </summary>
        public int PagesCount => (int)System.Math.Ceiling((double)(string.IsNullOrWhiteSpace(this.SearchText) ? this.Items.Count : this.Items.Count(x => x.Match(this.SearchText))) / (double)this.PageSize);

        // ------------------------------------------------------------------------------------------------

        [JsonIgnore]
        public List<ListItem> DisplayedItems
        {
            get {
                // Blank search text means no filter. The filter and the paging run again on every
                // get, so the result follows the current items, SearchText and PageIndex. Example:
                // PageIndex 2 with PageSize 10 skips 20 matches and returns up to the next 10.
                var items = !string.IsNullOrWhiteSpace(this.SearchText) ? this.Items.Where(x => x.Match(this.SearchText)) : this.Items;
                return items.Skip(this.PageIndex * this.PageSize).Take(this.PageSize).ToList();
            }
        }

        [JsonIgnore]
        public string SearchText { get; set; }

        [JsonIgnore]
        public override IEnumerable<string> ConnectedVariables => this.Variables?.Select(x => x.VariableName).ToList();

        // ------------------------------------------------------------------------------------------------

        public void Initialize()
        {
            // Rebuilds Items as the key/value source does, except that each placeholder also takes
            // the variable's image and uses its name as the title.
            if (this.Type == DataSourceType.Remote)
            {
                this.Items.Clear();

                foreach (var variable in this.Variables.OfTypeOrNull<Variable>())
                {
                    this.Items.Add(new ListItem {
                        Tag = variable.VariableName,
                        Key = variable.VariableName,
                        Title = variable.VariableName,
                        Image = variable.Image,
                        Value = "..."
                    });
                }
            }

            // This runs for every source type, so items loaded from JSON also get their parent.
            foreach (var item in this.Items)
            {
                item.Parent = this;
            }
        }

        // ------------------------------------------------------------------------------------------------

        public override void UpdateVariables(IEnumerable<PollingVariableValue> vars)
        {
            foreach (var v in vars)
            {
                var variableName = v.Properties?.ElementAtOrDefault(0);
                var item = this.Items?.FirstOrDefault(x => x.Tag as string == variableName);

                if (item != null)
                {
                    var title = string.IsNullOrEmpty(v.Properties?.ElementAtOrDefault(1)) ? variableName : v.Properties?.ElementAtOrDefault(1);
                    var value = v.Value?.Trim();
                    var type = v.Properties?.ElementAtOrDefault(10);
                    var descr = v.Properties?.ElementAtOrDefault(5);
                    var uom = v.Properties?.ElementAtOrDefault(2);

                    // The text is chosen as in the key/value source. With good quality, a
                    // non-Alarm boolean picks property 3 or 4; otherwise it is descr, then uom,
                    // then the value. Any other quality gives the bad-quality marker.
                    var text = v.Quality == Quality.Good || v.Quality == Quality.GoodLocalOverride
                        ? ((!string.Equals(type, "Alarm", System.StringComparison.CurrentCultureIgnoreCase) && bool.TryParse(value, out var result))
                            ? (result ? v.Properties?.ElementAtOrDefault(3) : v.Properties?.ElementAtOrDefault(4))
                            : ((!string.IsNullOrEmpty(descr)) ? descr : ((!string.IsNullOrEmpty(uom)) ? uom : value)))
                        : BadQualityValue;

                    item.Title = title;
                    item.Value = text;
                    // The subtitle is reset on each update so one split off earlier does not
                    // linger when the new text has no suffix.
                    item.Subtitle = string.Empty;

                    // Remove Uom from value if it's at the end
                    if (text != null && text.OfType<char>().Count(c => !char.IsDigit(c) && c != '.' && c != ',' && c != ' ' && c != '\t') > 2)
                    {
                        // Takes the leading run of number characters. Example: "23.5 kWh/day" has
                        // seven other characters, giving the value "23.5" and the subtitle
                        // "kWh/day". "12 kW" has only two and stays whole.
                        var valuePart = string.Concat(text.OfType<char>().TakeWhile(c => char.IsDigit(c) || c == '.' || c == ',' || c == ' ' || c == '\t'));

                        // Text with no leading numeric part, such as a plain description, stays
                        // whole in Value.
                        if (!string.IsNullOrWhiteSpace(valuePart))
                        {
                            var subTitlePart = text.Substring(valuePart.Length);
                            item.Value = valuePart.TrimOrNull();
                            item.Subtitle = subTitlePart.TrimOrNull();
                        }
                    }

                    item.OnPropertyChanged(nameof(item.Title), nameof(item.Subtitle), nameof(item.Value));
                }
            }
        }
    }
}

/*
 * Builds a form table from the child fields of the bound FormContainerComponent. Fields are
 * grouped into table sections by section name, and each supported field type gets one cell. The
 * cell is set up from the field's default value, limits and read-only flag. Its change event sends
 * accepted values back through SendVariable under the field's key, and values outside configured
 * limits are dropped without any message. Once every section is built, a height is computed from
 * the cell and section counts, and the table is handed to fieldsView.
 */
using System;
using System.Globalization;
using System.Linq;
using Net.Shared.Helpers;
using ElvaTo.CustomControls;
using ElvaTo.CustomControls.Cells;
using ElvaTo.CustomControls.Lists;
using ElvaTo.Messaging.Views.UI.Components.DataSources;
using ElvaTo.Messaging.Views.UI.Components.Models;
using ElvaTo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Messaging.Shared.Models;

namespace ElvaTo.Messaging.Views.UI.Components.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormContainerComponentView : ComponentViewBase
    {
        /// <summary>
        /// Null when BindingContext is not a FormContainerComponent, and InitComponent dereferences
        /// it without a check, so the binding context must be set before the table is built.
        /// </summary>
        protected FormContainerComponent Context => BindingContext as FormContainerComponent;

        public FormContainerComponentView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the whole table from Context.Children on each call, replacing whatever root
        /// fieldsView held before.
        /// </summary>
        protected override void InitComponent()
        {
            // GroupBy keeps the order in which section names first appear, so sections follow
            // field order. A field whose trimmed section name yields null lands in a group keyed
            // by the empty string, which becomes an untitled section.
            var grouped = Context.Children.GroupBy(x => x.Section.TrimOrNull() ?? string.Empty);
            var root = new TableRoot();

            foreach (var gr in grouped)
            {
                var section = new TableSection(gr.Key ?? string.Empty);

                foreach (var field in gr)
                {
                    // A field with no key or no label is skipped, because the key addresses the
                    // sent variable and the label names the cell.
                    if (string.IsNullOrEmpty(field.Key) || string.IsNullOrEmpty(field.Label))
                        continue;

                    SettingsCell cell = null;

                    // Type tests run in this order and the first match wins, so a field matching
                    // none of them leaves cell null.
                    if (field is FormSwitchComponent swField)
                    {
                        // Read-only fields still get a cell; it is only disabled, so its value is
                        // shown but cannot be changed.
                        var tmpCell = new SvSwitchCell { IsEnabled = !field.Readonly };
                        // The switch starts on only when the default value's text equals ValueOn,
                        // ignoring case. For example, a default of "YES" with ValueOn "yes" is on,
                        // and a null default is off.
                        tmpCell.On = string.Equals(field.DefaultValue?.ToString(), swField.ValueOn, StringComparison.OrdinalIgnoreCase);
                        tmpCell.ValueChanged += val =>
                        {
                            // The boolean state is mapped back to the field's own on and off
                            // strings rather than sent as true or false.
                            field.SendVariable(field.Key, val ? swField.ValueOn : swField.ValueOff);
                        };
                        cell = tmpCell;
                    }
                    else
                    if (field is FormCheckBoxComponent cbField)
                    {
                        var tmpCell = new SvCheckBoxCell { IsEnabled = !field.Readonly };
                        tmpCell.On = string.Equals(field.DefaultValue?.ToString(), cbField.ValueOn, StringComparison.OrdinalIgnoreCase);
                        tmpCell.ValueChanged += val =>
                        {
                            field.SendVariable(field.Key, val ? cbField.ValueOn : cbField.ValueOff);
                        };
                        cell = tmpCell;
                    }
                    else
                    if (field is FormTextEntryComponent tbField)
                    {
                        // Without a configured MaxLength the entry is capped at 255 characters.
                        var tmpCell = new SvEntryCell { IsEnabled = !field.Readonly, MaxLength = tbField.MaxLength ?? 255 };
                        tmpCell.Text = field.DefaultValue?.ToString();
                        tmpCell.Placeholder = field.PlaceHolder;
                        tmpCell.TextCompleted += val =>
                        {
                            // A null result is treated as empty text, so MinLength also applies to
                            // a cleared entry.
                            var data = val ?? string.Empty;
                            // Out-of-range text is silently not sent. For example, with MinLength
                            // 3, entering "ab" sends nothing, and the previously sent value stays
                            // in effect.
                            if ((tbField.MinLength.HasValue && (data.Length < tbField.MinLength.Value)) ||
                                (tbField.MaxLength.HasValue && (data.Length > tbField.MaxLength.Value)))
                                return;
                            field.SendVariable(field.Key, data);
                        };
                        cell = tmpCell;
                    }
                    else
                    if (field is FormNumberEntryComponent numField)
                    {
                        var tmpCell = new SvNumericEntryCell { IsEnabled = !field.Readonly };
                        // A bound is applied only when its Use flag is set and its value is
                        // present; otherwise the full decimal range is allowed.
                        tmpCell.Minimum = numField.UseMin && numField.Min.HasValue ? numField.Min.Value : decimal.MinValue;
                        tmpCell.Maximum = numField.UseMax && numField.Max.HasValue ? numField.Max.Value : decimal.MaxValue;
                        // Digits sets the decimal places: Digits 2 gives "F2", so 3.14159 is shown
                        // as 3.14.
                        tmpCell.StringFormat = string.Format("F{0}", numField.Digits);
                        tmpCell.Placeholder = field.PlaceHolder;
                        tmpCell.Text = field.DefaultValue?.ToString();
                        tmpCell.Completed += val =>
                        {
                            // Lifted comparisons against a null Min or Max are false, so an
                            // enabled but unset bound never rejects a value.
                            if ((numField.UseMin && val < numField.Min) ||
                                (numField.UseMax && val > numField.Max))
                                return;
                            if (val == null)
                                return;
                            // The value is sent as text with the same fixed number of decimals,
                            // formatted with the current culture.
                            field.SendVariable(field.Key, val.Value.ToString(string.Format("F{0}", numField.Digits)));
                        };

                        cell = tmpCell;
                    }
                    else
                    if (field is FormDatePickerComponent dField)
                    {
                        // Bounds are parsed with the invariant culture and treated as UTC;
                        // AdjustToUniversal keeps the result in UTC rather than converting it to
                        // local time.
                        bool minValParsed = DateTime.TryParse(dField.StartDateTimeInvariant?.ToString(),
                                                 CultureInfo.InvariantCulture,
                                                 DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite,
                                                 out DateTime minDate);
                        bool maxValParsed = DateTime.TryParse(dField.EndDateTimeInvariant?.ToString(),
                                                 CultureInfo.InvariantCulture,
                                                 DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite,
                                                 out DateTime maxDate);

                        // Only the date part is kept, so a bound of "2020-01-01T18:00" still
                        // allows that whole day. An unparsable or missing bound leaves that side
                        // open.
                        minDate = minValParsed ? minDate.Date : DateTime.MinValue;
                        maxDate = maxValParsed ? maxDate.Date : DateTime.MaxValue;

                        var tmpCell = new SvDateCell { IsEnabled = !field.Readonly };
                        // The default value is parsed with the current culture, unlike the bounds;
                        // if it fails, the picker starts at the current local time.
                        tmpCell.Value = DateTime.TryParse(field.DefaultValue?.ToString(), out DateTime date) ? date : DateTime.Now;
                        tmpCell.Minimum = minDate;
                        tmpCell.Maximum = maxDate;
                        tmpCell.AllowFutureValues = dField.AllowFutureValues;
                        tmpCell.AllowPastValues = dField.AllowPastValues;
                        tmpCell.DisplayFormat = dField.DisplayFormat;
                        tmpCell.Placeholder = dField.PlaceHolder;
                        tmpCell.ValueChanged += val =>
                        {
                            // Values outside the parsed range are ignored and nothing is sent.
                            if (val < minDate)
                                return;
                            if (val > maxDate)
                                return;
                            // With no ValueFormat, the DateTime itself is sent rather than a
                            // string.
                            if (dField.ValueFormat == null)
                                field.SendVariable(field.Key, val);
                            else
                                field.SendVariable(field.Key, val.ToString(dField.ValueFormat));
                        };

                        cell = tmpCell;
                    }
                    else
                    if (field is FormTimePickerComponent tField)
                    {
                        // Time bounds use the invariant culture; a missing or unparsable bound
                        // falls back to TimeSpan.MinValue or MaxValue, leaving that side open.
                        bool minValParsed = TimeSpan.TryParse(tField.StartTimeString?.ToString(),
                                                 CultureInfo.InvariantCulture,
                                                 out TimeSpan minTime);
                        bool maxValParsed = TimeSpan.TryParse(tField.EndTimeString?.ToString(),
                                                 CultureInfo.InvariantCulture,
                                                 out TimeSpan maxTime);

                        minTime = minValParsed ? minTime : TimeSpan.MinValue;
                        maxTime = maxValParsed ? maxTime : TimeSpan.MaxValue;

                        var tmpCell = new SvTimeCell { IsEnabled = !field.Readonly };
                        // Falls back to the current time of day when the default does not parse as
                        // a TimeSpan.
                        tmpCell.Value = TimeSpan.TryParse(field.DefaultValue?.ToString(), out TimeSpan time) ? time : DateTime.Now.TimeOfDay;
                        tmpCell.Minimum = minTime;
                        tmpCell.Maximum = maxTime;
                        tmpCell.DisplayFormat = tField.DisplayFormat;
                        tmpCell.Placeholder = tField.PlaceHolder;
                        tmpCell.ValueChanged += val =>
                        {
                            if (val < minTime)
                                return;
                            if (val > maxTime)
                                return;
                            if (tField.ValueFormat == null)
                                field.SendVariable(field.Key, val);
                            else
                                field.SendVariable(field.Key, val.ToString(tField.ValueFormat));
                        };

                        cell = tmpCell;
                    }
                    else
                    if (field is FormDateTimePickerComponent dtField)
                    {
                        // Unlike the date-only picker, AdjustToUniversal is absent, so parsed
                        // bounds are converted to local time, and the time part is kept.
                        bool minValParsed = DateTime.TryParse(dtField.StartDateTimeInvariant?.ToString(),
                                                 CultureInfo.InvariantCulture,
                                                 DateTimeStyles.AssumeUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite,
                                                 out DateTime minDate);
                        bool maxValParsed = DateTime.TryParse(dtField.EndDateTimeInvariant?.ToString(),
                                                 CultureInfo.InvariantCulture,
                                                 DateTimeStyles.AssumeUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowTrailingWhite,
                                                 out DateTime maxDate);

                        minDate = minValParsed ? minDate : DateTime.MinValue;
                        maxDate = maxValParsed ? maxDate : DateTime.MaxValue;

                        var tmpCell = new SvDateTimeCell { IsEnabled = !field.Readonly };
                        tmpCell.Value = DateTime.TryParse(field.DefaultValue?.ToString(), out DateTime date) ? date : DateTime.Now;
                        tmpCell.Minimum = minDate;
                        tmpCell.Maximum = maxDate;
                        tmpCell.AllowFutureValues = dtField.AllowFutureValues;
                        tmpCell.AllowPastValues = dtField.AllowPastValues;
                        tmpCell.DisplayFormat = dtField.DisplayFormat;
                        tmpCell.Placeholder = dtField.PlaceHolder;
                        tmpCell.ValueChanged += val =>
                        {
                            if (val < minDate)
                                return;
                            if (val > maxDate)
                                return;
                            if (dtField.ValueFormat == null)
                                field.SendVariable(field.Key, val);
                            else
                                field.SendVariable(field.Key, val.ToString(dtField.ValueFormat));
                        };

                        cell = tmpCell;
                    }
                    else
                    if (field is FormComboBoxComponent comboField)
                    {
                        // The selection callback sends the chosen item's Key, while the picker
                        // displays each item's Value property.
                        cell = new SvPickerCell<BotParameter>((x, item) =>
                        {
                            field.SendVariable(field.Key, item.Key);
                        }) {
                            // SelectedItem is the first item whose Key equals the default value,
                            // ignoring case; if none matches, nothing is preselected.
                            IsEnabled = !field.Readonly,
                            NullItemLabel = null,
                            DisplayValuePath = "Value",
                            ItemsSource = comboField.Source.Items,
                            SelectedItem = comboField.Source.Items.FirstOrDefault(x => string.Equals(x.Key, comboField.DefaultValue?.ToString(), StringComparison.OrdinalIgnoreCase)),
                            Placeholder = comboField.PlaceHolder
                        };
                    }
                    else
                    if (field is FormSignatureComponent)
                    {
                        // Signatures reuse the file cell restricted to photos.
                        var tmpCell = new SvFileCell(null) { IsEnabled = !field.Readonly, Type = MediaTypes.Photo };
                        tmpCell.Value = DownloadFile(field.DefaultValue?.ToString());
                        tmpCell.ValueChanged += val =>
                        {
                            field.SendVariable(field.Key, val);
                        };
                        cell = tmpCell;
                    }
                    else
                    if (field is FormFilePickerComponent)
                    {
                        var tmpCell = new SvFileCell { IsEnabled = !field.Readonly };
                        // Media type is chosen by checking image, video and audio pickers in that
                        // order, and any other file picker gets the generic file type.
                        tmpCell.Type = field is FormImagePickerComponent ? MediaTypes.Photo :
                                       field is FormVideoPickerComponent ? MediaTypes.Video :
                                       field is FormAudioPickerComponent ? MediaTypes.Audio : MediaTypes.File;
                        tmpCell.Value = DownloadFile(field.DefaultValue?.ToString());
                        tmpCell.ValueChanged += val =>
                        {
                            field.SendVariable(field.Key, val);
                        };
                        cell = tmpCell;
                    }

                    // Fields of unsupported types produce no cell and are left out of the section.
                    if (cell is null)
                        continue;

                    // AutomationId is built from the label, so two fields sharing a label get the
                    // same id.
                    cell.AutomationId = "FormCell_" + field.Label;
                    cell.Label = field.Label;
                    // Every cell gets a fixed height of 65, which the height computation below
                    // relies on.
                    cell.Height = 65;
                    section.Add(cell);
                }

                root.Add(section);
            }

            // Each cell counts its height plus 1, and each section adds a header allowance: on
            // Android 48 if titled and 0 if not, elsewhere 53 or 35. The total is at least 40. For
            // example, on Android one titled section with two cells gives 2 × 66 + 48 = 180, and
            // elsewhere one untitled section with one cell gives 66 + 35 = 101.
            fieldsView.HeightRequest = (Device.RuntimePlatform == "Android" ? Math.Max(40, root.Sum(sec => sec.Sum(cell => cell.Height + 1) + (string.IsNullOrWhiteSpace(sec.Title) ? 0 : 48)))
                                                                            : Math.Max(40, root.Sum(sec => sec.Sum(cell => cell.Height + 1) + (string.IsNullOrWhiteSpace(sec.Title) ? 35 : 53))));
            // The root is assigned after the height is set, once all sections are complete.
            fieldsView.Root = root;
        }

        global::Messaging.Shared.Models.MediaFile DownloadFile(string filePath) {
            return null;
        }
    }
}

/*
 * Builds the view model for one row of a log list from a LogValue. The event code is turned into
 * its description text in the current culture and shown as the row's value. The variable name
 * serves as both the title and the identifier, and the timestamp is converted to local time for
 * display.
 */
using System;
using System.Globalization;
using System.Text;
using Net.Shared.Helpers;
using ElvaTo.Helpers;
using ElvaTo.Logging.Const;
using ElvaTo.Logging.Interfaces;
using ElvaTo.Logging.ViewModel;
using ElvaTo.Services;
using ElvaTo.WebServices.HistoricalData.Models.Log;

namespace ElvaTo.Logging.Dependencies
{
    public class LogListViewModelFactory : ILogListViewModelFactory
    {
        public LogListCellViewModel Create(LogValue log)
        {
            // The "Description" converter parameter selects the event code's description text
            // rather than its enum name.
            var displayValue = EnumDescriptionConverter.Instance.Convert(log.EventCode, typeof(string), "Description", CultureInfo.CurrentCulture)
                .ToString();

            return new LogListCellViewModel(log.VariableName, log.Account)
            {
                Value = { Value = displayValue },
                UserName = {Value = log.UserName},
                GeneralProperties = { Value = log.GeneralProperties },
                EventCode = log.EventCode,
                TimeStamp = { Value = log.Timestamp.ToLocalTime() },
                Identifier = log.VariableName,
                Title = { Value = log.VariableName }
            };
        }
    }
}

/*
 * Log-list cell view model that picks its icon from the log event code and turns its timestamp
 * into a relative label: just now, today, yesterday or the full date.
 */
using System;
using ElvaTo.Core;
using ElvaTo.ViewModels.Cells;
using ElvaTo.Models;
using ElvaTo.Logging.Const;
using ElvaTo.Logging.ViewModel;
using Net.Shared.Helpers;
using Misc = Net.Shared.Helpers.Misc;

namespace ElvaTo.Logging.ViewModel
{
    public class LogListCellViewModel : ListViewCellBaseViewModel
    {
        /// <summary>
        /// ImagePath reads this value on each get, so the icon follows any change to it.
        /// </summary>
        public LogSupportedEventCode EventCode { get; set; }

        public LogListCellViewModel(string variableName, TaldaTec account) 
            : base(variableName, account)
        {
        }

        public override string ImagePath
        {
            get
            {
                return ImageConfig.LogEventImage(EventCode);
            }
        }

        public override string EventTimeInformation 
        {
            get
            {
                // The span is negative for future timestamps, so those also read as just now; e.g.
                // now 10:00, stamp 09:59:30 gives 0.5 minutes.
                if ((DateTime.Now - TimeStamp.Value).TotalMinutes < 2)
                {
                    return Resources.AppResources.EnumTimeEventJustNow;
                }
                else

                if (DateTime.Now.Date == TimeStamp.Value.Date)
                {
                   return Misc.TryFormat(Resources.AppResources.EnumTimeEventToday, TimeStamp.Value);
                }
                else
                if (DateTime.Now.Date.AddDays(-1).Date == TimeStamp.Value.Date)
                {
                    return Misc.TryFormat(Resources.AppResources.EnumTimeEventYesterday, TimeStamp.Value);
                }

                // Older entries use the default culture-dependent date string.
                return TimeStamp.Value.ToString();
            }
        }

        public void OpenItem()
        {
            
        }
    }
}

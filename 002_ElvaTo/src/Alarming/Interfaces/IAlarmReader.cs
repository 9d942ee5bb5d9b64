/*
 * Contract for an alarm list tied to one account: initialize and refresh calls fill the observable
 * Alarms collection, while Status, Error and IsLoading expose progress as observable values and
 * AlarmsUpdated hands out a list.
 */
using Net.Shared.Property;
using ElvaTo.Models;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ElvaTo.Alarming.Interfaces
{
    public interface IAlarmReader : IDisposable
    {
        Task<bool> InitializeAsync();
        ValueProperty<string> Status { get; set; }
        ValueProperty<string> Error { get; set; }
        ValueProperty<bool> IsLoading { get; set; }
        ObservableCollection<Alarm> Alarms { get; set; }

        event EventHandler<List<Alarm>> AlarmsUpdated;

        Task<bool> RefreshAsync();

        TaldaTec Account { get; }
    }
}

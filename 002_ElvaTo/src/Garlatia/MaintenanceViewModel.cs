/*
 * In maintenance mode, polls the memory service every two seconds and formats used, total,
 * percentage and free memory into MemoryInformation. Visible mirrors the mode, and outside
 * maintenance mode no timer starts.
 */
using System;
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Authentication;
using ElvaTo.MemoryUsage;
using ElvaTo.Resources;
using Xamarin.Forms;

namespace ElvaTo.Garlatia
{
    public class MaintenanceViewModel: IDisposable
    {
        bool _disposed;

        public ValueProperty<string> MemoryInformation { get; set; }

        public ValueProperty<bool> Visible { get; set; }

        public MaintenanceViewModel()
        {
            MemoryInformation = new ValueProperty<string>();
            Visible = new ValueProperty<bool>(Core.AppConfiguration.Config.MaintenanceMode);

            if (!Core.AppConfiguration.Config.MaintenanceMode)
                return;

            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                // Returning false stops the Device timer, so after Dispose the polling ends at the
                // next tick.
                if (_disposed)
                    return false;

                var mem = DependencyService.Get<IMemoryService>().GetInfo();
                // The fields are read through ?. so a null result from GetInfo does not throw
                // before formatting.
                this.MemoryInformation.Value = AppResources.LabelUsedMemory.TryFormat(mem?.UsedMemory, mem?.TotalMemory, mem?.Percentage) + Environment.NewLine
                        + AppResources.LabelFreeMemory.TryFormat(mem?.FreeMemory);
                return !_disposed;
            });
        }
        public void Dispose()
        {
            // Only sets the flag; the timer sees it on its next tick.
            _disposed = true;
        }
    }
}

/*
 * Joins the alarming provider, configuration loader and alarm reader into one contract, adding an
 * alarm commander.
 */
namespace ElvaTo.Alarming.List.Interfaces
{
    public interface IAlarmListProvider : ElvaTo.Alarming.Interfaces.IAlarmingProvider, ElvaTo.Alarming.Interfaces.IAlarmConfigurationLoader, ElvaTo.Alarming.Interfaces.IAlarmReader
    {
        IAlarmCommander AlarmCommander { get; }
    }
}

/*
 * Opens a screen or runs a command for a geo action, depending on its type. PerformAction checks a
 * busy flag, then switches on the action type. Most cases build a data provider and view model
 * from the action's Source account and parameters, then push a page onto the given navigation
 * stack. OpenUrl may hand the address to the system launcher instead, and unlisted types are sent
 * to the server. Every failure, including an unsupported type, is caught and reported through
 * Messager.Error, and the busy flag is always cleared in finally.
 */
using System;
using Xamarin.Forms;
using ElvaTo.Models;
using Net.Shared.Helpers;
using System.Linq;
using ElvaTo.Alarming.List.Dependencies;
using ElvaTo.Alarming.List.View;
using ElvaTo.Alarming.List.ViewModel;
using ElvaTo.Core;
using ElvaTo.Core.Const;
using ElvaTo.CustomControls;
using ElvaTo.Helpers;
using ElvaTo.Logging.Models;
using ElvaTo.Logging.Page;
using ElvaTo.Messaging.Pages;
using ElvaTo.Pages.BrareTro;
using ElvaTo.Resources;
using ElvaTo.Trend;
using ElvaTo.Trend.Models;
using ElvaTo.Trend.Page;
using ElvaTo.VariableDetails.Dependencies;
using ElvaTo.VariableDetails.Page;
using ElvaTo.VariableDetails.ViewModel;
using ElvaTo.WatchList.Dependencies;
using ElvaTo.WatchList.Page;
using ElvaTo.WatchList.ViewModel;
using ElvaTo.WebServices.GeoServices.GeoLocation;
using ElvaTo.WebServices.GeoServices.Models;
using ElvaTo.WebServices.RealtimeAlarm.Models;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.IO;

namespace ElvaTo.Garlatia
{
    public class ActionHelper
    {
        /// <summary>
        /// While one action is still awaiting, a second call returns at once and does nothing; such
        /// calls are dropped, not queued.
        /// </summary>
        private volatile bool _performingAction = false;

        public async Task PerformAction(GeoActionModel act, INavigation navigation)
        {
            if (_performingAction)
                return;
            try
            {
                _performingAction = true;
                // A null action returns after the flag is set; finally still clears it, so the
                // helper stays usable.
                if (act == null) return;
                switch (act.Type)
                {
                    case ActionTypes.Unknown:
                        // This exception goes to the catch below, the same path every other
                        // failure takes.
                        throw new Exception(AppResources.ExceptionUnsupportedActionType);
                    case ActionTypes.OpenChat:
                        var pg = new ChatsPage(act);
                        await navigation.PushAsync(pg);
                        break;
                    case ActionTypes.OpenUrl:
                        var url = ValidationHelper.GetValue(act.ActionParameters, "url", "");
                        if (string.IsNullOrWhiteSpace(url))
                        {
                            await Messager.ToastAsync(AppResources.ExceptionEmptyUrl);
                            break;
                        }

                        Uri uriResult = url.StartsWith("/")
                            ? new Uri(new Uri(act.Source.Hostname), url)
                            : new Uri(url, UriKind.RelativeOrAbsolute);

                        if (!uriResult.IsAbsoluteUri)
                            uriResult = new Uri($"https://{uriResult}");

                        if (string.Equals(uriResult.Scheme, "http", StringComparison.CurrentCultureIgnoreCase) || string.Equals(uriResult.Scheme, "https", StringComparison.CurrentCultureIgnoreCase))
                            if (string.IsNullOrWhiteSpace(Path.GetExtension(uriResult.AbsolutePath)))
                            {
                                await navigation.PushAsync(new BrareTroPage(uriResult, null) { Title = act.DisplayName }, true);
                                break;
                            }

                        await Launcher.OpenAsync(uriResult);
                        break;
                    case ActionTypes.ShowAlarm:
                        // The alarm filter comes from the action parameters plus its computed
                        // branch. The provider's displayed properties are loaded before the view
                        // model exists, and the view model is initialized only after its page is
                        // pushed.
                        var alarmParameters = new AlarmRequestParameters(act.ActionParameters) { Branch = act.ComputedBranch };
                        var alarmProvider = new AlarmListProvider(act.Source, alarmParameters);
                        await alarmProvider.InitDisplayedProperties(alarmParameters);
                        var alarmListVm = new AlarmListViewModel(alarmProvider);
                        var almpg = new AlarmListPage(alarmListVm);
                        await navigation.PushAsync(almpg);
                        await alarmListVm.InitializeAsync(navigation);
                        break;
                    case ActionTypes.ShowLog:
                        DateTime? begin, end;
                        bool endsNow;
                        // The log window comes from the configured time preference. If begin or
                        // end comes back null, the .Value reads below throw, and the catch reports
                        // the error.
                        QuickTimePicker.CalculateStartAndEnd(AppConfiguration.Config.LogTimePreference, out begin, out end, out endsNow);
                        var logpage = new LogListPage();
                        // The log page is initialized with its subscription before it is pushed,
                        // so loading finishes before the page shows.
                        await logpage.Init(new LogProviderSubscription(act.Source)
                        {
                            Filter = new WebServices.HistoricalData.Models.Log.LogRequestParameters(act.ActionParameters),
                            Begin = begin.Value,
                            End = end.Value,
                            Running = endsNow
                        });
                        await navigation.PushAsync(logpage);
                        break;
                    case ActionTypes.ShowTrend:
                        var model = new TrendPlotModel(true);
                        // The page is pushed first, and the plot model then receives one trend
                        // variable per configured variable.
                        await navigation.PushAsync(new TrendContentPage(model), true);
                        model.Initialize(act.Variables.Select(x => TrendVariable.FromVarConf(x, act.Source)));
                        break;

                    case ActionTypes.ShowVariables:
                        // Each configured variable becomes a bookmark tagged with the source
                        // account's Id, so the watch list shows exactly the action's variables.
                        var watchlistProvider =
                            new BookmarksProvider(act.Source,
                                act.Variables.Select(x => new BookmarkedVariable()
                                { AccountId = act.Source.Id, Name = x.Name, Type = x.Type }));
                        var watchlistVm = new WatchListCollectionViewModel(new WatchListViewModel(watchlistProvider));
                        var wlistpage = new WatchListPage(watchlistVm);
                        await navigation.PushAsync(wlistpage);
                        await watchlistVm.InitializeAsync(navigation);
                        break;
                    case ActionTypes.ShowVariableDetails:

                        // Only the first variable is used. A null list, an empty list or a blank
                        // name all end in the toast below.
                        VarConf infov = act.Variables?.FirstOrDefault();
                        if (string.IsNullOrWhiteSpace(infov?.Name))
                        {
                            await Messager.ToastAsync(AppResources.ExceptionVariableNotDefined);
                            break;
                        }

                        var varDetailsVm = new VariableViewModel(new VariableDetailsProvider(act.Source, infov.Name, infov.Type));
                        var vdpage = new VariableDetailsPage(varDetailsVm);

                        await navigation.PushAsync(vdpage);
                        await vdpage.InitializeAsync();

                        break;
                    case ActionTypes.ShowMimic:
                    case ActionTypes.ShowSymbol:
                        // Mimic and symbol actions share one page constructor, which receives the
                        // action type to tell them apart.
                        await navigation.PushAsync(new BrareTroPage(act.Type, act.ActionParameters, act.ComputedBranch, act.Source), true);
                        break;
                    default:
                        // Any type not handled above is run on the server, using the source
                        // account's authenticator, registry service and life token.
                        var ps = new GeoLocationWebClient(act.Source.Authenticator, act.Source.RegistryService);
                        await ps.PerformActionOnServer(act, act.Source.LifeToken);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are shown, not rethrown, so a caller awaiting PerformAction never sees an
                // exception from it.
                Messager.Error(ex);
            }
            finally
            {
                _performingAction = false;
            }
        }
    }
}

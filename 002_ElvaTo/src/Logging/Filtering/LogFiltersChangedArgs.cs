/*
 * Event payload that carries the log request parameters after a filter change; the constructor
 * marks them as not null.
 */
using System;
using Net.Shared.Annotations;
using ElvaTo.Core;
using SvLogs = ElvaTo.WebServices.HistoricalData.Models.Log;

namespace ElvaTo.Logging.Filtering
{
	public class LogFiltersChangedArgs : System.EventArgs
	{
		public SvLogs.LogRequestParameters Parameters { get; set; }
		public LogFiltersChangedArgs([NotNull] SvLogs.LogRequestParameters parameters) => Parameters = parameters;
	}
}

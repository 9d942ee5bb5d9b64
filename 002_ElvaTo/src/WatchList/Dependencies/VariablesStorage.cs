/*
 * Keeps the latest polled value of each variable per account, keyed by the first entry of the
 * value's Properties and compared case-insensitively under the current culture. Writes overwrite
 * earlier values for the same key; reads return null, or skip names, when nothing is stored.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ElvaTo.Models;
using ElvaTo.WatchList.Interfaces;
using ElvaTo.WebServices.RealTimeData.Models;

namespace ElvaTo.WatchList.Dependencies
{
	public class VariablesStorage : IVariablesStorage
	{
		private ConcurrentDictionary<TaldaTec, ConcurrentDictionary<string, PollingVariableValue>> _storage = new ConcurrentDictionary<TaldaTec, ConcurrentDictionary<string, PollingVariableValue>>();

		public void SaveValues(TaldaTec account, IEnumerable<PollingVariableValue> values)
		{
			if (account == null || values == null)
				return;

			var variableCollection = _storage.GetOrAdd(account, x=>new ConcurrentDictionary<string, PollingVariableValue>(System.StringComparer.CurrentCultureIgnoreCase));
			foreach (var pollingVariableValue in values)
			{
				var key = pollingVariableValue.Properties.FirstOrDefault();
				// A value with no first property has no key and is dropped.
				if(!string.IsNullOrEmpty(key))
					variableCollection[key] = pollingVariableValue;
			}
			_storage[account] = variableCollection;
		}

		public PollingVariableValue GetValue(TaldaTec account, string name)
		{
			if(!_storage.TryGetValue(account, out var vals) || !vals.TryGetValue(name, out var value))
				return null;

			return value;
		}

		public List<PollingVariableValue> GetValues(TaldaTec account, IEnumerable<string> names)
		{
			if (!_storage.TryGetValue(account, out var vals))
				return new List<PollingVariableValue>();

			// The result keeps the order of names, minus any that are not stored; an unknown
			// account gives an empty list.
			return names.Select(name =>
			{
				if (!vals.TryGetValue(name, out var value))
					return null;

				return value;
			}).Where(x => x != null).ToList();
		}
	}
}

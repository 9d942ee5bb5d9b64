/*
 * Holds the latest location list per account, exposes all of them as one ranked sequence, and
 * raises AreasChanged whenever an account's list is replaced or removed.
 */
namespace ElvaTo.Garlatia.Dependencies
{
	using System.Linq;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using ElvaTo.Models;
	using Interfaces;
	using WebServices.GeoServices.Models;
	using Net.Shared.Helpers;

	public class GarlatiaStorage : IGarlatiaStorage
	{
		private readonly ConcurrentDictionary<TaldaTec, List<GeoLocationModel>> _areas = new ConcurrentDictionary<TaldaTec, List<GeoLocationModel>>();

		public event Action<bool> AreasChanged;

		public IEnumerable<GeoLocationModel> Locations
		{
			get
			{
				// Ranks by ascending score with unscored locations last, then deeper FullName
				// first ("a.b.c" with 3 parts before "a.b"), then highest action Order first with
				// action-less locations last, then by description.
				return _areas.Values.SelectMany(q => q)
					.OrderBy(x => x.Score ?? double.MaxValue)
					.ThenByDescending(x => x.FullName?.Split('.').Length ?? 1)
					.ThenByDescending(x => x.DefinedActions.Count == 0 ? int.MinValue : x.DefinedActions.Max(a => a.Order))
					.ThenBy(x => x.Description);
			}
		}

		public bool ResponseReceived
		{
			get
			{
				// True only if some account has a non-empty list; accounts registered with empty
				// lists do not count.
				if (_areas.Count > 0)
					return _areas.Any(x => x.Value.Count > 0);
				return false;
			}
		}

		public GeoLocationModel MostPertinentLocation
		{
			get
			{
				// Prefers the top-ranked location that has actions, falling back to the top-ranked
				// one overall.
				var loc = Locations.FirstOrDefault(x => x.DefinedActions.Count > 0) ?? Locations.FirstOrDefault();
				if (loc == null)
				{
					Messager.LogInfo("[LOCATING]", $"CalculateMostPertinent: No location is found");
					return null;
				}
				var scored = loc.Score.HasValue ? "(Scored)" : "(First one)";
				Messager.LogInfo("[LOCATING]", $"CalculateMostPertinent: {loc.FullName} {scored}; Score: {loc.Score}");
				return loc;
			}
		}

		public void RegisterAreas(TaldaTec s, List<GeoLocationModel> locationsAndActions, bool forceUiUpdate)
		{
			// Stores a copy of the list and replaces any earlier list for this account.
			_areas[s] = locationsAndActions.ToList();
			OnAreasChanged(forceUiUpdate);
		}

		public void ClearAreas(TaldaTec s)
		{
			_areas.TryRemove(s, out var x);
			// The event is raised even when the account had no areas.
			OnAreasChanged(forceUiUpdate: true);
		}

		private void OnAreasChanged(bool forceUiUpdate)
		{
			// Reading the delegate into a local first keeps a concurrent unsubscribe from nulling
			// it between the check and the call.
			var areasChanged = AreasChanged;
			if (areasChanged == null || _areas == null)
				return;

			areasChanged(forceUiUpdate);
		}
	}
}

namespace ElvaTo.Garlatia.Interfaces
{
	using System;
	using System.Collections.Generic;
	using ElvaTo.Models;
	using WebServices.GeoServices.Models;

	/// <summary>
	/// Locations and their actions, as each server last returned them.
	/// </summary>
	public interface IGarlatiaStorage
	{
		/// <summary>
		/// Raised with forceUiUpdate whenever a server's areas are registered or cleared.
		/// </summary>
		event Action<bool> AreasChanged;

		IEnumerable<GeoLocationModel> Locations { get; }

		bool ResponseReceived { get; }

		GeoLocationModel MostPertinentLocation { get; }

		void RegisterAreas(TaldaTec s, List<GeoLocationModel> locationsAndActions, bool forceUiUpdate);

		void ClearAreas(TaldaTec s);
	}
}

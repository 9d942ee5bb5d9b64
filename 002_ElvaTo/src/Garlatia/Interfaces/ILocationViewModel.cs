namespace ElvaTo.Garlatia.Interfaces
{
	using System;
	using System.Collections.Generic;
	using ActionViews;
	using Net.Shared.Property;

	/// <summary>
	/// A set of action tiles shown by LocationView.
	/// </summary>
	public interface ILocationViewModel
	{
		event EventHandler TilesUpdated;

		Cached<bool> IsSingleAction { get; }

		IActionTilesFactory ActionTilesFactory { get; }

		IEnumerable<IActionTileViewModel> OrderedTiles { get; }
	}
}

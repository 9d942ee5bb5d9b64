using System.Collections.Generic;
using System.Linq;
using ElvaTo.Models;

namespace ElvaTo.WebServices.GeoServices.Models
{
	/// <summary>
	/// Snapshot of nearby tags used to decide whether location actions need refreshing; IsDifferent
	/// also keeps a static reference to the last closest tag, shared by every instance.
	/// </summary>
	public class GarlatiaEnvironmentModel
	{
		public List<TemporaryObject> Tags { get; private set; }

		public GarlatiaEnvironmentModel()
		{
			Tags = new List<TemporaryObject>();
		}

		public GarlatiaEnvironmentModel(IEnumerable<TemporaryObject> tags)
		{
			// Each tag is cloned, so later changes to the source tags do not leak into this
			// snapshot.
			Tags = new List<TemporaryObject>(tags.Select(q => q.Clone()));
		}

		/// <summary>
		/// Reports a change when the count differs, a tag ID appears or vanishes, a tag crosses the
		/// epsilon distance threshold, or the closest tag changes. IDs are compared
		/// case-insensitively; duplicate IDs in previous make ToDictionary throw.
		/// </summary>
		public static bool IsDifferent(GarlatiaEnvironmentModel previous, GarlatiaEnvironmentModel current, double epsilon)
		{
			if (previous.Tags.Count == 0 && current.Tags.Count == 0) return false;
			if (previous.Tags.Count != current.Tags.Count) return true;

			var prevTagsById = previous.Tags.ToDictionary(q => q.PhysicalID.ToLowerInvariant(), q => q.Distance);
			TemporaryObject closest = null;
			foreach (var currentTag in current.Tags)
			{
				if (closest == null || currentTag.Distance < closest.Distance)
				{
					closest = currentTag;
				}
				var physicalId = currentTag.PhysicalID.ToLowerInvariant();
				var currentDistance = currentTag.Distance;

				if (prevTagsById.TryGetValue(physicalId, out var prevDistance))
				{
					// Only crossing epsilon counts: with epsilon 2, moving from 1.5 to 1.8 is no
					// change, while 1.5 to 2.5 is a change.
					if (currentDistance > epsilon != prevDistance > epsilon)
						return true;

					// Removing matched IDs leaves only the previous tags absent from current,
					// which the final count check reports.
					prevTagsById.Remove(physicalId);
				}
				else
				{
					return true;
				}
			}

			// There might be more than one tag (with same distance) and we are storing one as reference
			// Compare currentClosest physicalId with the reference one.
			// Having two tags with the same distance is not wrong per se, but there will be annoying
			// popups as the distances are refreshed (because non-closest tags aren't considered for action invalidation)
			if (_lastClosestTag == null) _lastClosestTag = closest; // Start with the first closest we know
			// Runs even when every tag matched, so a change of closest tag alone makes the models
			// different; on a tie the first tag in current order is taken as closest.
			if (_lastClosestTag?.PhysicalID != closest?.PhysicalID)
			{
				_lastClosestTag = closest;
				return true;
			}

			if (_lastClosestTag != null && closest != null && _lastClosestTag.PhysicalID == closest.PhysicalID)
			{
				// The physical IDs match. However, actions are mainly invalidated bases on the distance.
				// Hence update to keep the latest distances
				_lastClosestTag.Distance = closest.Distance;
			}

			// All current tags were mapped in prev, but prev isn't exhausted. So something wasn't updated - models are different.
			if (prevTagsById.Count > 0) return true;

			return false;
		}

		/// <summary>
		/// Static, so it persists across calls and instances, and the first call never reports a
		/// closest-tag change.
		/// </summary>
		static TemporaryObject _lastClosestTag;
	}
}

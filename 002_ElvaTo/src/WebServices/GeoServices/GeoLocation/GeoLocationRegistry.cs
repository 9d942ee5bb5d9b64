/*
 * Builds request URLs for the GeoLocation v2 REST paths by appending a fixed path to the given
 * endpoint base URL, and for some calls a query string. It sends nothing, and query values are
 * inserted as given.
 */
#pragma warning disable 1591

namespace ElvaTo.WebServices.GeoServices.GeoLocation
{
	public class GeoLocationRegistry
	{
		public string PingGeoLocation(string endPoint)
		{
			return $"{endPoint}/GeoLocation/v2/Status";
		}

		public string PerformAction(string endPoint)
		{
			return $"{endPoint}/GeoLocation/v2/Actions/Perform";
		}

		public string AddAction(string endPoint)
		{
			return $"{endPoint}/GeoLocation/v2/Actions";
		}

		public string GetActions(string endPoint)
		{
			return $"{endPoint}/GeoLocation/v2/Env";
		}

		public string GetImage(string imageId, int width, int height, string endPoint)
		{
			// Size parameters are added only when both width and height are non-zero. For example,
			// width 100 and height 0 yields the URL with only the id.
			if (width != 0 && height != 0) return $"{endPoint}/GeoLocation/v2/Actions/Images?id={imageId}&width={width}&height={height}";
			return endPoint + "/GeoLocation/v2/Actions/Images?id=" + imageId;
		}

		public string GetLocatingTags(string endPoint)
		{
			return $"{endPoint}/GeoLocation/v2/Tags";
		}

		public string GetLocatingConfiguration(string endPoint)
		{
			return $"{endPoint}/GeoLocation/v2/Configuration";
		}

		public string SetGeoTag(string endPoint)
		{
			// This is the same path as GetLocatingTags; the client uses GET for the tag list and
			// POST here.
			return $"{endPoint}/GeoLocation/v2/Tags";
		}

		public string AddLocationTag(string endPoint)
		{
			return $"{endPoint}/GeoLocation/v2/Tags/Register";
		}

		public string DeleteLocationTag(string endPoint, string tagName, string locationFullName)
		{
			return $"{endPoint}/GeoLocation/v2/Tags/Detach?tagName={tagName}&locationFullName={locationFullName}";
		}

		public string ReplaceTag(string endPoint, string oldPID, string newPID, string tagName)
		{
			// A null or empty tagName leaves the tagName parameter out of the query.
			if (!string.IsNullOrEmpty(tagName))
			{
				return $"{endPoint}/GeoLocation/v2/Tags/Replace?oldPID={oldPID}&newPID={newPID}&tagName={tagName}";
			}
			return $"{endPoint}/GeoLocation/v2/Tags/Replace?oldPID={oldPID}&newPID={newPID}";
		}
	}
}

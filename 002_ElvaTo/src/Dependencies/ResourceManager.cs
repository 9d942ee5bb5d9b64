/*
 * Looks up a localized string by its resource id in the app's generated resource table.
 */
using Net.Shared.Interfaces;
using ElvaTo.Resources;

namespace ElvaTo.Dependencies
{
    public class ResourceManager : IResourceManager
    {
        public string Get(string resourceId)
        {
            return AppResources.ResourceManager.GetString(resourceId);
        }
    }
}

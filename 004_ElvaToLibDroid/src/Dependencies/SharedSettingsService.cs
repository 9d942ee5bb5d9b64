/*
 * Android implementation of ISharedSettings that declares no members of its own.
 */
using Xamarin.Essentials;
using ElvaTo.Interfaces;

namespace ElvaTo.Lib.Droid.Dependencies
{
	public class SharedSettingsService : ISharedSettings
    {
	}
}

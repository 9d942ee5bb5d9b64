namespace ElvaTo.Garlatia.Interfaces
{
	using System.Threading.Tasks;
	using Dependencies;
	using ElvaTo.Models;

	/// <summary>
	/// Loads and caches each server's geo configuration and known tags.
	/// </summary>
	public interface IGeoConfigurationLoader
	{
		GeoConfigurationStorage Storage { get; }

		Task<bool> LoadAsync(TaldaTec server);

		void Cleanup(TaldaTec server);
	}
}

namespace ElvaTo.Garlatia.Interfaces
{
	using System.Threading.Tasks;

	/// <summary>
	/// Sends the detected environment to each served account and stores the locations it returns.
	/// </summary>
	public interface IGarlatiaProvider
	{
		IGarlatiaStorage Storage { get; }

		Task UpdateServersList();

		bool Run();

		void Stop();

		bool TryPutOnSleep();
	}
}

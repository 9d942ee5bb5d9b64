namespace ElvaTo.Interfaces.Positioning
{
	/// <summary>
	/// BLE beacon scanning.
	/// </summary>
	public interface IBeaconService
	{
		bool IsWorking { get; }

		bool BackgroundMode { get; set; }

		void InitializeService();

		/// <summary>
		/// With useWildcards every beacon is reported, not only the known ones.
		/// </summary>
		void StartGeneralRanging(bool useWildcards = false);

		void Destroy();
	}
}

namespace ElvaTo.MemoryUsage
{
    /// <summary>
    /// The platform's view of the app's memory.
    /// </summary>
    public interface IMemoryService
    {
        MemoryInfo GetInfo();
    }

    /// <summary>
    /// Memory figures in bytes; used memory is the allocated part not free.
    /// </summary>
    public class MemoryInfo
    {
        public long MaxMemory { get; set; }
        public long TotalMemory { get; set; }
        public long FreeMemory { get; set; }
        public long UsedMemory => TotalMemory - FreeMemory;
        public double Percentage => MaxMemory == 0 ? 0 : UsedMemory * 100.0 / MaxMemory;
    }
}

namespace ElvaTo.Core.RegistryService
{
    /// <summary>
    /// Who a service endpoint serves.
    /// </summary>
    public enum ServiceArea
    {
        Public,
        All
    }
}

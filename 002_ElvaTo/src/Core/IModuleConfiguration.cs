/*
 * Describes a module: its start page type, multi-server support, title and preview flag.
 */
namespace ElvaTo.Core
{
    public interface IModuleConfiguration
    {
        bool SupportsMultiServers { get; }
        System.Type StartPageType { get; }

        string Title { get; set; }
        bool Preview { get; set; }
    }
}

/*
 * Contract that hands out an IAccounts service.
 */
namespace ElvaTo.Authentication.Interfaces
{
    public interface IAccountsPlatformService
    {
        IAccounts AccountsService { get; }
    }
}

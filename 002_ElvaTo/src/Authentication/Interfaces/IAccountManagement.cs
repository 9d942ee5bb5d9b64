/*
 * Contract for the app's account list: an observable collection with add, save, remove and lookup
 * by server id, registration from a JSON string, a default connect, and an update event.
 */
using ElvaTo.Models;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ElvaTo.Authentication.Interfaces
{
    public interface IAccountManagement
    {
        event Action AccountsUpdated;
        ObservableCollection<TaldaTec> Accounts { get; }

        void Add(TaldaTec server);

        void Save(TaldaTec server);

        void Remove(TaldaTec server);

        TaldaTec GetAccountById(string serverId);

        void NotifyRefresh();

        Task<bool> TryRegisterAccount(string json);

        Task DefaultConnect();
    }
}

/*
 * Contract for account storage: create, edit and remove each take a cancellation token, accounts
 * are listed per client id, and AccountsUpdated reports changes.
 */
using ElvaTo.Models;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ElvaTo.Authentication.Interfaces
{
    public interface IAccounts
    {
        event Action AccountsUpdated;

        void CreateAccount(TaldaTec server, CancellationToken token);

        void EditAccount(TaldaTec server, CancellationToken token);

        void RemoveAccount(TaldaTec server, CancellationToken token);

        IList<TaldaTec> GetAccounts(string clientId);
    }
}

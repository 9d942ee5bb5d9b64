using System;
using ElvaTo.Core.EventArg;
using ElvaTo.Models;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Tracks each server's feature health and reports its changes.
    /// </summary>
    public interface IServerHealthManager
    {
        event EventHandler<ServerHealthEventArgs> StatusChanged;
        void Success(string feature, TaldaTec server);
        void HandleErrors(string feature, TaldaTec server, Exception ex);
    }
}

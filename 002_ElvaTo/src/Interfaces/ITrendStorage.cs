/*
 * Async, disposable contract for per-account trended variables; add and both remove overloads
 * report success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaTo.Models;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Stored trended variables per account.
    /// </summary>
    public interface ITrendStorage : IDisposable
    {
        Task<bool> Add(string accountId, string variable);
        Task<bool> Remove(string accountId, string variable);
        Task<bool> Remove(string accountId, IList<string> variables);
        Task<IList<TrendDatabaseVariable>> Get(string accountId);
    }
}

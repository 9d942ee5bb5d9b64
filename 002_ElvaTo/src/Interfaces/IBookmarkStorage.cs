/*
 * Async contract for bookmarked variables kept per account: list them, add one, remove several by
 * id string, and check one or many for membership.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaTo.Models;

namespace ElvaTo.Interfaces
{
    /// <summary>
    /// Stored bookmarked variables per account.
    /// </summary>
    public interface IBookmarkStorage
    {
        Task<List<BookmarkedVariable>> GetFavorites(string accountId);
        Task Add(BookmarkedVariable favorite);
        Task Remove(string accountId, IEnumerable<string> favorites);
        Task<bool> IsBookmarked(BookmarkedVariable obj);
        Task<Dictionary<string, bool>> AreBookmarked(IList<BookmarkedVariable> objects);
    }
}

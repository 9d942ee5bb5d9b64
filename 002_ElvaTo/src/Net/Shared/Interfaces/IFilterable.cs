/*
 * Exposes the property names used for filtering.
 */
using System.Collections.Generic;

namespace Net.Shared.Interfaces
{
    public interface IFilterable
    {
        IEnumerable<string> FilterProperties { get; }
    }
}

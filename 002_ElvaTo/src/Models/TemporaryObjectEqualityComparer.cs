/*
 * Matches temporary objects by PhysicalID, ignoring case. The hash uses the lowercased ID, and a
 * null object or ID hashes to 0.
 */
using System;
using System.Collections.Generic;

namespace ElvaTo.Models
{
    public class TemporaryObjectEqualityComparer : IEqualityComparer<TemporaryObject>
    {
        public bool Equals(TemporaryObject x, TemporaryObject y)
        {
            if (string.Equals(x.PhysicalID, y.PhysicalID, StringComparison.CurrentCultureIgnoreCase))
                return true;

            return false;
        }

        public int GetHashCode(TemporaryObject obj)
        {
            var lower = obj?.PhysicalID?.ToLowerInvariant().GetHashCode();

            return lower ?? 0;
        }
    }
}

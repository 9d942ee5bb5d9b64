using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Net.Shared.Property
{
    /// <summary>
    /// A dictionary whose keys ignore case.
    /// </summary>
    public class CaseInsensitiveDictionary<T> : Dictionary<string, T>
    {
        public CaseInsensitiveDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public CaseInsensitiveDictionary(IDictionary<string, T> values) : base(values ?? new Dictionary<string, T>(), StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    /// <summary>
    /// A thread-safe dictionary whose keys ignore case.
    /// </summary>
    public class CaseIncensitiveConcurrentDictionary<T> : ConcurrentDictionary<string, T>
    {
        public CaseIncensitiveConcurrentDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}

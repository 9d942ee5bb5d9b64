/*
 * Keeps one shared list of known tag objects per hostname and answers queries about them by
 * physical ID. RegisterKnownTags replaces a host's list and ClearKnownTags removes it, and both
 * raise KnownTagsChanged. The lookups filter incoming tags against a host's list, return a host's
 * list, group one physical ID's matches by host, or collect beacon UUID prefixes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Net.Shared.Property;
using ElvaTo.Models;
using ElvaTo.Properties;
using Net.Shared.Annotations;

namespace ElvaTo.Garlatia.Dependencies
{
    public class GarlatiaKnownTagsStorage : Singleton<GarlatiaKnownTagsStorage>
    {
        /// <summary>
        /// Hostname keys match with current-culture, case-insensitive rules, so "Host" and "host"
        /// share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<TemporaryObject>> _knownTags =
            new ConcurrentDictionary<string, List<TemporaryObject>>(StringComparer.CurrentCultureIgnoreCase);

        public event EventHandler KnownTagsChanged;

        public Dictionary<string, List<TemporaryObject>> GetTagInstances([NotNull] string physicalId)
        {
            if (physicalId == null) throw new ArgumentNullException(nameof(physicalId));

            var ret = new Dictionary<string, List<TemporaryObject>>();
            // Returns copies of matching entries per host; hosts with no match are left out, so
            // the result may be empty.
            foreach (var tags in _knownTags)
            {
                var list = tags.Value
                    .Where(x => string.Equals(x.PhysicalID, physicalId,
                        StringComparison.CurrentCultureIgnoreCase)).ToList();

                if (list.Count > 0) ret[tags.Key] = list;
            }

            return ret;
        }

        public IEnumerable<TemporaryObject> FilterKnownTags(IEnumerable<TemporaryObject> tags, string hostname)
        {
            // The host's list is looked up again for each tag, and enumeration is deferred; an
            // unknown hostname yields nothing.
            foreach (var tag in tags)
                if (_knownTags.TryGetValue(hostname, out var knownTags) && knownTags.Any(
                    q => string.Equals(q.PhysicalID, tag.PhysicalID, StringComparison.CurrentCultureIgnoreCase)))
                    yield return tag;
        }

        public IEnumerable<TemporaryObject> GetKnownTags(string hostname)
        {
            // Returns the stored list itself, not a copy.
            return _knownTags.TryGetValue(hostname, out var tags) ? tags : Enumerable.Empty<TemporaryObject>();
        }

        public bool HasKnownTags(string hostname)
        {
            return _knownTags.ContainsKey(hostname);
        }

        void InternalClearKnownTags(string hostname)
        {
            _knownTags.TryRemove(hostname, out _);
        }

        public void ClearKnownTags(string hostname)
        {
            InternalClearKnownTags(hostname);
            KnownTagsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RegisterKnownTags(string hostname, List<TemporaryObject> tags)
        {
            InternalClearKnownTags(hostname);
            // This changes the caller's list by putting GpsModel.Instance first; null-ID entries,
            // including that one if its ID is null, are then dropped.
            tags.Insert(0, GpsModel.Instance);
            _knownTags[hostname] = tags.Where(q => q.PhysicalID != null).ToList();
            KnownTagsChanged?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<string> GetBeaconUuids()
        {
            // Picks IDs longer than 36 characters whose first 36 characters parse as a Guid and
            // yields that prefix once, ignoring case; an ID of exactly 36 characters is skipped.
            return _knownTags.Values.SelectMany(tags => tags.Select(t => new { tags, tag = t }))
                .Where(a => a.tag.PhysicalID != null && a.tag.PhysicalID.Length > 36)
                .Select(a => new { a, id = a.tag.PhysicalID.Substring(0, 36) })
                .Where(a => Guid.TryParse(a.id, out _)).Select(a => a.id).Distinct(StringComparer.OrdinalIgnoreCase);
        }
    }
}

/*
 * Keeps a live set of detected tags keyed by each tag's hash code. Incoming detections are merged
 * into it and labelled from the known-tags storage, and entries are dropped once their expiration
 * period passes. Each change raises Changed with a snapshot of all tags. Detections reach the set
 * either directly through TagsDetected or queued through ScheduleTagsDetected. A background loop
 * started by RunEnvironmentHandler drains that queue, or runs expiry alone when the queue is
 * empty, until StopEnvironmentHandler or Dispose cancels its token.
 */
using Net.Shared;
using Net.Shared.Helpers;
using Net.Shared.Property;
using ElvaTo.Core;
using ElvaTo.Core.EventArg;
using ElvaTo.Models;
using ElvaTo.WebServices.GeoServices.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ElvaTo.Garlatia.Dependencies
{
    public class GarlatiaEnvironment : IDisposable
    {
        private CancellationTokenSource environmentUpdatesTokenSource;
        /// <summary>
        /// Pending batch for the background loop. Null means nothing is queued. The loop sets it
        /// back to null before handling a batch, so detections scheduled meanwhile start a new
        /// list.
        /// </summary>
        private volatile List<TemporaryObject> detectedTagsToHandle;

        public static bool IsInitialized => Kernel.Get<GarlatiaEnvironment>(false) != null;
        
        public GarlatiaEnvironmentModel GlobalSnapshot => new GarlatiaEnvironmentModel(Tags.Values);
        public GarlatiaEnvironmentModel ServerSnapshot(string endpoint) => new GarlatiaEnvironmentModel(GetTagsForServer(endpoint));

        public GarlatiaEnvironmentModel Empty => new GarlatiaEnvironmentModel();
        public ConcurrentDictionary<int, TemporaryObject> Tags { get; private set; }

        public event EventHandler<TemporaryObject> TagExpired;

        public TemporaryObject ClosestTag
        {
            get
            {
                // NaN marks "no candidate yet", so the first tag is always taken. On equal
                // distances the earlier tag wins, and with no tags the result is null. Example:
                // distances 3, 1, 1 give the first tag at 1.
                var minDist = double.NaN;
                TemporaryObject result = null;
                foreach (var tag in Tags.Values)
                {
                    if (double.IsNaN(minDist) || tag.Distance < minDist)
                    {
                        result = tag;
                        minDist = tag.Distance;
                    }
                }
                return result;
            }
        }
    
        public event EventHandler<GarlatiaEnvironmentChangedEventArgs> Changed;
        
        public GarlatiaEnvironment(bool autoRun = true)
        {
            Tags = new ConcurrentDictionary<int, TemporaryObject>();
            if (autoRun) RunEnvironmentHandler();
        }

        /// <summary>
        /// The token source lives in a field so StopEnvironmentHandler can cancel the running loop.
        /// The finally block clears the field, so a Stop call after the loop ends does nothing.
        /// </summary>
        public async void RunEnvironmentHandler()
        {
            try
            {
                using (environmentUpdatesTokenSource = new CancellationTokenSource())
                {
                    await CyclicHelper.Run(tkn =>
                    {
                        // Exceptions from one pass are logged here and not passed on to
                        // CyclicHelper.
                        try
                        {
                            if (detectedTagsToHandle == null)
                            {
                                // With nothing queued, a pass only runs expiry and raises Changed
                                // as inactive if something was removed.
                                if (RemoveExpiredTags()) OnChanged(false);
                                return;
                            }
                            var tags = detectedTagsToHandle;
                            detectedTagsToHandle = null;
                            TagsDetected(tags);
                            tags.Clear();
                        }
                        catch (Exception ex)
                        {
                            Messager.LogTrace(@"[ENVIRONMENT]", $@"Detection Timer Callback error: {ex.Message}");
                        }
                    }, (Action<Exception>)null, () => 1000, environmentUpdatesTokenSource.Token);
                }
            }
            finally
            {
                environmentUpdatesTokenSource = null;
            }
        }

        public void StopEnvironmentHandler()
        {
            environmentUpdatesTokenSource?.Cancel();
        }

        public void Dispose()
        {
            StopEnvironmentHandler();
        }
        
        public void RefreshTags()
        {
            foreach (var tag in Tags.Values)
            {
                RecognizeTag(tag);
            }
        }

        private void RecognizeTag(TemporaryObject tag)
        {
            // Tags without a PhysicalID keep their current labels.
            if (tag.PhysicalID == null) return;
            // GPS tags are always treated as known, without a storage lookup.
            if (tag is GpsModel)
            {
                tag.IsKnown = true;
                tag.DisplayName.Value = String.IsNullOrEmpty(tag.Description) ? tag.PhysicalID : tag.Description;
                return;
            }
            var genericTags = Singleton<GarlatiaKnownTagsStorage>.Instance.GetTagInstances(tag.PhysicalID);
            if (genericTags == null || genericTags.Count == 0)
            {
                tag.IsKnown = false;
                tag.DisplayName.Value = String.IsNullOrEmpty(tag.Description) ? tag.PhysicalID : tag.Description;
                return;
            }
            
            tag.IsKnown = true;
            
            // Instances from all servers are flattened and their names joined without
            // case-insensitive duplicates. Example: names "Gate", "gate" and "Door" give "Gate,
            // Door". DisplayName does the same using Description, falling back to PhysicalID.
            tag.Name = string.Join(@", ",genericTags.Values.SelectMany(q => q).Select(q => q.Name).Distinct(StringComparer.CurrentCultureIgnoreCase));
            tag.DisplayName.Value = string.Join(@", ", genericTags.Values.SelectMany(q => q).Select(q => String.IsNullOrEmpty(q.Description) ? q.PhysicalID : q.Description).Distinct(StringComparer.CurrentCultureIgnoreCase));
        }

        private IEnumerable<TemporaryObject> GetTagsForServer(string endpoint)
        {
            return Singleton<GarlatiaKnownTagsStorage>.Instance.FilterKnownTags(Tags.Values.Where(x => !IsExpiredOnServer(endpoint, x)), endpoint);
        }

        private bool IsExpired(TemporaryObject tag)
        {
            // The period is compared against milliseconds since CreatedDate. A value of zero or
            // less, or NaN, means the tag never expires. Example: with a period of 5000, a tag
            // created 6 s ago is expired.
            var period = tag.GetCustomExpirationPeriod();
            if (!(period <= 0) && !double.IsNaN(period))
                return (DateTime.UtcNow - tag.CreatedDate).TotalMilliseconds > period;
            return false;
        }

        private bool IsExpiredOnServer(string endpoint, TemporaryObject tag)
        {
            var period = tag.GetExpirationPeriod(endpoint);
            if (!(period <= 0) && !double.IsNaN(period))
                return (DateTime.UtcNow - tag.CreatedDate).TotalMilliseconds > period;
            return false;
        }

        public void ScheduleTagsDetected(params TemporaryObject[] detectedTags)
        {
            // An empty call is ignored rather than forcing an extra processing pass.
            if (detectedTags.Length == 0)
                return;
            ScheduleTagsDetected(detectedTags.AsEnumerable());
        }

        public void ScheduleTagsDetected(IEnumerable<TemporaryObject> detectedTags)
        {
            // A null argument leaves any queued batch as it is but ensures the queue is non-null.
            // The next loop pass then calls TagsDetected, which here only runs expiry. Otherwise
            // the new tags are merged, with duplicates removed by
            // TemporaryObject.EqualityComparer.
            detectedTagsToHandle = detectedTags == null
                ? detectedTagsToHandle ?? new List<TemporaryObject>()
                : detectedTagsToHandle == null
                    ? detectedTags.ToList()
                    : Enumerable.ToList(detectedTagsToHandle.Union(detectedTags,
                        TemporaryObject.EqualityComparer));
        }

        public bool TagsDetected(params TemporaryObject[] detectedTags)
        {
            return TagsDetected(detectedTags.AsEnumerable());
        }

        /// <summary>
        /// Returns false if any detected QR or NFC tag is unknown, or if an exception occurs.
        /// Unknown tags of other kinds do not affect the result.
        /// </summary>
        public bool TagsDetected(IEnumerable<TemporaryObject> detectedTags)
        {
            try
            {
                var foundOmnipresentTags = false;
                var foundAnyTags = false;
                var knowAllTags = true;
                foreach (var t in detectedTags ?? Enumerable.Empty<TemporaryObject>())
                {
                    foundAnyTags = true;
                    if (t is QrCodeModel || t is NfcModel)
                        foundOmnipresentTags = true;
                    // A detection matches an existing tag only with the same runtime type and a
                    // case-insensitively equal PhysicalID.
                    var tag = Tags.Values.FirstOrDefault(q =>
                        q.GetType() == t.GetType() &&
                        String.Equals(q.PhysicalID, t.PhysicalID, StringComparison.CurrentCultureIgnoreCase));
                    // New tags are stored under their hash code. RemoveExpiredTags removes them by
                    // the same key, so the hash must stay stable while stored.
                    if (tag == null)
                        Tags[t.GetHashCode()] = t;
                    else
                        tag.Update(t);

                    var eventTag = tag ?? t;
                    RecognizeTag(eventTag);

                    if (eventTag is QrCodeModel || eventTag is NfcModel)
                    {
                        if (!eventTag.IsKnown) knowAllTags = false;
                        // The QR or NFC tag just scanned becomes the closest one. Other such tags
                        // nearer than 0.01 are pushed back by 0.001. Example: an earlier scan at 0
                        // moves to 0.001 and the new one sits at 0, so ClosestTag returns the
                        // newest.
                        var omnipresentTags = Tags.Values.Where(q => (q is QrCodeModel || q is NfcModel) && q.Distance < 0.01);
                        foreach (var q in omnipresentTags)
                            q.Distance += 0.001;
                        eventTag.Distance = 0;
                    }
                }

                // Changed fires when any tag arrived or expired. It is flagged active only when a
                // QR or NFC tag was among the detections.
                foundAnyTags |= RemoveExpiredTags();
                if (foundAnyTags) OnChanged(foundOmnipresentTags);
                return knowAllTags;
            }
            catch (Exception ex)
            {
                Messager.LogWarn(@"[ENVIRONMENT]", $@"Geo-tag detection error: {ex.Message}");
                return false;
            }
        }

        private void OnChanged(bool active)
        {
            // The event is raised with a null sender.
            Changed?.Invoke(null, new GarlatiaEnvironmentChangedEventArgs(active, GlobalSnapshot));
        }

        private bool RemoveExpiredTags()
        {
            if (Tags.Count == 0) return false;
            var foundExpired = false;
            foreach (var tag in Tags.Values)
            {
                // Known tags expire only once they are expired on every server listed for them in
                // storage. Unknown tags use their custom period instead.
                var servers = Singleton<GarlatiaKnownTagsStorage>.Instance?.GetTagInstances(tag.PhysicalID)?.Keys ?? Enumerable.Empty<string>();
                if (tag.IsKnown && servers.All(srv => IsExpiredOnServer(srv, tag)) || !tag.IsKnown && IsExpired(tag))
                {
                    // TagExpired fires only for entries this call actually removed, so a tag
                    // removed elsewhere is not reported twice.
                    if (Tags.TryRemove(tag.GetHashCode(), out _))
                    {
                        Messager.LogTrace(@"[ENVIRONMENT]", $@"Geo-tag {tag.PhysicalID} expired");
                        foundExpired = true;
                        TagExpired?.Invoke(this, tag);
                    }
                }
            }
            return foundExpired;
        }
    }
}

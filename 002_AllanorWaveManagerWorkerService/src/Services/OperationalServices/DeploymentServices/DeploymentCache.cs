using Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices
{
    /// <summary>
    /// In-memory authoritative copy of GroupAssignment rows.
    /// Writers mutate the cache and queue a save; the background worker drains the queue
    /// and persists asynchronously. Readers always see the cached version.
    /// </summary>
    internal sealed class DeploymentCache
    {
        private readonly Dictionary<string, GroupAssignment> _cache = new();
        /// <summary>
        /// Entries changed in memory but not yet written to the database, keyed by Id like the
        /// cache.
        /// </summary>
        private readonly Dictionary<string, GroupAssignment> _pendingSave = new();
        private readonly object _lock = new();

        public GroupAssignment? Get(string id)
        {
            lock (_lock) { return _cache.TryGetValue(id, out var ga) ? ga : null; }
        }

        public List<GroupAssignment> Values()
        {
            lock (_lock) { return _cache.Values.ToList(); }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _cache.Clear();
                _pendingSave.Clear();
            }
        }

        /// <summary>
        /// Update the cache and schedule a persist to DB, so readers see the change
        /// immediately without waiting for the save.
        /// </summary>
        public void ApplyAndQueueSave(GroupAssignment updated)
        {
            lock (_lock)
            {
                // Cache and pending set hold the same instance, which lets ConfirmSavedIfUnchanged
                // detect a later overwrite by reference.
                _cache[updated.Id] = updated;
                _pendingSave[updated.Id] = updated;
            }
        }

        /// <summary>
        /// Update only the cache (no save scheduled) once <paramref name="updated"/> is saved; it
        /// leaves the pending set like a confirmed entry, and a newer change queued meanwhile stays.
        /// </summary>
        public void ApplyPersisted(GroupAssignment updated)
        {
            ConfirmSavedIfUnchanged(updated);
        }

        /// <summary>
        /// If the pending save entry still references <paramref name="expected"/>, promote it to
        /// the cached snapshot and remove from the pending set. If a newer ApplyAndQueueSave has
        /// raced in (pending points at a different object), leave both untouched.
        /// </summary>
        public void ConfirmSavedIfUnchanged(GroupAssignment expected)
        {
            lock (_lock)
            {
                // A newer ApplyAndQueueSave replaces the pending instance; confirming the older
                // one would drop the newer change from the queue.
                if (!_pendingSave.TryGetValue(expected.Id, out var current) || !ReferenceEquals(current, expected))
                {
                    return;
                }

                _cache[expected.Id] = expected;
                _pendingSave.Remove(expected.Id);
            }
        }

        public List<GroupAssignment> DrainPendingSaves()
        {
            lock (_lock)
            {
                // With nothing queued, returns a new empty list rather than touching the pending
                // set.
                if (_pendingSave.Count == 0) return new();
                var list = _pendingSave.Values.ToList();
                // Drained entries stay in the pending set until their save is confirmed, so a
                // reload during the save keeps them and a failed save is tried again.
                return list;
            }
        }

        /// <summary>
        /// Replace the cache with a fresh-from-DB snapshot while preserving any pending saves
        /// (those entries take priority over the DB version).
        /// </summary>
        public void ReloadFrom(IEnumerable<GroupAssignment> freshFromDb)
        {
            // ToDictionary throws on duplicate Ids, before the lock is taken and before the cache
            // is changed.
            var list = freshFromDb.ToDictionary(x => x.Id);
            lock (_lock)
            {
                foreach (var v in list.Values)
                {
                    // Skips pending entries so the database copy cannot overwrite a change not yet
                    // saved.
                    if (!_pendingSave.ContainsKey(v.Id)) _cache[v.Id] = v;
                }
                // Drop cache entries that no longer exist in DB (and aren't pending save).
                foreach (var k in _cache.Keys.ToList())
                {
                    // Keys are copied first because removing from a dictionary while enumerating
                    // it throws.
                    if (!list.ContainsKey(k) && !_pendingSave.ContainsKey(k)) _cache.Remove(k);
                }
            }
        }
    }
}

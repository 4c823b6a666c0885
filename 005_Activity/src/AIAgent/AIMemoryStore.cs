using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// Two-layer A/B/C + 1-5 memory.
    ///
    /// Session slots (A/B/C) are a client-only scratchpad.
    /// Persistent slots (1-5) are pushed through the optional push callback and
    /// cached in a per-user file as a cold-start fallback.
    ///
    /// This store is just storage + render.
    ///
    /// The memories_id of every non-blank persistent slot is available through
    /// <see cref="GetActivePersistentMemoryIds"/>.
    /// </summary>
    public class AIMemoryStore
    {
        public static readonly string[] SessionSlots = { "A", "B", "C" };
        public static readonly string[] PersistentSlots = { "1", "2", "3", "4", "5" };

        const string EmptyLabel = "EMPTY";
        const string LegacyPersistFileName = "ai_memory_v1.json";

        readonly Func<string, string> _readSession;
        readonly Action<string, string> _writeSession;
        readonly Func<string, string> _readPersistent;
        readonly Action<string, string> _writePersistent;
        readonly Action<int, string, string> _pushPersistentSlot;

        // slot -> memories_id for the currently-held persistent values.
        // Drives GetActivePersistentMemoryIds.
        readonly Dictionary<string, string> _persistentMemoryIds = new Dictionary<string, string>();

        // -1 until the first user is known. No fallback user is ever assumed -> no memory hydration at all.
        int _userId = -1;

        // Bumped on every successful persistent write.
        public int PersistentWriteVersion { get; private set; }

        public bool HasCachedMemory { get; private set; }

        public AIMemoryStore(
            Func<string, string> readSession,
            Action<string, string> writeSession,
            Func<string, string> readPersistent,
            Action<string, string> writePersistent,
            Action<int, string, string> pushPersistentSlot = null)
        {
            _readSession = readSession;
            _writeSession = writeSession;
            _readPersistent = readPersistent;
            _writePersistent = writePersistent;
            _pushPersistentSlot = pushPersistentSlot;

            // Runs on every construction, before any user is known; a failed delete is only
            // logged.
            DeleteLegacyPersistFile();
        }

        public bool SetSession(string slot, string text) => Set(_writeSession, SessionSlots, slot, text, persist: false);

        public bool SetPersistent(string slot, string text)
        {
            // After the write, assign a fresh memories_id, cache it and push it.
            var ok = Set(_writePersistent, PersistentSlots, slot, text, persist: true);
            if (ok)
            {
                PersistentWriteVersion++;
                // A new memories_id per write, even for identical text, so a rewrite never reuses
                // the old id. Blanking a slot still gets an id; GetActivePersistentMemoryIds skips
                // it because the text is blank.
                _persistentMemoryIds[NormalizeSlot(slot)] = Guid.NewGuid().ToString();
                SaveCache();

                // Push the slot id, the new memories_id and the trimmed content.
                _pushPersistentSlot?.Invoke(int.Parse(NormalizeSlot(slot)), _persistentMemoryIds[NormalizeSlot(slot)], text?.Trim() ?? "");
            }

            return ok;
        }

        bool Set(Action<string, string> write, string[] validSlots, string slot, string text, bool persist)
        {
            // "slot 2", " b " and "Slot A" all normalise to "2", "B" and "A", so callers may pass
            // display labels.
            slot = NormalizeSlot(slot);
            if (Array.IndexOf(validSlots, slot) < 0)
            {
                Debug.LogWarning($"[AIMemoryStore] Ignoring write to invalid slot '{slot}'. Valid slots: {string.Join(", ", validSlots)}");
                return false;
            }

            // Null text stores as empty, which clears the slot rather than failing.
            text = text?.Trim() ?? string.Empty;
            write(slot, text);

            return true;
        }

        static string NormalizeSlot(string slot)
        {
            // An empty slot name normalises to empty and is then rejected as invalid.
            if (string.IsNullOrEmpty(slot))
                return string.Empty;
            slot = slot.Trim();
            if (slot.StartsWith("Slot ", StringComparison.OrdinalIgnoreCase))
                slot = slot.Substring("Slot ".Length).Trim();
            return slot.ToUpperInvariant();
        }

        /// <summary>
        /// Switching away from a known account blanks both layers immediately, then
        /// (re)loads the persistent layer from the new account's cache file.
        /// userId == -1 (logged out) loads nothing.
        /// </summary>
        public void HandleUserChanged(int userId)
        {
            // Re-announcing the same user is a no-op, so the slots and cache are not reloaded or
            // wiped.
            if (userId == _userId)
                return;

            bool hadPreviousUser = _userId != -1;
            _userId = userId;
            HasCachedMemory = false;

            // On the first known user nothing is wiped, so slots written before login survive into
            // that user's session. Only a switch away from a real account clears them.
            if (hadPreviousUser)
            {
                // Wipe every slot through the write delegates, so switching accounts
                // can't leave a previous account's memory in a slot.
                foreach (var s in SessionSlots)
                    _writeSession(s, string.Empty);
                foreach (var s in PersistentSlots)
                    _writePersistent(s, string.Empty);

                _persistentMemoryIds.Clear();
            }

            // Logging out (-1) leaves every slot blank and HasCachedMemory false; SaveCache also
            // refuses -1, so no file is written for a logged-out state.
            if (userId != -1)
            {
                // The cache only fills slots it lists; the other slots keep whatever the wipe
                // above left, which is blank after a switch.
                HasCachedMemory = LoadCache();
            }
        }

        /// <summary>
        /// Applies the user's slot 1-5 rows from the server; the local cache is only a
        /// cold-start fallback. Rows with an unknown slot id are ignored, and any slot the
        /// server didn't return (or returned blank) is cleared, so a deleted row can't keep
        /// showing stale local content.
        /// </summary>
        public void ApplyServerMemories(IReadOnlyList<(int slots_id, string memories_id, string memory)> rows)
        {
            // A later row for the same slot overwrites an earlier one, so duplicates resolve to
            // the last row.
            var byTag = new Dictionary<string, (string memories_id, string memory)>();
            if (rows != null)
            {
                foreach (var row in rows)
                {
                    var tag = row.slots_id.ToString();
                    if (Array.IndexOf(PersistentSlots, tag) < 0)
                    {
                        Debug.LogWarning($"[AIMemoryStore] Ignoring server memory row with unknown slot id {row.slots_id}");
                        continue;
                    }
                    byTag[tag] = (row.memories_id, row.memory);
                }
            }

            // Every slot is written on each apply, so a slot missing from the server result is
            // cleared rather than kept from the cache.
            foreach (var slot in PersistentSlots)
            {
                if (byTag.TryGetValue(slot, out var row) && !string.IsNullOrWhiteSpace(row.memory))
                {
                    _writePersistent(slot, row.memory.Trim());
                    _persistentMemoryIds[slot] = row.memories_id;
                }
                else
                {
                    _writePersistent(slot, string.Empty);
                    _persistentMemoryIds.Remove(slot);
                }
            }

            // Set even for an empty or null row list, since a server reply counts as known state.
            HasCachedMemory = true;
            // Rewrites the cache to match the server, dropping entries the server no longer has.
            SaveCache();
        }

        /// <summary>
        /// The memories_ids of the non-blank persistent slots. Blank slots and slots
        /// without a known memories_id contribute nothing.
        /// </summary>
        public string[] GetActivePersistentMemoryIds()
        {
            var ids = new List<string>();
            foreach (var slot in PersistentSlots)
            {
                // Blank text wins over a stored id, so a cleared slot reports nothing even if its
                // id is still held.
                if (string.IsNullOrWhiteSpace(_readPersistent(slot)))
                    continue;
                if (_persistentMemoryIds.TryGetValue(slot, out var memoriesId) && !string.IsNullOrEmpty(memoriesId))
                    ids.Add(memoriesId);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Non-blank session slots as "A: ..." entries.
        /// </summary>
        public string[] RenderSessionSlotEntries()
        {
            var entries = new List<string>();
            foreach (var slot in SessionSlots)
            {
                var value = _readSession(slot);
                if (string.IsNullOrWhiteSpace(value))
                    continue;
                entries.Add($"{slot}: {value.Trim()}");
            }
            return entries.ToArray();
        }

        /// <summary>
        /// Structured label block: every slot listed A–C then 1–5, blank slots as EMPTY.
        /// </summary>
        public string RenderSlots() => Render(_readSession, _readPersistent);

        /// <summary>
        /// Full A/B/C + 1–5 block with every label EMPTY.
        /// </summary>
        public static string RenderEmptySlots() => Render(null, null);

        /// <summary>
        /// Same labeled shape as <see cref="RenderEmptySlots"/>, but seeds any slot present in the
        /// supplied maps with its content while keeping every other slot EMPTY.
        /// </summary>
        public static string RenderSeededSlots(IReadOnlyDictionary<string, string> session, IReadOnlyDictionary<string, string> persistent)
            => Render(slot => session != null && session.TryGetValue(slot, out var v) ? v : null,
                      slot => persistent != null && persistent.TryGetValue(slot, out var v) ? v : null);

        /// <summary>
        /// Footer listing every non-blank slot.
        /// Returns <see cref="string.Empty"/> when nothing is set.
        /// </summary>
        public string RenderActiveMemoryFooter() => RenderActiveMemoryFooter(_readSession, _readPersistent);

        /// <summary>
        /// Seeded-maps version of <see cref="RenderActiveMemoryFooter()"/>.
        /// </summary>
        public static string RenderSeededActiveMemoryFooter(
            IReadOnlyDictionary<string, string> session,
            IReadOnlyDictionary<string, string> persistent)
        {
            return RenderActiveMemoryFooter(
                slot => session != null && session.TryGetValue(slot, out var v) ? v : null,
                slot => persistent != null && persistent.TryGetValue(slot, out var v) ? v : null);
        }

        static string RenderActiveMemoryFooter(Func<string, string> readSession, Func<string, string> readPersistent)
        {
            // Canonical slot order (A/B/C then 1..5), non-blank only.
            var notes = new List<string>();

            // Null readers count as blank, which lets the static render paths pass no source.
            void AddIfSet(Func<string, string> read, string slot)
            {
                var value = read?.Invoke(slot);
                if (!string.IsNullOrWhiteSpace(value))
                    notes.Add(value.Trim());
            }

            foreach (var s in SessionSlots)
                AddIfSet(readSession, s);
            foreach (var s in PersistentSlots)
                AddIfSet(readPersistent, s);

            // An empty string, not a header with no entries, so callers can skip the footer
            // entirely.
            if (notes.Count == 0)
                return string.Empty;

            var sb = new StringBuilder(256);
            sb.AppendLine(ActiveMemoryHeader);
            foreach (var note in notes)
                sb.AppendLine("- " + note);

            // TrimEnd drops the trailing newline from the last AppendLine.
            return sb.ToString().TrimEnd();
        }

        const string ActiveMemoryHeader = "=== ACTIVE MEMORY — APPLY TO THIS RESPONSE ===";

        /// <summary>
        /// Always emits all eight labelled lines in A, B, C, 1..5 order, so the block's shape does
        /// not depend on content.
        /// </summary>
        static string Render(Func<string, string> readSession, Func<string, string> readPersistent)
        {
            var sb = new StringBuilder(256);

            sb.AppendLine("Session Memory:");
            foreach (var slot in SessionSlots)
                sb.AppendLine($"Slot {slot}: {SlotLabel(readSession, slot)}");

            sb.AppendLine("Persistent Memory:");
            foreach (var slot in PersistentSlots)
                sb.AppendLine($"Slot {slot}: {SlotLabel(readPersistent, slot)}");

            return sb.ToString().TrimEnd();
        }

        static string SlotLabel(Func<string, string> read, string slot)
        {
            var value = read?.Invoke(slot);
            // Whitespace-only values render as EMPTY just like null.
            return string.IsNullOrWhiteSpace(value) ? EmptyLabel : value.Trim();
        }

        /// <summary>
        /// One file per user id, so accounts on a shared device never read each other's cache.
        /// </summary>
        string CachePath => Path.Combine(Application.persistentDataPath, $"ai_memory_user_{_userId}.json");

        void SaveCache()
        {
            if (_userId == -1)
                return;

            try
            {
                var model = new CacheModel { userId = _userId };
                foreach (var slot in PersistentSlots)
                {
                    var value = _readPersistent(slot);
                    // Blank slots are left out, so the three lists stay parallel and index-aligned
                    // for LoadCache.
                    if (string.IsNullOrWhiteSpace(value))
                        continue;
                    model.slots.Add(slot);
                    model.values.Add(value.Trim());
                    // An empty string keeps the memoryIds list aligned when a slot has text but no
                    // known id; LoadCache skips empty ids.
                    model.memoryIds.Add(_persistentMemoryIds.TryGetValue(slot, out var id) ? id : "");
                }
                // Any IO or serialisation failure is only logged; the in-memory slots stay as they
                // are.
                File.WriteAllText(CachePath, JsonUtility.ToJson(model));
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[AIMemoryStore] Failed to save memory cache: {e.Message}");
            }
        }

        bool LoadCache()
        {
            try
            {
                if (!File.Exists(CachePath))
                    return false;

                var model = JsonUtility.FromJson<CacheModel>(File.ReadAllText(CachePath));
                if (model?.slots == null || model.values == null)
                    return false;

                // Bounded by both lists so a truncated or hand-edited file cannot index past
                // either one.
                for (int i = 0; i < model.slots.Count && i < model.values.Count; i++)
                {
                    // Entries naming unknown slots are skipped rather than written.
                    if (Array.IndexOf(PersistentSlots, model.slots[i]) >= 0)
                    {
                        _writePersistent(model.slots[i], model.values[i]);
                        if (model.memoryIds != null && i < model.memoryIds.Count && !string.IsNullOrEmpty(model.memoryIds[i]))
                            _persistentMemoryIds[model.slots[i]] = model.memoryIds[i];
                    }
                }
                // True even if no entry was usable, as long as the file parsed.
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[AIMemoryStore] Failed to load memory cache: {e.Message}");
                return false;
            }
        }

        static void DeleteLegacyPersistFile()
        {
            // Removes the old v1 memory file. No migration.
            try
            {
                var legacyPath = Path.Combine(Application.persistentDataPath, LegacyPersistFileName);
                if (File.Exists(legacyPath))
                    File.Delete(legacyPath);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[AIMemoryStore] Failed to delete legacy memory file: {e.Message}");
            }
        }

        [Serializable]
        class CacheModel
        {
            public int userId;
            public List<string> slots = new List<string>();
            public List<string> values = new List<string>();
            public List<string> memoryIds = new List<string>();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using AIAgent;
using UnityEngine;
using General.Configuration;

/// <summary>
/// Static, app-shipped activity reference the AI assistant grounds on when the
/// user asks "what is this activity / how does it work?". One entry per activity,
/// keyed by ModuleType. Resolves natural-language names (marketing name, code
/// name, casual terms) to a module via aliases.
/// </summary>
[CreateAssetMenu(fileName = "ActivityKnowledgeLibrary", menuName = "Jaltador/AIAgent/ActivityKnowledgeLibrary")]
public class SOActivityKnowledge : ScriptableObject
{
    [System.Serializable]
    public class ActivityKnowledgeEntry
    {
        [Tooltip("Canonical activity this entry describes. Submodules resolve to their main module.")]
        public ModuleType Type;

        [Tooltip("User-facing marketing name, e.g. \"Ski the Alps\", \"Cycling the Tour de France\".")]
        public string DisplayName;

        [Tooltip("Comma-separated names the model might pass: marketing name words, the master-prompt activity key (e.g. ski_the_alps), code name (Slalom), and casual terms (skiing, Alps, Dolomites).")]
        [TextArea(1, 3)]
        public string Aliases;

        [Tooltip("What the activity is designed to help with (balance, leg strength, reaction time, etc.).")]
        [TextArea(2, 5)]
        public string Purpose;

        [Tooltip("How the user controls it — movement patterns, standing vs seated control scheme.")]
        [TextArea(2, 6)]
        public string MovementAndControls;

        [Tooltip("Seated vs standing framing. Note if standing-only.")]
        [TextArea(1, 4)]
        public string SeatedStanding;

        [Tooltip("What the camera needs to see for this activity to track correctly.")]
        [TextArea(1, 4)]
        public string CameraSetup;

        [Tooltip("What changes across difficulty levels, configs, and whether it is adjustable at all (e.g. Diving has no difficulty system).")]
        [TextArea(2, 8)]
        public string DifficultyAdjustability;

        [Tooltip("Why it matters clinically. Keep cautious — supports, never promises/cures.")]
        [TextArea(2, 5)]
        public string ClinicalRationale;

        [Tooltip("Optional: common user questions + brief answers worth grounding on.")]
        [TextArea(1, 5)]
        public string CommonQuestions;
    }

    [SerializeField]
    private List<ActivityKnowledgeEntry> _entries = new List<ActivityKnowledgeEntry>();

    private Dictionary<ModuleType, ActivityKnowledgeEntry> _byType;
    private Dictionary<string, ModuleType> _byAlias;

    private void BuildLookup()
    {
        _byType = new Dictionary<ModuleType, ActivityKnowledgeEntry>(_entries.Count);
        _byAlias = new Dictionary<string, ModuleType>(StringComparer.OrdinalIgnoreCase);

        foreach (var entry in _entries)
        {
            // Null entries and ModuleType.None are skipped, so None can never resolve.
            if (entry == null || entry.Type == ModuleType.None)
                continue;

            // If two entries share a Type, the later one replaces the earlier in _byType, but
            // aliases stay with the earlier one.
            _byType[entry.Type] = entry;

            // Registered in order: the enum name first, then the display name, then the listed
            // aliases.
            RegisterAlias(entry.Type.ToString(), entry.Type);
            RegisterAlias(entry.DisplayName, entry.Type);

            if (!string.IsNullOrWhiteSpace(entry.Aliases))
            {
                // Aliases may be split by commas or line breaks; empty pieces are dropped.
                foreach (var alias in entry.Aliases.Split(new[] { ',', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                    RegisterAlias(alias, entry.Type);
            }
        }
    }

    private void RegisterAlias(string alias, ModuleType type)
    {
        if (string.IsNullOrWhiteSpace(alias))
            return;
        // Aliases are trimmed and compared case-insensitively; a name already claimed by an
        // earlier entry keeps its first module.
        _byAlias.TryAdd(alias.Trim(), type); // first registration wins
    }

    /// <summary>
    /// Resolves a natural-language activity name/alias to its ModuleType.
    /// Exact alias match first, then longest containing-match (so "cycling video"
    /// resolves via the "cycling" alias rather than failing outright).
    /// </summary>
    public ModuleType? ResolveModule(string query)
    {
        if (string.IsNullOrWhiteSpace(query))
            return null;

        // Like the narrator library, the lookup is built once, lazily, and never refreshed.
        if (_byAlias == null)
            BuildLookup();

        var q = query.Trim();

        if (_byAlias.TryGetValue(q, out var exact))
            return exact;

        // Fallback: longest alias contained within the query.
        ModuleType? best = null;
        // An alias must be strictly longer than the current best to replace it, so among
        // equal-length matches the first in dictionary order wins.
        int bestLen = 0;
        foreach (var kvp in _byAlias)
        {
            if (kvp.Key.Length <= bestLen)
                continue;
            // Plain substring match, so a short alias such as "ski" can also match inside
            // unrelated words.
            if (q.IndexOf(kvp.Key, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                best = kvp.Value;
                bestLen = kvp.Key.Length;
            }
        }

        return best;
    }

    /// <summary>Returns the knowledge entry for a module, or null.</summary>
    public ActivityKnowledgeEntry GetEntry(ModuleType type)
    {
        if (_byType == null)
            BuildLookup();

        // Resolve submodules to their main module so entries only need to cover
        // parent activities where submodules inherit.
        var main = ModuleTypeHelper.GetMainModuleType(type);
        // The main-module entry is checked first; the submodule's own entry is used only when its
        // parent has none.
        if (_byType.TryGetValue(main, out var entry))
            return entry;
        return _byType.TryGetValue(type, out var own) ? own : null;
    }

    /// <summary>
    /// Renders an entry as compact plain text suitable for injection into the
    /// assistant prompt. Empty fields are omitted to save tokens.
    /// </summary>
    public string GetKnowledgeText(string query)
    {
        var type = ResolveModule(query);
        return type == null ? null : GetKnowledgeText(type.Value);
    }

    /// <summary>
    /// Renders a module's reference entry as compact text (many modules — every
    /// submodule and adapted game — aim at the same main-module entry). Empty
    /// fields are omitted to save tokens. Null when no entry exists.
    /// </summary>
    public string GetKnowledgeText(ModuleType type)
    {
        var entry = GetEntry(type);
        if (entry == null)
            return null;

        var localized = AIScreenContext.LocalizedActivityTitle(entry.Type);
        // The localized title wins; otherwise DisplayName, and if that is blank, the enum name.
        var title = localized ?? (string.IsNullOrWhiteSpace(entry.DisplayName) ? entry.Type.ToString() : entry.DisplayName);

        var sb = new StringBuilder();
        sb.AppendLine($"ACTIVITY REFERENCE — {title}");
        AppendField(sb, "Purpose", entry.Purpose);
        AppendField(sb, "Movement and controls", entry.MovementAndControls);
        AppendField(sb, "Seated vs standing", entry.SeatedStanding);
        AppendField(sb, "Camera setup", entry.CameraSetup);
        AppendField(sb, "Difficulty and adjustability", entry.DifficultyAdjustability);
        AppendField(sb, "Clinical rationale", entry.ClinicalRationale);
        AppendField(sb, "Common questions", entry.CommonQuestions);

        // TrimEnd drops the trailing newline left by the last AppendLine.
        return sb.ToString().TrimEnd();
    }

    private static void AppendField(StringBuilder sb, string label, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return;
        sb.Append(label).Append(": ").AppendLine(value.Trim());
    }

    /// <summary>All activity display names, localized where available.</summary>
    public IEnumerable<string> GetDisplayNames()
    {
        foreach (var entry in _entries)
        {
            if (entry == null || entry.Type == ModuleType.None)
                continue;
            var localized = AIScreenContext.LocalizedActivityTitle(entry.Type);
            // Entries with no localized title and a blank DisplayName are left out.
            var name = localized ?? entry.DisplayName;
            if (!string.IsNullOrWhiteSpace(name))
                yield return name.Trim();
        }
    }

    /// <summary>True if an entry exists for this type's main module.</summary>
    public bool HasEntry(ModuleType type)
    {
        if (_byType == null)
            BuildLookup();
        // This checks only the main module, so it can return false where GetEntry would still find
        // a submodule's own entry.
        return _byType.ContainsKey(ModuleTypeHelper.GetMainModuleType(type));
    }
}

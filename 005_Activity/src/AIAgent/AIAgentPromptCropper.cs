using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AIAgent
{
    /// <summary>
    /// Crops blocks and actions from prompts that aren't relevant to the current context.
    /// Works with [BLOCK:name]...[/BLOCK:name] and [ACTION:name]...[/ACTION:name] tags in prompts.
    /// </summary>
    public static class AIAgentPromptCropper
    {
        /// <summary>
        /// The backreference \1 closes a block only on the tag with the same name, and the lazy .*?
        /// stops at its first close tag, so same-named blocks cannot nest. Singleline lets a block
        /// span lines.
        /// </summary>
        private static readonly Regex BlockPattern = new Regex(
            @"\[BLOCK:(\w+)\].*?\[/BLOCK:\1\]",
            RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// An optional trailing '*' is part of the key, so "set_exercise*" opens and closes as its
        /// own tag. Such wildcard entries carry descriptions only and are never kept as prompt
        /// text.
        /// </summary>
        private static readonly Regex ActionPattern = new Regex(
            @"\[ACTION:(\w+\*?)\].*?\[/ACTION:\1\]",
            RegexOptions.Singleline | RegexOptions.Compiled);

        // Activity blocks ([ACTIVITY:key]...[/ACTIVITY:key]) hold the per-activity sections of a prompt.
        private static readonly Regex ActivityPattern = new Regex(
            @"\[ACTIVITY:(\w+)\].*?\[/ACTIVITY:\1\]",
            RegexOptions.Singleline | RegexOptions.Compiled);

        // A {screen:<tag-substring>} placeholder at the start of a line, followed by the indented
        // rule lines that belong to it (until the next placeholder or outdented text).
        // Group 1 is the indentation prefix, group 2 the substring matched against the app
        // context descriptions, group 3 the rest of the placeholder line, group 4 the rule lines.
        private static readonly Regex ScreenPlaceholderPattern = new Regex(
            @"(?m)^([ \t]*)\{screen:([^}]+)\}([^\n]*)\n((?:(?![ \t]*\{screen:)[ \t]+[^\n]*\n)*)",
            RegexOptions.Compiled);

        // Collapses runs of 3+ newlines (physical blank lines separate the sections) to exactly 2.
        private static readonly Regex ExtraBlankLines = new Regex(@"\n([ \t]*\n){2,}", RegexOptions.Compiled);

        // A possibly-indented activity heading line such as "[Nazwa ćwiczenia]:" plus any
        // whitespace after it.
        private static readonly Regex ActivityHeadingLine = new Regex(
            @"^([ \t]*)[^\r\n:]+:([ \t\r]*)$", RegexOptions.Multiline | RegexOptions.Compiled);

        // The "Goal:" and "Also called:" lines kept when an activity section is compacted.
        private static readonly Regex CompactActivityKeptLine = new Regex(
            @"^[ \t]*(Goal|Also called):", RegexOptions.Compiled);

        // An activity section's "Goal: <...>." line, as supplied by the body itself -- lifted
        // into the open tool description.
        private static readonly Regex ActivityGoalLine = new Regex(
            @"^[ \t]*Goal:[ \t]*(.+?)\s*$", RegexOptions.Multiline | RegexOptions.Compiled);

        // Top-level section markers:  === Name ===  (must start at beginning of line)
        // Matches the whole marker line including trailing newline so it can be removed
        private static readonly Regex SectionPattern = new Regex(
            @"(?m)^[ \t]*===\s*(.+?)\s*===[ \t]*\n",
            RegexOptions.Compiled);

        /// <summary>
        /// Returns the set of block keys that should be active for the given app contexts.
        /// Checks each screen definition's AppContextTag against the provided contexts.
        /// </summary>
        public static HashSet<string> GetActiveBlockKeys(IEnumerable<AIAgentAppContext> appContexts)
        {
            var activeKeys = new HashSet<string>();
            if (AIAgentManager.MemoryFeaturesEnabled)
                activeKeys.Add("memory");

            if (appContexts == null) return activeKeys;

            var contextList = new List<string>();
            foreach (var ctx in appContexts)
                contextList.Add(ctx.ContextDescription);

            foreach (var screen in AIScreenContext.AllScreens)
            {
                string tag = screen.AppContextTag;
                // A tag of two characters or fewer has no name inside its outer brackets, and
                // Substring(1, Length - 2) needs at least two characters to work.
                if (tag.Length <= 2) continue;
                // This strips the outer brackets and any "Popup: " prefix and keeps the text
                // before the first '|'. For example, a tag "[Popup: Settings|x]" gives the name
                // "Settings", which is then looked for as a substring of each context description.
                string name = tag.Substring(1, tag.Length - 2)
                    .Replace("Popup: ", "")
                    .Split('|')[0]
                    .Trim();

                foreach (string ctxDesc in contextList)
                {
                    // A substring test, so a short name can also match a longer description that
                    // contains it. An empty name matches every context.
                    if (ctxDesc.Contains(name))
                    {
                        if (screen.ScreenBlocks != null)
                            foreach (var blockKey in screen.ScreenBlocks)
                                activeKeys.Add(blockKey);
                        // One matching context is enough to add this screen's blocks. Checking
                        // further contexts would add nothing new.
                        break;
                    }
                }
            }

            return activeKeys;
        }

        /// <summary>
        /// Keeps the content of active blocks; removes the content of all other blocks.
        /// </summary>
        public static string CropBlocks(string prompt, HashSet<string> activeBlocks)
        {
            if (string.IsNullOrEmpty(prompt)) return prompt;

            string result = BlockPattern.Replace(prompt, match =>
            {
                string key = match.Groups[1].Value;
                // activeBlocks must not be null, because this line would throw on the first block
                // in the prompt.
                if (activeBlocks.Contains(key))
                {
                    string openTag = "[BLOCK:" + key + "]";
                    string closeTag = "[/BLOCK:" + key + "]";
                    string full = match.Value;
                    // The tags are cut by length rather than by searching, which works because the
                    // match always starts with the open tag and ends with the close tag. For
                    // example, a key "memory" removes 14 leading and 15 trailing characters.
                    full = full.Substring(openTag.Length);
                    full = full.Substring(0, full.Length - closeTag.Length);
                    return full;
                }
                return string.Empty;
            });

            // Removing a block leaves the blank lines on both sides of it, so runs of three or
            // more newlines collapse back to one blank line.
            return ExtraBlankLines.Replace(result, "\n\n");
        }

        /// <summary>
        /// Crops per-activity sections. With activeActivityKey set, the matching ACTIVITY section
        /// survives intact and every other one collapses to its compact catalog form (heading
        /// plus its goal / "also called" lines). With null, every section stays intact. The name
        /// in an activity heading is replaced with the name that nameForKey returns for the
        /// section's ACTIVITY key.
        /// </summary>
        /// <param name="prompt">The unfiltered prompt text.</param>
        /// <param name="activeActivityKey">The ACTIVITY key that stays full-length; null for all.</param>
        /// <param name="nameForKey">Maps an ACTIVITY key to its player-facing name; optional.</param>
        public static string CropActivities(string prompt, string activeActivityKey,
            Func<string, string> nameForKey = null)
        {
            if (string.IsNullOrEmpty(prompt)) return prompt;

            string result = ActivityPattern.Replace(prompt, match =>
            {
                string key = match.Groups[1].Value;
                string openTag = "[ACTIVITY:" + key + "]";
                string closeTag = "[/ACTIVITY:" + key + "]";
                string full = match.Value;
                full = full.Substring(openTag.Length);
                full = full.Substring(0, full.Length - closeTag.Length);

                // The heading's name becomes the section's player-facing name.
                string name = nameForKey != null ? nameForKey(key) : null;
                // The count argument of 1 renames only the first heading-like line, meaning the
                // first line in the section that ends with a colon. Later "Label:" lines stay as
                // they are.
                if (!string.IsNullOrEmpty(name))
                    full = ActivityHeadingLine.Replace(full,
                        m => m.Groups[1].Value + name + ":" + m.Groups[2].Value, 1);

                // A null activeActivityKey keeps every section at full length. With a key set, a
                // section is kept whole only if its key is equal to it, compared case-sensitively.
                if (activeActivityKey != null && key != activeActivityKey)
                    return CompactActivity(full);
                return full;
            });

            return ExtraBlankLines.Replace(result, "\n\n");
        }

        // Drops every non-blank line of an activity section except its first one and its
        // catalog-entry lines ("Goal:" / "Also called:") -- the compact catalog form.
        // The surviving lines keep their physical newlines so the caller's blank-line
        // collapse still sees the gaps between activities.
        private static string CompactActivity(string content)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (string line in content.Split('\n'))
            {
                // Blank lines are skipped, so "first" always refers to the first non-blank line,
                // which is normally the heading.
                if (string.IsNullOrWhiteSpace(line)) continue;
                if (first || CompactActivityKeptLine.IsMatch(line))
                {
                    // Each kept line gets a leading '\n' and the result gets a trailing one. The
                    // compact form therefore sits on its own lines wherever the tags were.
                    sb.Append('\n').Append(line);
                    first = false;
                }
            }
            return sb.Append('\n').ToString();
        }

        /// <summary>
        /// Keeps on-action content; removes off-action content.
        /// </summary>
        public static string CropActions(string prompt, HashSet<string> activeActions)
        {
            if (string.IsNullOrEmpty(prompt)) return prompt;

            string result = ActionPattern.Replace(prompt, match =>
            {
                string key = match.Groups[1].Value;
                // Wildcard actions hold only descriptions for ResolveActionDescription, so they
                // are always removed from the prompt text.
                if (key.EndsWith("*")) return string.Empty;

                // activeActions must not be null once the prompt contains a non-wildcard ACTION
                // tag.
                if (activeActions.Contains(key))
                {
                    string openTag = "[ACTION:" + key + "]";
                    string closeTag = "[/ACTION:" + key + "]";
                    string full = match.Value;
                    full = full.Substring(openTag.Length);
                    full = full.Substring(0, full.Length - closeTag.Length);
                    return full;
                }
                return string.Empty;
            });

            return ExtraBlankLines.Replace(result, "\n\n");
        }

        /// <summary>
        /// Extracts a map of action key → description text from the full prompt.
        /// Multi-line descriptions are collapsed into single spaces.
        /// </summary>
        public static Dictionary<string, string> ExtractActionDescriptions(string prompt)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(prompt)) return result;

            foreach (Match m in ActionPattern.Matches(prompt))
            {
                string key = m.Groups[1].Value;
                string openTag = "[ACTION:" + key + "]";
                string closeTag = "[/ACTION:" + key + "]";
                string content = m.Value;
                content = content.Substring(openTag.Length);
                content = content.Substring(0, content.Length - closeTag.Length);

                var sb = new StringBuilder();
                foreach (string line in content.Split('\n'))
                {
                    string trimmed = line.Trim();
                    if (string.IsNullOrEmpty(trimmed)) continue;
                    if (sb.Length > 0) sb.Append(' ');
                    sb.Append(trimmed);
                }
                // Actions with an empty body get no entry. If a key appears more than once, the
                // last non-empty body wins.
                if (sb.Length > 0)
                    result[key] = sb.ToString();
            }

            return result;
        }

        /// <summary>
        /// Returns the description for an action key from extracted descriptions.
        /// Checks exact match first, then wildcard match (e.g. "change_exercise_level" matches "set_exercise*").
        /// Returns null if no description found.
        /// </summary>
        public static string ResolveActionDescription(Dictionary<string, string> descriptions, string actionKey)
        {
            if (descriptions == null) return null;

            // An exact key always takes precedence. Among wildcard keys, the first one enumerated
            // whose prefix matches wins, and Dictionary enumeration order is not guaranteed. A
            // bare "*" key matches every action. actionKey must not be null.
            if (descriptions.TryGetValue(actionKey, out string exact))
                return exact;

            foreach (var kvp in descriptions)
            {
                if (kvp.Key.EndsWith("*"))
                {
                    string prefix = kvp.Key.Substring(0, kvp.Key.Length - 1);
                    if (actionKey.StartsWith(prefix))
                        return kvp.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Extracts the body's own "Goal:" statement for each ACTIVITY section, without the
        /// trailing period. Keyed by ACTIVITY key; a section without a goal line simply has
        /// no entry.
        /// </summary>
        public static Dictionary<string, string> ExtractActivityGoals(string prompt)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(prompt)) return result;

            foreach (Match m in ActivityPattern.Matches(prompt))
            {
                // Only the first "Goal:" line in a section is used. The lazy group together with
                // \s*$ leaves trailing whitespace and '\r' out of the goal.
                Match goalLine = ActivityGoalLine.Match(m.Value);
                if (goalLine.Success)
                    result[m.Groups[1].Value] = goalLine.Groups[1].Value.TrimEnd('.');
            }

            return result;
        }

        /// <summary>
        /// One line of the activity catalog ("[Name]" / "[Name] (goal)"): the player-facing
        /// name, plus the goal statement in parentheses when there is one.
        /// </summary>
        public static string FormatActivityCatalogEntry(string activityName, string goal)
        {
            return string.IsNullOrEmpty(goal)
                ? activityName
                : activityName + " (" + goal + ")";
        }

        /// <summary>
        /// Appends "This activity works on: <goal>." to each open_&lt;ACTIVITY key&gt;
        /// tool description, creating the description when none exists.
        /// </summary>
        public static void AddActivityGoalsToOpenToolDescriptions(Dictionary<string, string> descriptions,
            IReadOnlyDictionary<string, string> goals)
        {
            if (descriptions == null || goals == null) return;
            foreach (KeyValuePair<string, string> kvp in goals)
            {
                string key = "open_" + kvp.Key;
                // An inherited wildcard description is copied under the exact key "open_<key>"
                // with the goal appended. The wildcard entry itself is left unchanged.
                string existing = ResolveActionDescription(descriptions, key);
                string goalSentence = "This activity works on: " + kvp.Value + ".";
                descriptions[key] = string.IsNullOrWhiteSpace(existing)
                    ? goalSentence
                    : existing.TrimEnd() + " " + goalSentence;
            }
        }

        /// <summary>
        /// Extracts the trimmed body of a [BLOCK:x]body[/BLOCK:x] block from a prompt.
        /// Null when the block is absent.
        /// </summary>
        public static string ExtractBlockContent(string prompt, string blockKey)
        {
            string open = "[BLOCK:" + blockKey + "]";
            string close = "[/BLOCK:" + blockKey + "]";
            // prompt must not be null. Only the first occurrence of the open tag is used, and the
            // close tag is searched for after it.
            int start = prompt.IndexOf(open);
            if (start < 0) return null;
            start += open.Length;
            int end = prompt.IndexOf(close, start);
            if (end < 0) return null;
            return prompt.Substring(start, end - start).Trim();
        }

        /// <summary>
        /// Picks a random line from a master prompt's greeting_closers block -- one
        /// closing sentence per line; dash list markers and surrounding quotes are
        /// stripped. Null when the prompt has no non-empty line there.
        /// </summary>
        public static string PickGreetingCloser(string masterPrompt, System.Random random)
        {
            string content = string.IsNullOrEmpty(masterPrompt)
                ? null
                : ExtractBlockContent(masterPrompt, GreetingClosersBlock);
            if (string.IsNullOrWhiteSpace(content))
                return null;

            var closers = content.Split('\n')
                .Select(line => line.Trim().TrimStart('-').Trim().Trim('"'))
                .Where(line => line.Length > 0)
                .ToList();
            // random must not be null when a closer exists. Next(n) returns a value in the range
            // [0, n).
            return closers.Count > 0 ? closers[random.Next(closers.Count)] : null;
        }

        /// <summary>
        /// Fills the {greeting_closer} placeholder. A null or empty closer removes the
        /// placeholder; text that does not contain the placeholder passes through unchanged.
        /// </summary>
        public static string FillGreetingCloser(string prompt, string closer)
        {
            // Every occurrence of the placeholder is replaced with the same closer.
            if (string.IsNullOrEmpty(prompt) || !prompt.Contains(GreetingCloserPlaceholder))
                return prompt;
            string replacement = string.IsNullOrEmpty(closer)
                ? string.Empty
                : "Your closing question this time, reworded to fit what you just said and in the user's language: \"" + closer + "\"";
            return prompt.Replace(GreetingCloserPlaceholder, replacement);
        }

        // Post-processing to collapse runs of 3+ newlines into exactly 2

        public static string CollapseBlankLines(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return ExtraBlankLines.Replace(text, "\n\n");
        }

        public const string GreetingCloserPlaceholder = "{greeting_closer}";
        public const string GreetingClosersBlock = "greeting_closers";

        /// <summary>
        /// Replaces the line of each {screen:&lt;tag substring&gt;} placeholder with the
        /// description of the first active context that contains the substring (plus the rest
        /// of the placeholder line after " —" when it is not blank), keeping its rule lines.
        /// When no active context contains the substring, the placeholder and all of its rule
        /// lines are removed.
        /// </summary>
        public static string InjectScreenTags(string prompt, IEnumerable<AIAgentAppContext> appContexts)
        {
            // A null context list leaves all placeholders in place, whereas an empty list removes
            // every placeholder together with its rule lines.
            if (string.IsNullOrEmpty(prompt) || appContexts == null) return prompt;

            var contexts = appContexts.ToList();

            string result = ScreenPlaceholderPattern.Replace(prompt, match =>
            {
                string indent = match.Groups[1].Value;
                string tagSubstring = match.Groups[2].Value;
                string extraClause = match.Groups[3].Value;
                string ruleBody = match.Groups[4].Value;

                AIAgentAppContext matchedContext = null;
                foreach (var ctx in contexts)
                {
                    if (ctx.ContextDescription.Contains(tagSubstring))
                    {
                        matchedContext = ctx;
                        break;
                    }
                }
                if (matchedContext == null) return string.Empty;
                var sb = new StringBuilder();
                sb.Append(indent);
                sb.Append(matchedContext.ContextDescription);
                // extraClause is appended untrimmed after " —", so the whitespace that followed
                // the placeholder is kept as the separator.
                if (!string.IsNullOrEmpty(extraClause.Trim()))
                {
                    sb.Append(" —");
                    sb.Append(extraClause);
                }
                sb.Append('\n');
                if (!string.IsNullOrEmpty(ruleBody))
                    sb.Append(ruleBody);
                return sb.ToString();
            });

            result = ExtraBlankLines.Replace(result, "\n\n");

            return result;
        }

        /// <summary>
        /// Removes ===ACTIONS=== and ===RESPONSE FORMAT=== sections from a prompt.
        /// Only for prompts where the model uses function calling (tool_calls in response),
        /// where those sections are redundant — the API handles tool schemas and the response format.
        /// </summary>
        public static string StripToolCallingRedundantSections(string prompt)
        {
            if (string.IsNullOrEmpty(prompt)) return prompt;

            var sections = new HashSet<string>
            {
                "ACTIONS",
                "RESPONSE FORMAT",
            };

            // Only lines that consist entirely of a "=== Name ===" marker count, so a "===" inside
            // ordinary text does not split sections.
            var matches = SectionPattern.Matches(prompt);
            // A prompt without markers is returned unchanged, and its blank lines are not
            // collapsed.
            if (matches.Count == 0) return prompt;

            // Determine each section's full range (marker start -> next marker start or EOF)
            var ranges = new List<(int start, int end, string name)>();
            for (int i = 0; i < matches.Count; i++)
            {
                string name = matches[i].Groups[1].Value.Trim();
                int start = matches[i].Index;
                // A section runs up to the next marker of any name. Text before the first marker
                // is never removed.
                int end = i + 1 < matches.Count ? matches[i + 1].Index : prompt.Length;
                ranges.Add((start, end, name));
            }

            var sb = new StringBuilder(prompt.Length);
            int lastCopied = 0;

            foreach (var (start, end, name) in ranges)
            {
                if (sections.Contains(name))
                {
                    // The ranges are in ascending order and do not overlap, so copying the gap
                    // since the last removed section and then skipping to its end rebuilds
                    // everything else in order.
                    sb.Append(prompt, lastCopied, start - lastCopied);
                    lastCopied = end;
                }
            }

            if (lastCopied < prompt.Length)
                sb.Append(prompt, lastCopied, prompt.Length - lastCopied);

            string result = sb.ToString();
            return ExtraBlankLines.Replace(result, "\n\n");
        }

    }
}

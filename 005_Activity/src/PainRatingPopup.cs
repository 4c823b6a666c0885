/*
 * Runs a modal pain rating. Toggles pick a level, where the toggle at index i is level i + 1 and
 * no toggle means 0, and a dropdown picks a body area. A confirm, from the button or an AI tool,
 * reports the level and the canonical English area name. AI agent tools are registered in Start.
 * While the modal is open, the level, area, confirm and close tools are on and the open tool is
 * off; closing flips this back, releases the close-popup claim and removes the screen context.
 * Tool values are either plain values or a small JSON-like object read by substring search.
 */
using System;
using System.Collections.Generic;
using AIAgent;
using General;
using General.Extensions;
using UI.General.Modal;
using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

public class PainRatingPopup : MonoBehaviour
{
    [SerializeField] private Modal _modal;
    [SerializeField] private ToggleGroup _toggleGroup;
    [SerializeField] private Toggle[] _painToggles;
    [SerializeField] private TMPro.TMP_Dropdown _painAreaDropdown;
    [SerializeField] private Button _confirmButton;

    private AIAgentCapability _openPainPopupCapability;
    private AIAgentCapability _painLevelCapability;
    private AIAgentCapability _painAreaCapability;
    private AIAgentCapability _painConfirmCapability;
    private AIAgentCapability _painCloseCapability;

    public event Action<int, string> OnPainConfirmed;

    private AIAgentAppContext _painPopupScreenContext;

    /// <summary>
    /// A null modal counts as closed; the setters and CloseAsConfirmed do nothing while this is
    /// false.
    /// </summary>
    public bool IsOpen => _modal != null && _modal.gameObject.activeSelf;

    /// <summary>
    /// This text goes to ClaimClosePopup together with the close action, so it is attached to the
    /// shared close tool for as long as this popup holds it.
    /// </summary>
    public const string ClosePopupHint = "On the Pain Rating popup this is ALSO how you handle a user with no pain to report: they decline, say they're fine or it's nothing, or would rather not get into it. Call it in that same response. An acknowledgement without this call leaves the popup on their screen.";

    /// <summary>
    /// The dropdown options are built from these keys in this order, so the dropdown value indexes
    /// this list and PainAreaEnglish alike; adding an area means inserting it at the same position
    /// in both.
    /// </summary>
    private static readonly List<string> PainAreaKeys = new()
    {
        "PainArea/General",
        "PainArea/Neck",
        "PainArea/LeftShoulder",
        "PainArea/RightShoulder",
        "PainArea/UpperBack",
        "PainArea/LowerBack",
        "PainArea/LeftArm",
        "PainArea/RightArm",
        "PainArea/LeftElbow",
        "PainArea/RightElbow",
        "PainArea/LeftWrist",
        "PainArea/RightWrist",
        "PainArea/LeftHand",
        "PainArea/RightHand",
        "PainArea/Chest",
        "PainArea/Abdomen",
        "PainArea/LeftHip",
        "PainArea/RightHip",
        "PainArea/LeftKnee",
        "PainArea/RightKnee",
        "PainArea/LeftAnkle",
        "PainArea/RightAnkle",
        "PainArea/LeftFoot",
        "PainArea/RightFoot",
        "PainArea/LeftLeg",
        "PainArea/RightLeg",
        "PainArea/Other"
    };

    // English canonical names - what the AI agent uses. Indexes have to line up with PainAreaKeys.
    private static readonly List<string> PainAreaEnglish = new()
    {
        "General",
        "Neck",
        "Left Shoulder",
        "Right Shoulder",
        "Upper Back",
        "Lower Back",
        "Left Arm",
        "Right Arm",
        "Left Elbow",
        "Right Elbow",
        "Left Wrist",
        "Right Wrist",
        "Left Hand",
        "Right Hand",
        "Chest",
        "Abdomen",
        "Left Hip",
        "Right Hip",
        "Left Knee",
        "Right Knee",
        "Left Ankle",
        "Right Ankle",
        "Left Foot",
        "Right Foot",
        "Left Leg",
        "Right Leg",
        "Other"
    };

    private void Awake()
    {
        // Letting every toggle be off is what makes level 0, meaning unrated, possible; Show and
        // SetPainLevel rely on it when they clear all toggles.
        _toggleGroup.allowSwitchOff = true;
        PopulateDropdown();

        _confirmButton.onClick.AddListener(Confirm);
        _modal.OnClose += HandleModalClosed;

        // Every level change re-checks the confirm button and pushes the new selection to the AI
        // context, while an area change only updates the context.
        foreach (Toggle toggle in _painToggles)
        {
            toggle.onValueChanged.AddListener(_ =>
            {
                UpdateConfirmButton();
                RefreshAIScreenContext();
            });
        }

        _painAreaDropdown.onValueChanged.AddListener(_ => RefreshAIScreenContext());
    }

    private void Start()
    {
        // When no AIAgentManager exists, nothing is registered and every capability field stays
        // null, which the null checks in EnablePopupTools and OnDestroy allow for.
        RegisterAITools();
    }

    private void OnDestroy()
    {
        _confirmButton.onClick.RemoveListener(Confirm);
        if (_modal != null) _modal.OnClose -= HandleModalClosed;

        // Hands back the close tool, drops the screen context and disables the other tools.
        if (_painCloseCapability != null) EnablePopupTools(false);
        // This must run after the line above, because EnablePopupTools(false) turns the open tool
        // back on.
        if (_openPainPopupCapability != null) _openPainPopupCapability.Enabled = false;
    }

    private void PopulateDropdown()
    {
        // Clearing first keeps the option count equal to PainAreaKeys when Show rebuilds the
        // labels on each open.
        _painAreaDropdown.ClearOptions();
        var options = new List<string>();
        foreach (string key in PainAreaKeys)
            options.Add(key.GetLocalizedText());
        _painAreaDropdown.AddOptions(options);
    }

    private void RegisterAITools()
    {
        var aiAgentManager = Globals.Singleton<AIAgentManager>.Instance;
        if (aiAgentManager == null) return;

        // The open tool starts from level 0 and area "". For example,
        // {"pain_level":7,"area":"neck"} prefills toggle 7 and Neck, while the plain value "knee"
        // gives level 0 and Left Knee.
        _openPainPopupCapability = aiAgentManager.AddAIFunctionality("open_pain_popup", "Opened pain popup", (string value) =>
        {
            (int preselectedLevel, string preselectedArea) = ApplyToolToSelection("open_pain_popup", value, 0, "");
            Show(preselectedLevel, preselectedArea);
            Debug.Log($"[AIAgent] Pain popup opened: prefill level={preselectedLevel}, area={preselectedArea}");
        });
        _openPainPopupCapability.ContextChanging = true;

        // The area is applied before the level check, so a JSON value can still change the area
        // when the level stays the same. For example, with the current level at 4, the value "abc"
        // fails to parse, resolves back to 4, and only logs a warning.
        _painLevelCapability = aiAgentManager.AddAIFunctionality("set_pain_level", "Set pain level", (string value) =>
        {
            int current = GetSelectedPainLevel();
            (int level, string area) = ApplyToolToSelection("set_pain_level", value, current, GetSelectedPainArea());
            SetPainArea(area);
            if (level == current)
            {
                Debug.LogWarning($"[AIAgent] set_pain_level left the level at {level} (value: {value})");
                return;
            }

            SetPainLevel(level);
            Debug.Log($"[AIAgent] Pain popup level set to {level}, awaiting confirm");
        });

        // Only the resolved area is used here; the current level passes through unchanged.
        _painAreaCapability = aiAgentManager.AddAIFunctionality("set_pain_area", "Set pain area", (string value) =>
        {
            string area = ApplyToolToSelection("set_pain_area", value, GetSelectedPainLevel(), GetSelectedPainArea()).Item2;
            SetPainArea(area);
            Debug.Log($"[AIAgent] Pain popup area updated: {value}");
        });

        _painLevelCapability.ContextChanging = true;
        _painAreaCapability.ContextChanging = true;

        // This path records through AIAgentManager.RecordPainFromAI while the button records
        // through GlobalBehaviours, but both go through CloseAsConfirmed, so OnPainConfirmed fires
        // either way.
        _painConfirmCapability = aiAgentManager.AddAIFunctionality("confirm_pain", "Confirmed pain report", (string _) =>
        {
            // Same guard as the confirm button: no level chosen means nothing to report.
            if (GetSelectedPainLevel() == 0)
            {
                Debug.LogWarning("[AIAgent] confirm_pain ignored: no pain level selected");
                return;
            }

            if (!CloseAsConfirmed(out int painLevel, out string painArea)) return;

            Globals.Singleton<AIAgentManager>.Instance?.RecordPainFromAI(painLevel, painArea);
            Debug.Log("[AIAgent] Pain popup confirmed via AI tool");
        });

        // Closing lets the agent back out without confirming a report.
        ClaimClosePopupCapability();

        // Only open_pain_popup stays usable until Show calls EnablePopupTools(true).
        _painLevelCapability.Enabled = false;
        _painAreaCapability.Enabled = false;
        _painConfirmCapability.Enabled = false;
        _painCloseCapability.Enabled = false;
    }

    private void ClaimClosePopupCapability()
    {
        // The claim is made again in every Show, because closing hands it back through
        // ReleaseAIFunctionality.
        _painCloseCapability = Globals.Singleton<AIAgentManager>.Instance?.ClaimClosePopup(this, () =>
        {
            Hide();
            Debug.Log("[AIAgent] Pain popup closed via AI tool");
        }, ClosePopupHint);
    }

    /// <summary>
    /// Shows the pain rating popup
    /// </summary>
    public void Show(int preselectedPainLevel = 0, string preselectedArea = "")
    {
        var aiAgentManager = Globals.Singleton<AIAgentManager>.Instance;
        // Any popup the manager counts as current is closed before this one claims the close tool.
        aiAgentManager?.CloseCurrentPopup();
        ClaimClosePopupCapability();

        PopulateDropdown();

        // Reset all toggles to off so each popup instance starts fresh
        foreach (var toggle in _painToggles)
            toggle.isOn = false;

        // A level outside 1 to the toggle count leaves every toggle off, so the popup opens
        // unrated.
        if (preselectedPainLevel >= 1 && preselectedPainLevel <= _painToggles.Length)
            _painToggles[preselectedPainLevel - 1].isOn = true;

        // An empty area resolves to index 0, which is General.
        _painAreaDropdown.value = FindAreaIndex(preselectedArea);

        UpdateConfirmButton();
        _modal.Open();
        // This comes after the toggles and dropdown are set and the modal is open, so the screen
        // context is built from the prefilled selection.
        EnablePopupTools(true);
    }

    private void UpdateConfirmButton()
    {
        // Level 0 is the only state that disables confirming from the button.
        _confirmButton.interactable = GetSelectedPainLevel() > 0;
    }

    /// <summary>
    /// Hides the pain rating popup
    /// </summary>
    public void Hide()
    {
        _modal.Close();
    }

    /// <summary>
    /// Sets the pain level toggle
    /// </summary>
    public void SetPainLevel(int level)
    {
        // Toggle changes fire onValueChanged, which refreshes the button and the AI context. A
        // level of 0 or above the toggle count clears all toggles.
        if (!IsOpen) return;

        foreach (var toggle in _painToggles)
            toggle.isOn = false;

        if (level >= 1 && level <= _painToggles.Length)
            _painToggles[level - 1].isOn = true;
    }

    /// <summary>
    /// Sets the pain area dropdown
    /// </summary>
    public void SetPainArea(string area)
    {
        // Unrecognized names fall back to General through FindAreaIndex.
        if (!IsOpen) return;

        _painAreaDropdown.value = FindAreaIndex(area);
    }

    /// <summary>
    /// Called when confirm button is pressed
    /// </summary>
    public void Confirm()
    {
        // Recording is skipped when GlobalBehaviours.Global.Pain is null, but the popup is still
        // closed and OnPainConfirmed still fires.
        if (!CloseAsConfirmed(out int painLevel, out string painArea)) return;

        GlobalBehaviours.Global.Pain?.RecordPain(painLevel, painArea);
    }

    // Shared by Confirm() and the confirm_pain AI tool, which must behave identically including
    // no-op when the popup is already closed.
    private bool CloseAsConfirmed(out int painLevel, out string painArea)
    {
        // When the popup is closed, the outputs are 0 and "" and false is returned, so callers
        // record nothing.
        painLevel = 0;
        painArea = "";
        if (!IsOpen) return false;

        // The selection is read before the modal closes, so the reported values are the ones shown
        // at the moment of confirming.
        painLevel = GetSelectedPainLevel();
        painArea = GetSelectedPainArea();

        _modal.Close();

        OnPainConfirmed?.Invoke(painLevel, painArea);
        return true;
    }

    private int GetSelectedPainLevel()
    {
        // The first toggle that is on wins; for example, the toggle at index 2 gives level 3.
        for (int i = 0; i < _painToggles.Length; i++)
        {
            if (_painToggles[i].isOn)
                return i + 1; // Pain levels are 1-indexed
        }

        return 0;
    }

    /// <summary>
    /// The dropdown value indexes PainAreaEnglish directly, so the result never depends on the
    /// localized label text.
    /// </summary>
    private string GetSelectedPainArea()
    {
        // Options hold localized labels now; canonical English is the parallel list.
        return PainAreaEnglish[_painAreaDropdown.value];
    }

    /// <summary>
    /// Unified json-or-value tool interpretation: if the value contains { it's treated as the json
    /// object for the tool and both of its fields are read; otherwise it's a plain value - a number
    /// for pain_level, an area name for area.
    /// </summary>
    public static (int level, string area) ApplyToolToSelection(string actionKey, string value, int level, string area)
    {
        // Any other action key returns the given level and area unchanged.
        switch (actionKey)
        {
            case "open_pain_popup":
                if (!string.IsNullOrEmpty(value) && value.Contains("{"))
                {
                    (int prefillLevel, string prefillArea) = ParsePainPopupValue(value);
                    return (prefillLevel, ResolveAreaName(prefillArea));
                }

                // A plain value can only prefill an area; the level stays 0.
                return (0, ResolveAreaName(value));

            case "set_pain_level":
                int parsedLevel = 0;
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Contains("{"))
                    {
                        (int optionLevel, string optionArea) = ParsePainPopupValue(value);
                        parsedLevel = optionLevel;
                        if (!string.IsNullOrEmpty(optionArea)) area = ResolveAreaName(optionArea);
                    }
                    else if (int.TryParse(value, out int directLevel))
                    {
                        parsedLevel = directLevel;
                    }
                }

                // A positive parse is clamped to 1 to 10, so "15" becomes 10. Zero, a negative
                // number, a failed parse or a missing key keeps the current level; "-3" parses to
                // -3 and is ignored.
                return (parsedLevel > 0 ? Mathf.Clamp(parsedLevel, 1, 10) : level, area);

            case "set_pain_area":
                // The whole value is resolved as one name, with no JSON extraction.
                return (level, ResolveAreaName(value));
        }

        return (level, area);
    }

    /// <summary>
    /// Always returns one of the canonical names; an empty or unmatched input becomes General.
    /// </summary>
    public static string ResolveAreaName(string area) => PainAreaEnglish[FindAreaIndex(area)];

    private static int FindAreaIndex(string area)
    {
        // An empty name short-circuits here before the containment checks below are reached.
        if (string.IsNullOrEmpty(area)) return 0; // "General"

        // Exact match first, ignoring case.
        for (int i = 0; i < PainAreaEnglish.Count; i++)
        {
            // For example, "lower back" matches Lower Back at index 5.
            if (string.Equals(PainAreaEnglish[i], area, StringComparison.OrdinalIgnoreCase))
                return i;
        }

        // Then containment in either direction, for partial names.
        for (int i = 0; i < PainAreaEnglish.Count; i++)
        {
            // The first match in list order wins, so "knee" gives Left Knee, and "my lower back"
            // gives Lower Back because the input contains that name.
            if (PainAreaEnglish[i].IndexOf(area, StringComparison.OrdinalIgnoreCase) >= 0 || area.IndexOf(PainAreaEnglish[i], StringComparison.OrdinalIgnoreCase) >= 0)
                return i;
        }

        return 0; // "General" for anything unrecognized
    }

    private void HandleModalClosed()
    {
        // Every close path, whether the button, the AI close tool or a confirm, ends up here if
        // Close raises OnClose.
        EnablePopupTools(false);
    }

    /// <summary>
    /// Turning on enables the level, area, confirm and close tools, disables the open tool, and
    /// adds a screen context. Turning off disables the first three, releases the close claim,
    /// re-enables the open tool and removes the context.
    /// </summary>
    private void EnablePopupTools(bool enabled)
    {
        if (_painLevelCapability != null) _painLevelCapability.Enabled = enabled;
        if (_painAreaCapability != null) _painAreaCapability.Enabled = enabled;
        if (_painConfirmCapability != null) _painConfirmCapability.Enabled = enabled;

        if (enabled)
        {
            if (_painCloseCapability != null) _painCloseCapability.Enabled = true;
        }
        else
        {
            Globals.Singleton<AIAgentManager>.Instance?.ReleaseAIFunctionality(_painCloseCapability, this);
        }

        if (_openPainPopupCapability != null) _openPainPopupCapability.Enabled = !enabled;

        AIAgentManager manager = Globals.Singleton<AIAgentManager>.Instance;
        if (manager == null) return;

        if (enabled)
        {
            // The context text is built from the current selection and kept so it can be updated
            // and later removed.
            _painPopupScreenContext = manager.AddAIAppContext(_modal, BuildAIScreenContext(), false);
        }
        else if (_painPopupScreenContext != null)
        {
            manager.RemoveAIAppContext(_painPopupScreenContext);
            _painPopupScreenContext = null;
        }
    }

    private string BuildAIScreenContext() => BuildContextForAI(GetSelectedPainLevel(), GetSelectedPainArea());

    public static string BuildContextForAI(int level, string area)
    {
        return AIScreenContext.PainPopup.AppContextTag + " " + BuildSelectionForAI(level, area);
    }

    /// <summary>
    /// For example, level 0 with General gives "Selected on this popup right now - pain level: 0
    /// (not yet rated), area: General.", and BuildContextForAI puts the tag and a space in front of
    /// it.
    /// </summary>
    public static string BuildSelectionForAI(int level, string area)
    {
        string levelText = level > 0 ? level.ToString() : "0 (not yet rated)";

        return $"Selected on this popup right now - pain level: {levelText}, area: {area}.";
    }

    private void RefreshAIScreenContext()
    {
        // While no context exists, for example during Show's toggle reset before the popup opens,
        // changes are skipped and captured when the context is built.
        if (_painPopupScreenContext == null || !Globals.Singleton<AIAgentManager>.Instance) return;

        Globals.Singleton<AIAgentManager>.Instance.UpdateAIAppContext(_painPopupScreenContext, BuildAIScreenContext());
    }

    /// <summary>
    /// Extracts "pain_level" (JSON number) and "area" (JSON string) from the option value.
    /// </summary>
    private static (int level, string area) ParsePainPopupValue(string value)
    {
        // For example, {"pain_level": 12, "area":"Neck"} gives level 10 after the clamp and area
        // Neck; a missing area stays "".
        int painLevel = 0;
        string area = "";

        string areaRaw = ExtractSimpleJsonField(value, "area");
        if (areaRaw != null) area = areaRaw;

        string painLevelRaw = ExtractSimpleJsonField(value, "pain_level");
        // 0 parses fine and means "not yet rated"; a missing key stays 0 - both are valid to pass.
        if (int.TryParse(painLevelRaw, out int parsed)) painLevel = Mathf.Clamp(parsed, 0, 10);

        return (painLevel, area);
    }

    private static string ExtractSimpleJsonField(string json, string key)
    {
        // The string form needs the colon and opening quote with no space between them, and the
        // value ends at the next quote character.
        string stringMarker = "\"" + key + "\":\"";
        int stringIndex = json.IndexOf(stringMarker, StringComparison.Ordinal);
        if (stringIndex >= 0)
        {
            int start = stringIndex + stringMarker.Length;
            int end = json.IndexOf('"', start);
            if (end >= 0) return json.Substring(start, end - start);
        }

        string numberMarker = "\"" + key + "\":";
        int numberIndex = json.IndexOf(numberMarker, StringComparison.Ordinal);
        if (numberIndex >= 0)
        {
            // Spaces after the colon are skipped and then only digits are collected, so " 7" gives
            // "7", "7.5" gives "7", and "-3" or a quoted value gives null.
            int start = numberIndex + numberMarker.Length;
            while (start < json.Length && json[start] == ' ') start++;
            string number = "";
            for (int i = start; i < json.Length && json[i] >= '0' && json[i] <= '9'; i++)
                number += json[i];
            if (number.Length > 0) return number;
        }

        return null;
    }
}

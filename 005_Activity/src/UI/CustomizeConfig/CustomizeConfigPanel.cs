/*
 * Builds one row per activity config from a hidden template row, with a combined row first that
 * sets every row's difficulty at once. Confirm writes each row's level back to the ActivityLevel,
 * and the combined row's level also becomes the selected challenge level for the current module
 * and user type. Cancel only raises its event.
 */
using System.Collections.Generic;
using Activity.Configs;
using General;
using General.ChallengeLevel;
using General.Globals;
using General.ProgramLoader;
using UnityEngine;
using UnityEngine.UI;

namespace UI.CustomizeConfig
{
  /// <summary>
  /// Handles configuring the levels for an activity before starting or continuing into an activity session
  /// </summary>
  public class CustomizeConfigPanel : ValvotixMonoBehaviour
  {
    [SerializeField] private VerticalLayoutGroup _verticalLayout;

    [SerializeField] private ConfigRow _referenceConfigRow;
    [SerializeField] private Button _confirmButton;
    [SerializeField] private Button _cancelButton;
    
    /// <summary>
    /// Events start with empty handlers, so they can be raised without null checks.
    /// </summary>
    public event System.Action OnCancelButtonClicked = () => { };
    public event System.Action OnConfirmButtonClicked = () => { };

    private readonly List<ConfigRow> _rows = new List<ConfigRow>();
    private IConfigProvider _configs;
    private ActivityLevel _activityLevel;

    protected override void Awake()
    {
      base.Awake();
      
      // The template stays hidden; clones are activated in AddRow.
      _referenceConfigRow.gameObject.SetActive(false);
      _confirmButton.onClick.AddListener(OnConfirmButtonClicked_helper);
      _cancelButton.onClick.AddListener(OnCancelButtonClicked_helper);
    }

    public void InstantiateBasedOnConfigs(ActivityLevel activityLevel, IConfigProvider configs)
    {
      _configs = configs;
      _activityLevel = activityLevel;

      // The combined row is added first, so it is also saved first on confirm.
      AddRow(ConfigName.AllConfigs, _activityLevel.GetDifficultyLevel()).OnSliderValueChanged += UpdateAllConfigRows;

      foreach (var configName in configs.GetActivityConfigNames())
      {
        // Each config starts at the level stored on the activity level.
        var configLevel = activityLevel.GetConfigLevel(configName);
        AddRow(configName, configLevel).OnSliderValueChanged += UpdateConfigRow;
      }
    }

    private ConfigRow AddRow(ConfigName configName, int configLevel)
    {
      var row = Instantiate(_referenceConfigRow, _verticalLayout.transform, false);
      row.gameObject.SetActive(true);

      row.SetName(configName);

      UpdateConfigRow(row, configLevel);

      _rows.Add(row);

      return row;
    }

    private void UpdateConfigRow(ConfigRow row, int configLevel)
    {
      // The combined row shows its bare level, e.g. level 3 shows "3"; other rows show the
      // provider's display text for that config and level.
      var displayString = row.ConfigName == ConfigName.AllConfigs ? configLevel.ToString() : _configs.GetConfigValueDisplayString(row.ConfigName, configLevel);

      row.SetDifficulty(configLevel);
      row.SetConfigValue(displayString);
    }

    /// <summary>
    /// This sets the difficulty on every row, the combined one included. Each other row's slider
    /// change refreshes its value text with its clamped level; the combined row's slider already
    /// holds the level, so its value text is refreshed here.
    /// </summary>
    private void UpdateAllConfigRows(ConfigRow allRow, int configLevel)
    {
      foreach (var row in _rows)
      {
        row.SetDifficulty(configLevel);
      }
      UpdateConfigRow(allRow, configLevel);
    }

    private void OnConfirmButtonClicked_helper()
    {
      SaveUpdatedConfigs();
      OnConfirmButtonClicked();
    }

    private void OnCancelButtonClicked_helper()
    {
      OnCancelButtonClicked();
    }

    private void SaveUpdatedConfigs()
    {
      foreach (var row in _rows)
      {
        var configName = row.ConfigName;
        var difficulty = row.Difficulty;
        // Every row, the combined one included, is saved under its own config name.
        _activityLevel.SaveConfigLevel(configName, difficulty);

        var isChallengeLevelChange = row.ConfigName == ConfigName.AllConfigs;

        if (isChallengeLevelChange)
        {
          // Only the combined row also updates the challenge level manager, keyed by the current
          // module's type and the logged-in user's type.
          var activityType = Singleton<ProgramManager>.Instance.CurrentModule.Type;
          var activityLevel = difficulty;
          var user = GlobalBehaviours.Global.UserSettings.LoggedInUser.Type;

          SingletonC<ChallengeLevelManager>.Instance.SetSelectedLevel(activityType, activityLevel, user);
        }
      }
    }
  }
}

/*
 * Shows a tutorial pop-up that pauses game time while it is open, only for players with under ten
 * minutes in the current module or when the debug flag forces it. Closing it, or asking to show it
 * when those conditions fail, resumes time under the same pause source name, raises
 * OnTutorialPopUpClosed and hides the object.
 */
using System;
using DG.Tweening;
using General;
using General.PlayHistory;
using General.ProgramLoader;
using GlobalBehaviours;
using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace Activity.General
{
  public class TutorialVideoUI : ActivityUIComponent
  {
    [SerializeField] private CanvasGroup _canvasGroup;
    [SerializeField] private TutorialVideoPlayer _tutorialVideoPlayer;
    public Button ContinueButton;

    private const string PauseSourceName = "TutorialVideo";

    protected override void Start()
    {
      base.Start();
      _canvasGroup.alpha = 0;
      ContinueButton.onClick.AddListener(() => SetVisible(false));
      gameObject.SetActive(false);
    }

    public event Action OnTutorialPopUpClosed = () => { };

    public void SetVisible(bool show)
    {
      var playHistory = new PlayHistoryData(Globals.Singleton<PlayHistoryManager>.Instance);
      var timeInModule = playHistory.GetTotalTimeSpentInActivity(Globals.Singleton<ProgramManager>.Instance.CurrentModule.Type);
      bool forceTutorial = Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.ForceTutorial;

      if (show
          && (forceTutorial || timeInModule.TotalSeconds < 600))
      {
        Globals.Singleton<GameTimeHelper>.Instance.Pause(PauseSourceName);
        gameObject.SetActive(true);
        // SetUpdate(true) lets the fade run independent of Unity's time scale while the game is
        // paused.
        _canvasGroup.DOFade(1f, 1.5f).SetUpdate(true);

        // With under five minutes in the module, the video also opens automatically.
        if (forceTutorial || timeInModule.TotalSeconds < 300)
        {
          _tutorialVideoPlayer.ShowVideoDisplay();
        }
      }
      else
      {
        Globals.Singleton<GameTimeHelper>.Instance.Resume(PauseSourceName);
        OnTutorialPopUpClosed();

        gameObject.SetActive(false);
      }
    }
  }
}

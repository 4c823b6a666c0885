/*
 * Loads the current module's tutorial video and shows it full screen when the play button is
 * pressed or ShowVideoDisplay is called. Whether the display object is active stands for the
 * playing state: show, hide, pause and resume all check it first, and the display hides itself
 * when the video completes.
 */
using General;
using General.Configuration;
using General.Extensions;
using General.ProgramLoader;
using UI.ActivitySelection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Globals = General.Globals;

namespace Activity.General
{
  public class TutorialVideoPlayer : ValvotixMonoBehaviour
  {
    [SerializeField] private Button _playButton;
    [SerializeField] private UI.Agenda.SimpleVideoPlayer.VideoManager _videoManager;
    [SerializeField] private GameObject _videoDisplay;

    [SerializeField] private ActivityDataList _dataList;

    private bool _prepared;

    protected override void Start()
    {
      base.Start();
      Prepare();
    }

    private void Prepare()
    {
      // This guard lets both Start and ShowVideoDisplay call Prepare while the button listener and
      // clip are set up only once.
      if (_prepared)
      {
        return;
      }

      SetUIForModule(Globals.Singleton<ProgramManager>.Instance.CurrentModule.Type);
      _playButton.onClick.AddListener(ShowVideoDisplay);

      _prepared = true;
    }

    public void ShowVideoDisplay()
    {
      if (_videoDisplay.activeInHierarchy)
      {
        return;
      }

      // A call that arrives before Start still gets the clip loaded before playback.
      Prepare();
      _videoDisplay.SetActive(true);

      _videoManager.SetFullScreenMode(true);
      _videoManager.Play();
      _videoManager.OnVideoComplete += (_) => { _videoDisplay.SetActive(false); };
    }

    public void HideVideoDisplay()
    {
      if (!_videoDisplay.activeInHierarchy)
      {
        return;
      }

      _videoManager.Stop();
      _videoManager.SetFullScreenMode(false);
      _videoDisplay.SetActive(false);
    }

    public bool IsVideoPlaying => _videoDisplay.activeInHierarchy;

    public void PauseVideo()
    {
      if (!_videoDisplay.activeInHierarchy)
      {
        return;
      }

      _videoManager.Pause();
    }

    public void ResumeVideo()
    {
      if (!_videoDisplay.activeInHierarchy)
      {
        return;
      }

      _videoManager.Play();
    }

    private void SetUIForModule(ModuleType moduleType)
    {
      // The clip, subtitle key and background image all come from the module's entry in the
      // activity data list.
      var tileData = _dataList.GetDataForModule(moduleType);
      VideoClip videoClip = tileData.GetTutorialVideo();
      string subtitleKey = tileData.SubtitleKey;

      _videoManager.SetClip(videoClip, subtitleKey);
      _videoManager.SetBackground(tileData.ActivityTileImage);
    }
  }
}

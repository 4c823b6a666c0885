/*
 * Keeps the wind loop playing only while in game and unpaused, and stops it otherwise. Looping
 * tweens vary its pitch and volume.
 */
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy.Sound {
    public class WindSoundControl : ValvotixMonoBehaviour {
        [FindInScene]
        private SlalomEasyGameControl _gameControl;
        
        [SerializeField]
        private AudioSource _source;

        protected override void Start() {
            base.Start();
            // Pitch yoyos toward 0.9 every 4 seconds, and volume toward 0.5 every 12 seconds, both
            // without end.
            _source.DOPitch(0.9f, 4f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
            _source.DOFade(0.5f, 12f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        }

        private void Update() {
            if (!_gameControl.IsInGame) {
                if (_source.isPlaying) {
                    _source.Stop();
                }
                return;
            }
            
            // Restarts playback when time resumes after a pause stopped it.
            if (Time.timeScale > 0 && !_source.isPlaying) {
                _source.Play();
            }
            else if (Time.timeScale <= 0 && _source.isPlaying) {
                _source.Stop();
            }
        }
    }
}

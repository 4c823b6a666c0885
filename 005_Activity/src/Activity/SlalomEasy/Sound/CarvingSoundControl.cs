/*
 * Drives a looping carving sound from the player's sideways movement. UpdateCarveSound takes a
 * local x and its maximum, sets the volume from sideways speed and sets the pan from position.
 * Outside play, or while paused, volume and pan fade toward zero. The pitch yoyos without end from
 * Awake.
 */
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy.Sound {
    public class CarvingSoundControl : ValvotixMonoBehaviour {
        [FindInScene]
        private SlalomEasyGameControl _gameControl;
        
        [SerializeField]
        private AudioSource _carvingSource;
        
        private float _prevXPos;
        
        private const float SpeedToVolumeFactor = 0.15f;
        private const float LerpSpeed = 12f;
        
        protected override void Awake() {
            base.Awake();
            _carvingSource.volume = 0f;
            // Loops the pitch between its start value and 0.8 every 4 seconds, without end.
            _carvingSource.DOPitch(0.8f, 4f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        }

        private void Update() {
            if (!_gameControl.IsInGame) {
                // Uses unscaled time so the fade still works when the time scale is zero.
                _carvingSource.volume = Mathf.Lerp(_carvingSource.volume, 0f, Time.unscaledDeltaTime * LerpSpeed);
                _carvingSource.panStereo = Mathf.Lerp(_carvingSource.panStereo, 0f, Time.unscaledDeltaTime * LerpSpeed);
            }
        }

        public void UpdateCarveSound(float localXPos, float maxXPos) {
            // While paused, Time.deltaTime is zero, so this returns before the speed division and
            // fades on unscaled time.
            if (Time.timeScale <= 0) {
                _carvingSource.volume = Mathf.Lerp(_carvingSource.volume, 0f, Time.unscaledDeltaTime * LerpSpeed);
                _carvingSource.panStereo = Mathf.Lerp(_carvingSource.panStereo, 0f, Time.unscaledDeltaTime * LerpSpeed);
                return;
            }
            
            // Speed in units per second: a 0.1 move in 0.02s gives 5, so the volume target is
            // 5*0.15 = 0.75.
            var carveXPos = (localXPos - _prevXPos) / Time.deltaTime;
            _prevXPos = localXPos;
            // Gives -1 to 1 when localXPos stays within ±maxXPos; used as the stereo pan.
            var localRatio = localXPos / maxXPos;
            
            // Volume
            var newVolume = Mathf.Clamp01(Mathf.Abs(carveXPos) * SpeedToVolumeFactor);
            // Lerping by deltaTime*12 smooths the changes over a few frames.
            _carvingSource.volume = Mathf.Lerp(_carvingSource.volume, newVolume, Time.deltaTime * LerpSpeed);
            _carvingSource.panStereo = Mathf.Lerp(_carvingSource.panStereo, localRatio, Time.deltaTime * LerpSpeed);
        }
    }
}

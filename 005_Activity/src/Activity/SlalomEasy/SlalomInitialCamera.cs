/*
 * Places the intro camera 100 units above and 100 units behind the player, turned by the player's
 * x position. It then waits each frame until the game control reports Prepared, hides the prepare
 * UI and runs the standard intro.
 */
using System.Collections;
using Activity.General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class SlalomInitialCamera : InitialCameraStandard
    {
        [FindInScene]
        private SlalomEasyGameControl _gameControl;

        [FindInScene]
        private PrepareUI _prepareUI;

        [SerializeField]
        private PlayerControl _player;

        public override void ShowIntro()
        {
            _initialCamera.transform.position = new Vector3(_player.transform.position.x, _player.transform.position.y + 100, _player.transform.position.z - 100);
            // The yaw is x / 30, clamped to ±45 degrees and negated. For example, x = 300 gives a
            // yaw of -10.
            var pos = _player.transform.position.x / 30;
            pos = Mathf.Clamp(pos, -45, 45);
            _initialCamera.transform.localEulerAngles = new Vector3(0, -pos, 0);

            StartCoroutine(CheckForPrepareComplete());
        }

        private IEnumerator CheckForPrepareComplete()
        {
            while (!this._gameControl.Prepared)
            {
                yield return null;
            }

            FinishIntro();
        }

        private void FinishIntro()
        {
            _prepareUI.Disable();
            base.ShowIntro();
        }
    }
}

/*
 * Shows the rewind effect. StartRewind gives the static animator a random Offset between 0.2 and
 * 0.8 and turns on its Static flag and the blinking indicator; EndRewind turns both off.
 * SetPlayVisible toggles the play label on its own, and PlayerControl shows it for the second
 * after a rewind.
 */
using General;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.SlalomNew
{
    public class RewindDisplay : ValvotixMonoBehaviour
    {
        [SerializeField]
        private Animator _staticAnimator;
        [SerializeField]
        private Blinker _rewindBlinker;
        [SerializeField]
        private Image _playText;

        private const string _offset = "Offset";
        private const string _staticBool = "Static";

        public void StartRewind()
        {
            _staticAnimator.SetFloat(_offset, Random.Range(.2f, .8f));
            _staticAnimator.SetBool(_staticBool, true);
            _rewindBlinker.gameObject.SetActive(true);
        }

        public void EndRewind()
        {
            _staticAnimator.SetBool(_staticBool, false);
            _rewindBlinker.gameObject.SetActive(false);
        }

        public void SetPlayVisible(bool visible)
        {
            _playText.enabled = visible;
        }
    }
}

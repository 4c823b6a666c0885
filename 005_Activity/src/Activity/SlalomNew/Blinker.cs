/*
 * Toggles an image on and off every _blinkTime seconds of real time, so it keeps blinking while
 * timeScale is paused or slowed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.SlalomNew
{
    public class Blinker : MonoBehaviour
    {
        [SerializeField]
        private Image _rec;
        [SerializeField]
        private float _blinkTime = 0.3f;

        private Coroutine _blinkCoroutine;

        void OnEnable()
        {
            // The previous handle is stopped before starting again, so re-enabling never runs two
            // blink loops.
            if (_blinkCoroutine != null)
                StopCoroutine(_blinkCoroutine);
            _blinkCoroutine = StartCoroutine(Blink());
        }

        IEnumerator Blink()
        {
            while (true)
            {
                _rec.enabled = !_rec.enabled;
                yield return new WaitForSecondsRealtime(_blinkTime);
            }
        }
    }
}

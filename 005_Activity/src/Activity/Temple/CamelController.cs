/*
 * Sets a camel animator's lie-down flag through a delayed coroutine. The camel can lie down at
 * Start, and it stands up when a collider whose parents carry a TemplePlayerController enters its
 * trigger.
 */
using System.Collections;
using UnityEngine;

namespace Activity.Temple
{
    public class CamelController : MonoBehaviour
    {
        [SerializeField]
        private Animator _camelAnimator;

        private const string LieDownBool = "LieDown";
        
        /// <summary>
        /// Hashed once, so SetBool does no string lookup on each call.
        /// </summary>
        private static readonly int LieDown = Animator.StringToHash(LieDownBool);
        
        [SerializeField]
        private bool _startLyingDown;

        [SerializeField]
        private bool _standUpOnApproach;
        
        /// <summary>
        /// Holds the pending delayed change, or null once it has been applied, so a newer request
        /// can cancel it.
        /// </summary>
        private Coroutine _lieDownCoroutine;
        
        private void Start()
        {
            if(_startLyingDown)
            {
                SetLieDown(true);
            }
        }

        public void SetLieDown(bool lieDown, float delay = 0f)
        {
            // Stopping the old coroutine first makes the latest call win. For example,
            // SetLieDown(true, 2) followed by SetLieDown(false) leaves the camel standing rather
            // than lying down two seconds later.
            if(_lieDownCoroutine != null) StopCoroutine(_lieDownCoroutine);
            _lieDownCoroutine = StartCoroutine(LieDownAfterDelay(lieDown, delay));
        }

        private IEnumerator LieDownAfterDelay(bool lieDown, float delay = 0f)
        {
            yield return new WaitForSeconds(delay);
            _camelAnimator.SetBool(LieDown, lieDown);
            _lieDownCoroutine = null;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!_standUpOnApproach) return;

            if (other.GetComponentInParent<TemplePlayerController>())
            {
                SetLieDown(false);
            }
        }
    }
}

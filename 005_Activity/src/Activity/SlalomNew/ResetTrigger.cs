/*
 * When the player enters this trigger, it waits _resetDelay seconds, makes this trigger's reset
 * point the game's current one, then resets the game objects. The stored coroutine handle blocks a
 * second reset until the first has finished.
 */
using System.Collections;
using UnityEngine;

namespace Activity.SlalomNew
{
    public class ResetTrigger : MonoBehaviour
    {
        [SerializeField]
        private Transform _resetPoint;
        [SerializeField]
        private float _resetDelay = 1f;

        private Coroutine _resetCoroutine;

        private void OnTriggerEnter(Collider coll)
        {
            if (coll.GetComponentInParent<PlayerControl>())
            {
                if (_resetCoroutine != null)
                    return;

                _resetCoroutine = StartCoroutine(ResetAfterDelay());
            }
        }

        private IEnumerator ResetAfterDelay()
        {
            yield return new WaitForSeconds(_resetDelay);

            SlalomGameControl game = FindAnyObjectByType<SlalomGameControl>();
            game.SetResetPoint(_resetPoint);
            game.ResetGameObjects();
            _resetCoroutine = null;
        }
    }
}

using General;
using System.Collections;
using UI.Agenda.Loading;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Lets the loading wipe close once the story director has finished its first round, so
    /// the screen is not revealed before its panels have answered.
    ///
    /// A backstop releases the wipe anyway if the round never completes.
    /// </summary>
    public class HomeScreenReadyGate : ValvotixMonoBehaviour
    {
        [SerializeField] private HomeStoryDirector _director;

        // The backstop: reaching it means some panel never answered.
        private const float HoldSeconds = 20f;

        private Coroutine _backstop;

        /// <summary>
        /// Checked before subscribing, since a round already finished would never raise
        /// FirstRoundComplete again.
        /// </summary>
        private void OnEnable()
        {
            // The director may already have finished its first round.
            if (_director.HasGathered)
            {
                Release();
                return;
            }

            _director.FirstRoundComplete += Release;
            _backstop = StartCoroutine(GiveUpEventually());
        }

        private void OnDisable()
        {
            _director.FirstRoundComplete -= Release;
            StopBackstop();
        }

        private IEnumerator GiveUpEventually()
        {
            // Real time, so a zero time scale during loading cannot hold the wipe indefinitely.
            yield return new WaitForSecondsRealtime(HoldSeconds);

            Debug.LogError($"[{nameof(HomeScreenReadyGate)}] No story round after {HoldSeconds}s - opening " +
                           "the wipe on a screen that is still filling in, which is a fallback and not " +
                           "the intended behaviour. The round cannot finish until every panel has " +
                           "answered, so one of them never did. Look for a load that failed without " +
                           "calling back.");
            Release();
        }

        private void StopBackstop()
        {
            if (_backstop == null)
                return;

            StopCoroutine(_backstop);
            _backstop = null;
        }

        private void Release()
        {
            // Once only: unsubscribe and stop the backstop before handing over.
            _director.FirstRoundComplete -= Release;
            StopBackstop();

            // The null check allows this screen to open with no loading screen around.
            LoadingScreenController.Instance?.SetAdditionalLoadStatus(1f, additionalLoadComplete: true);
        }
    }
}

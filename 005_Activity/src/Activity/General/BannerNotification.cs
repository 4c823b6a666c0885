/*
 * Shows one scene-wide text banner through static calls that act on the last instance to run
 * Awake. A timed notification starts a coroutine that scales the banner open, waits in real time
 * and scales it closed. A new Notify stops any running coroutine first, so the newest message
 * restarts the timer. Notify_Indefinite opens the banner and sets a flag that keeps timed
 * coroutines from closing it, until CloseNotification snaps it shut and clears the flag.
 */
using System.Collections;
using DG.Tweening;
using General;
using General.Attributes;
using TMPro;
using UnityEngine;

namespace Activity.General
{
    public class BannerNotification : ValvotixMonoBehaviour
    {
        [FindInScene] private BaseActivityController _activityController;
        [SerializeField] private TextMeshProUGUI _notification;
        [SerializeField] private TextMeshProUGUI _subText;
        [SerializeField] private float _openTime = .4f;
        [SerializeField] private float _closeTime = .3f;

        /// <summary>
        /// Set in Awake; every static method except CloseNotification reads it without a null
        /// check, so those methods need a banner in the scene.
        /// </summary>
        private static BannerNotification Instance { get; set; }

        private bool _indefiniteNotifier;
        private Coroutine _notifyRoutine;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        #region Static Methods

        public static void Notify(string notification, float time) => Notify(notification, "", time);

        public static void Notify(string notification, string subtext, float time)
        {
            // Timed notifications are dropped while the activity controller reports it is not in
            // game; the indefinite variant has no such check.
            if (!Instance._activityController.IsInGame)
                return;

            Instance.UpdateText(notification, subtext);

            if (Instance._notifyRoutine != null)
            {
                Instance.StopCoroutine(Instance._notifyRoutine);
                Instance._notifyRoutine = null;
            }

            Instance._notifyRoutine = Instance.StartCoroutine(Instance.NotifyForIEnum(time));
        }

        public static void Notify_Indefinite(string notification, string subtext)
        {
            Instance.UpdateText(notification, subtext);
            Instance.OpenBanner();
            Instance._indefiniteNotifier = true;
        }

        public static void CloseNotification()
        {
            if (Instance == null)
                return;
            Instance.CloseBannerImmediately();
            Instance._indefiniteNotifier = false;
        }

        #endregion

        private IEnumerator NotifyForIEnum(float time)
        {
            OpenBanner();
            // The real-time wait and the tweens' SetUpdate(true) keep timing independent of
            // Time.timeScale, so the banner still opens and closes when the time scale is zero.
            yield return new WaitForSecondsRealtime(time);
            if (!_indefiniteNotifier)
                CloseBanner();

            yield return null;
        }

        private void OpenBanner()
        {
            // Finishes any running scale tween first so the open tween starts from a settled
            // scale.
            transform.DOComplete(true);
            gameObject.SetActive(true);
            transform.DOScaleY(1, _openTime).SetEase(Ease.OutBack).SetUpdate(true);
        }

        private void CloseBanner()
        {
            transform.DOComplete();
            transform.DOScaleY(0, _closeTime).SetEase(Ease.InBack).SetUpdate(true);
        }

        private void CloseBannerImmediately()
        {
            if (Instance._notifyRoutine != null)
            {
                StopCoroutine(Instance._notifyRoutine);
                Instance._notifyRoutine = null;
            }

            transform.DOComplete();
            transform.localScale = new Vector3(transform.localScale.x, 0, transform.localScale.z);
        }

        private void UpdateText(string notification, string subtext)
        {
            Instance._notification.text = notification;
            if (Instance._subText != null)
                Instance._subText.text = subtext;

            // An empty string hides its text object, so Notify(text, time) shows no subtext line.
            Instance._notification.gameObject.SetActive(notification != "");
            if (Instance._subText != null)
                Instance._subText.gameObject.SetActive(subtext != "");
        }
    }
}

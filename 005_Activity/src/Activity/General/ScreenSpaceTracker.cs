/*
 * Keeps pooled icons on screen for world transforms that are off camera. TrackNotification takes
 * one notifier per source, parents it under the tracking space and stores it by source. LateUpdate
 * shows each notifier only while its target is outside the view and places it from the clamped
 * viewport position. StopTracking returns the notifier to the pool, and a nonzero time stops
 * tracking after that many scaled seconds.
 */
using System.Collections;
using System.Collections.Generic;
using General;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.General
{
    public class ScreenSpaceTracker : ValvotixMonoBehaviour
    {
        [SerializeField] private RectTransform _trackingSpace;
        [SerializeField] private ScreenSpaceNotifier _notifierPrefab;
        private readonly Dictionary<Transform, ScreenSpaceNotifier> _notificationsBySource = new Dictionary<Transform, ScreenSpaceNotifier>();


        private static ScreenSpaceTracker _instance;
        public static ScreenSpaceTracker Instance => _instance;

        protected override void Awake()
        {
            base.Awake();
            _instance = this;
        }

        private void LateUpdate()
        {
            foreach (var trackedNotification in _notificationsBySource)
            {
                // Read in LateUpdate so that targets moved in Update are already in place.
                var vpPos = Camera.main.WorldToViewportPoint(trackedNotification.Value.Target.position);
                // Viewport coordinates outside 0 to 1 or behind the camera count as off screen
                // here.
                if (vpPos.x < 0f || vpPos.x > 1f || vpPos.y < 0f || vpPos.y > 1f || vpPos.z < 0f)
                {
                    trackedNotification.Value.gameObject.SetActive(true);
                    vpPos.x = Mathf.Clamp(vpPos.x, -1f, 1f);
                    vpPos.y = Mathf.Clamp(vpPos.y, -1f, 1f);
                    vpPos.z = Mathf.Clamp(vpPos.z, -1f, 1f);
                    // Clamped viewport values are scaled by half the screen, relative to the
                    // tracking space origin: x = 1.4 clamps to 1 and gives Screen.width / 2, while
                    // x = -0.3 gives -0.15 * Screen.width.
                    var localPos = new Vector3(vpPos.x * Screen.width / 2f, vpPos.y * Screen.height / 2f);
                    trackedNotification.Value.transform.localPosition = localPos;
                }
                else
                {
                    trackedNotification.Value.gameObject.SetActive(false);
                }
            }
        }


        public static void TrackNotification(Sprite icon, Transform notificationSource, float time = 0f)
        {
            var notifier = _instance._notifierPrefab.gameObject.GetPooledObject(false).GetComponent<ScreenSpaceNotifier>();
            notifier.SetTarget(notificationSource, icon);
            notifier.transform.SetParent(_instance._trackingSpace);
            notifier.transform.localPosition = Vector3.zero;
            notifier.transform.localRotation = Quaternion.identity;
            notifier.transform.localScale = Vector3.one;
            if (!Mathf.Approximately(time, 0f))
            {
                _instance.StartCoroutine(_instance.DisableNotificationIn(notifier, time));
            }

            // Keyed by source, so tracking a source that is already tracked makes Add throw.
            _instance._notificationsBySource.Add(notificationSource, notifier);
        }

        public static void StopTracking(Transform notificationSource)
        {
            // Unknown sources are ignored, so a timed stop that runs after a manual stop does
            // nothing.
            if (_instance._notificationsBySource.ContainsKey(notificationSource))
            {
                _instance._notificationsBySource[notificationSource].GetComponent<PooledObject>().ReturnToPool();
                _instance._notificationsBySource.Remove(notificationSource);
            }
        }

        IEnumerator DisableNotificationIn(ScreenSpaceNotifier notification, float time)
        {
            yield return new WaitForSeconds(time);
            StopTracking(notification.Target);
        }
    }
}

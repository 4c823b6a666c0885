/*
 * An on-screen icon whose Target is the world transform the tracker places it for; SetTarget sets
 * both the target and the sprite.
 */
using General;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.General
{
    public class ScreenSpaceNotifier : ValvotixMonoBehaviour
    {
        [SerializeField] private Image _icon;

        private Transform _target;
        public Transform Target => _target;

        public void SetTarget(Transform target, Sprite icon)
        {
            _target = target;
            _icon.sprite = icon;
        }
    }
}

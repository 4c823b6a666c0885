/*
 * Marks a collider that obstacle placement must not overlap, and caches it in Awake; Collider
 * stays null until Awake runs.
 */
using UnityEngine;

namespace Activity.Temple
{
    [RequireComponent(typeof(Collider))]
    public class TempleObstacleSpacer : MonoBehaviour
    {
        public Collider Collider { get; private set; }

        [SerializeField]
        private GameObject _parentToDisable;

        public GameObject ParentToDisable => _parentToDisable;

        private void Awake()
        {
            Collider = GetComponent<Collider>();
        }
    }
}

/*
 * A pickup that, when collected, spawns an active copy of its effect object at that object's
 * position, hides itself, raises CollectedEvent with itself and returns its amount.
 */
using System;
using UnityEngine;

namespace Activity.General
{
    public class Collectable : MonoBehaviour
    {
        [SerializeField] private int _amount = 1;
        [SerializeField] private GameObject _collectedEffectObject;

        public int Amount => _amount;
        public Action<Collectable> CollectedEvent = x => { };

        public int Collect()
        {
            GameObject go = Instantiate(_collectedEffectObject);
            go.gameObject.SetActive(true);
            go.transform.SetParent(null);
            go.transform.position = _collectedEffectObject.transform.position;
            gameObject.SetActive(false);
            CollectedEvent?.Invoke(this);

            return _amount;
        }
    }
}

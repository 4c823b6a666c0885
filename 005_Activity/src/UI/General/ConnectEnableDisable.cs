/*
 * Mirrors this component's enabled state onto a list of GameObjects: enabling it activates every
 * listed item, and disabling it deactivates every one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.General
{
    public class ConnectEnableDisable : MonoBehaviour
    {
        [SerializeField] private List<GameObject> _connectedItems;

        private void OnEnable()
        {
            foreach (var item in _connectedItems)
            {
                item.SetActive(true);
            }
        }

        private void OnDisable()
        {
            foreach (var item in _connectedItems)
            {
                item.SetActive(false);
            }
        }
    }
}

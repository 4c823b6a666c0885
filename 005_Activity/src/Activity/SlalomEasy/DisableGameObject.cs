/*
 * Toggles its GameObject's active state for scripts such as FinishLine.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class DisableGameObject : MonoBehaviour
    {
        public void SetEnabled(bool enabled)
        {
            gameObject.SetActive(enabled);
        }
    }
}

/*
 * On start, keeps one randomly chosen child active and deactivates the rest.
 */
using UnityEngine;

namespace Activity.General
{
    public class RandomChildActive : MonoBehaviour
    {
        private void Start()
        {
            // Integer Random.Range excludes the max, so the index runs from 0 to childCount - 1;
            // with no children the loop does nothing.
            int childIndex = Random.Range(0, transform.childCount);

            for (int i = 0; i < transform.childCount; i++)
            {
                if (i == childIndex)
                {
                    transform.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
    }
}

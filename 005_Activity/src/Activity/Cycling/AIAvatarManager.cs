/*
 * Keeps one randomly picked child of this object active when it starts and switches every other
 * child off.
 */
using UnityEngine;
using General;

namespace Activity.Cycling
{
    public class AIAvatarManager : ValvotixMonoBehaviour
    {
        protected override void Start()
        {
            // Choose an avatar to activate and deactivate the rest.
            base.Start();

            // Integer Random.Range excludes the upper bound, so the pick is always a valid child
            // index; with no children the loop simply does nothing.
            int randInt =  Random.Range(0, transform.childCount );
            int i = 0;

            foreach (Transform child in transform)
            {
                if (i == randInt)
                {
                    child.gameObject.SetActive(true);
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
                
                i++;
            }
        }
    }
}

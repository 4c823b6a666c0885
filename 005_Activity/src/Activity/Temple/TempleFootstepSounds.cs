/*
 * Relays PlayFootstep to OnFootstep, which starts as a no-op so it is never null at first.
 */
using System;
using UnityEngine;

namespace Activity.Temple
{
    public class TempleFootstepSounds : MonoBehaviour
    {
        public Action OnFootstep = () => { };

        public void PlayFootstep()
        {
            OnFootstep();
        }
    }
}

/*
 * A component that holds one Module and an optional duration. SetData fills both, Reset clears
 * both, and HasData reports whether a module is currently set.
 */
using General.ProgramLoader;
using System;
using UnityEngine;

namespace General.Configuration
{
    [System.Serializable]
    public class Program : ValvotixMonoBehaviour
    {
        [SerializeField] private Module _module;

        public Module Module => _module;

        /// <summary>
        /// GetComponent searches only this GameObject, not its parents or children.
        /// </summary>
        public bool IsAttachedToProgramManager => GetComponent<ProgramManager>() != null;

        public bool HasData => _module != null;

        public TimeSpan? Duration { get; private set; }

        /// <summary>
        /// Unity defers the actual destruction until after the current frame's update, so the
        /// object stays usable until then.
        /// </summary>
        public void DestroyGameObject()
        {
            Destroy(gameObject);
        }

        public void SetData(Module module, TimeSpan? duration)
        {
            _module = module;
            Duration = duration;
        }

        public void Reset()
        {
            _module = null;
            Duration = null;
        }
    }
}

/*
 * Passes the used-path names and both materials to every Signpost under this object, so each arrow
 * can be coloured by whether its spline was already taken.
 */
using System.Collections.Generic;
using General;
using UnityEngine;


namespace Activity.SlalomEasy
{
    public class SignpostManager : ValvotixMonoBehaviour
    {
        [SerializeField]
        private Material _newPathMaterial;
        [SerializeField]
        private Material _usedPathMaterial;

        public void PrepareSignposts(List<string> usedPaths)
        {
            // The search runs on every call and, with Unity's default, skips inactive children.
            var allSigns = GetComponentsInChildren<Signpost>();
            foreach (var sign in allSigns)
            {
                sign.SetSignProperties(usedPaths, _usedPathMaterial, _newPathMaterial);
            }
        }
    }
}

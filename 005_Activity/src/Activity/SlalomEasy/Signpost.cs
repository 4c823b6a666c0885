/*
 * Sets the material of each direction arrow on this signpost. Arrows whose spline name is in the
 * used list get the used-path material, and all others get the new-path material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class Signpost : MonoBehaviour
    {
        [SerializeField]
        private List<SignDirectionInfo> _signDirections = new List<SignDirectionInfo>();

        public void SetSignProperties(List<string> usedSplines, Material usedPathMaterial, Material newPathMaterial)
        {
            foreach (SignDirectionInfo info in _signDirections)
            {
                var material = usedSplines.Contains(info.SplineName) ? usedPathMaterial : newPathMaterial;
                info.SetArrowMaterial(material);
            }
        }
    }
}

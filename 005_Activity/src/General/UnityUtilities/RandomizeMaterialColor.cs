/*
 * On Start, gives one material on this renderer a color picked at random from the serialized list.
 */
using System;
using UnityEngine;

namespace General.UnityUtilities
{
    public class RandomizeMaterialColor : MonoBehaviour
    {
        [SerializeField]
        private Color[] _possibleColors;
        [SerializeField]
        private int materialIndex;

        private void Start()
        {
            Renderer r = GetComponent<Renderer>();

            if (materialIndex >= r.materials.Length)
            {
                throw new ArgumentOutOfRangeException("Material Index does not exist in the renderer.");
            }

            // Reading renderer.materials makes per-renderer copies, so only this object changes
            // and the shared asset does not.
            r.materials[materialIndex].color = _possibleColors[UnityEngine.Random.Range(0, _possibleColors.Length)];
        }
    }

}

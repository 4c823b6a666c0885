/*
 * Describes a hand-placed maze section with an inspector size and difficulty. The size maps to
 * fixed box dimensions that are used both to draw an editor gizmo and, through the static helper,
 * by the spawner to work out exit points. RegisterAndActivate is a one-time flag setter.
 */
using System;
using General;
using UnityEngine;

namespace Activity.BallMaze
{
    public class BallMazeAdvancedSection : MonoBehaviour
    {
        [SerializeField]
        private Size _size = Size.Small;
        
        [SerializeField]
        [Range(1, 11)]
        private int _difficulty = 1;

        [SerializeField]
        private Material _defaultMaterial;

        public Material DefaultMaterial => _defaultMaterial;

        private const float DefaultVerticalWidth = 1f;

        public Size SectionSize => _size;
        
        // 1-11in the editor, but 0-1 to everyone else
        public float DifficultyRatio => (_difficulty - 1) / 10f;

        public bool HasBeenRegistered { get; private set; } = false;
        
        public enum Size
        {
            XS,
            Small,
            Medium,
            Large,
            XL,
        }
        
        /// <summary>
        /// Width (x) and length (z) grow with size, while the height stays at 1. Any value not
        /// listed falls back to the Small box of 15 by 20.
        /// </summary>
        public static Vector3 GetDimensionsForSize(Size size)
        {
            return size switch
            {
                Size.XS => new Vector3(10f, DefaultVerticalWidth, 10f),
                Size.Small => new Vector3(15f, DefaultVerticalWidth, 20f),
                Size.Medium => new Vector3(20f, DefaultVerticalWidth, 30f),
                Size.Large => new Vector3(25f, DefaultVerticalWidth, 40f),
                Size.XL => new Vector3(30f, DefaultVerticalWidth, 50f),
                _ => new Vector3(15f, DefaultVerticalWidth, 20f),
            };
        }

        public void RegisterAndActivate(BallMazeSphere player)
        {
            // Later calls do nothing, so the flag can be set only once.
            if (HasBeenRegistered) return;
            
            HasBeenRegistered = true;
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = new Color(1, 0, 1, 0.25f);
            Vector3 dimensions = GetDimensionsForSize(_size);
            // The box centre is moved half its length along forward and half a unit down, so the
            // box starts at the transform and runs forward along the section's length.
            Gizmos.DrawCube(transform.position + (transform.forward * (dimensions.z / 2f)) + Vector3.down * 0.5f, dimensions);
        }
    }
}

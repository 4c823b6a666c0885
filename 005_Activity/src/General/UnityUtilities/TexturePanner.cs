/*
 * Scrolls this renderer's main texture offset at a constant speed, pulling each component back by
 * one once it passes 1.
 */
using General.Attributes;
using UnityEngine;

namespace General.UnityUtilities
{
    [RequireComponent(typeof(Renderer))]
    public class TexturePanner : ValvotixMonoBehaviour
    {
        [GetComponent]
        private Renderer _renderer;
        [SerializeField]
        private Vector2 _scrollSpeed;

        private void Update()
        {
            // Renderer.material gives this object its own instance, so other users of the material
            // don't scroll.
            Vector2 offset = _renderer.material.mainTextureOffset;
            offset += (_scrollSpeed * Time.deltaTime);

            if (offset.x > 1)
                offset.x -= 1;

            if (offset.y > 1)
                offset.y -= 1;

            _renderer.material.mainTextureOffset = offset;
        }
    }

}

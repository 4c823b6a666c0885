/*
 * Lazily gives the attached camera a screen-sized render texture. The first read creates it at the
 * current screen size with a 16-bit depth buffer and makes it the camera's target. Later reads
 * return the same texture even after a resize.
 */
using UnityEngine;

namespace General.Mountains
{
    [RequireComponent(typeof(Camera))]
    public class MountainRenderTexture : MonoBehaviour
    {
        private RenderTexture _renderTexture;
        
        public RenderTexture RenderTexture
        {
            get
            {
                if (_renderTexture == null)
                {
                    CreateRenderTexture();
                }
                return _renderTexture;
            }
        }
        
        private void CreateRenderTexture()
        {
            _renderTexture = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);
            _renderTexture.Create();
            
            GetComponent<Camera>().targetTexture = _renderTexture;
        }
        
        private void OnDestroy()
        {
            if (_renderTexture == null)
            {
                return;
            }
            
            // Release frees the GPU memory; the RenderTexture object itself is not destroyed here.
            _renderTexture.Release();
        }
    }
}

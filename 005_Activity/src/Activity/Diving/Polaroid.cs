/*
 * Renders a camera once into a temporary 512 by 256 render texture and copies the result into a
 * new texture shown on the UI image. It then clears the camera's target and releases the temporary
 * texture.
 */
using UnityEngine;

namespace Activity.Diving {
public class Polaroid : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.RawImage _capturedImage;
    public void CaptureCamera(Camera c) {
        RenderTexture tRT = RenderTexture.GetTemporary(512, 256, 16);
        c.targetTexture = tRT;
        RenderTexture.active = tRT;
        c.Render();

        Texture2D capTex = RenderTexToTex2D(tRT);
        _capturedImage.texture = capTex;

        c.targetTexture = null;
        RenderTexture.ReleaseTemporary(tRT);
    }
    public Texture2D RenderTexToTex2D(RenderTexture rTex)
    {
        Texture2D capturedImage = new Texture2D(rTex.width, rTex.height, TextureFormat.RGBA32, false);
        capturedImage.Apply(false);
        Graphics.CopyTexture(rTex, capturedImage);
        return capturedImage;
    }
    public void SaveToDisk() {

    }
}
}

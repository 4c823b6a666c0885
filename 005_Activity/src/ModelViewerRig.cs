/*
 * Renders a camera into its own square render texture and shows that texture on an optional
 * RawImage. OnEnable creates the texture and points the camera and image at it; OnDisable detaches
 * both and frees it. Each enable makes a fresh texture, so the two callbacks must stay paired to
 * avoid leaking GPU memory.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModelViewerRig : MonoBehaviour
{
    [SerializeField] private Camera _camera;
    [SerializeField] private RawImage _targetImage;
    [SerializeField] private int _resolution = 1024;

    [Header("Model parts (optional)")]
    [SerializeField] private GameObject _chair;

    private RenderTexture _rt;

    public GameObject Chair => _chair;

    private void OnEnable()
    {
        // Without a camera nothing is created, and OnDisable's null checks then make the teardown
        // a no-op.
        if (_camera == null)
        {
            Debug.LogError($"ModelViewerRig '{name}' has no camera assigned.");
            return;
        }

        // The texture is _resolution on both sides with a 16-bit depth buffer, for example 1024 x
        // 1024 with the default.
        _rt = new RenderTexture(_resolution, _resolution, 16, RenderTextureFormat.ARGB32)
        {
            name = name + "_RT"
        };

        _camera.targetTexture = _rt;

        if (_targetImage != null)
            _targetImage.texture = _rt;
    }

    private void OnDisable()
    {
        if (_camera != null)
            _camera.targetTexture = null;

        // The image is cleared only while it still shows this texture, so a texture assigned to it
        // elsewhere is left alone.
        if (_targetImage != null && _targetImage.texture == _rt)
            _targetImage.texture = null;

        if (_rt != null)
        {
            _rt.Release();
            Destroy(_rt);
            _rt = null;
        }
    }
}

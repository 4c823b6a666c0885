/*
 * Tweens the blend float of the scene's skybox material toward a target over a duration.
 */
using DG.Tweening;
using UnityEngine;

public class SkyboxBlender : MonoBehaviour
{
    #region Public Variables

    #endregion

    #region Private Variables

    private bool _prepared;
    private Material _skyboxMatInstance;

    #endregion

    #region Lifecycle Methods
    private void Awake()
    {
        Prepare();
    }
    #endregion    

    #region Private Methods
    private void Prepare()
    {
        // The guard lets BlendSkybox call this before or after Awake without fetching twice.
        if (_prepared) return;
        _skyboxMatInstance = RenderSettings.skybox;
        _prepared = true;
    }
    #endregion

    #region Public Methods
    public void BlendSkybox(float blendValue, float duration)
    {
        Prepare();
        // Stops any running tween on the material first, so a new blend starts from the current
        // value.
        _skyboxMatInstance.DOKill();
        _skyboxMatInstance.DOFloat(blendValue, "_Blend", duration);
    }

    #endregion
}

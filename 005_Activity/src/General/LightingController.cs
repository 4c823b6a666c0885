/*
 * Applies one of two serialized lighting presets when the scene starts. LightingSetting holds a
 * directional light colour, an ambient mode and three gradient colours, and writes them into the
 * given light and into the global RenderSettings. The controller picks the iOS preset when
 * Platform.Is_iOS is true and the Windows preset in every other case, once, in Awake.
 */
using General.Utilities;
using UnityEngine;
using UnityEngine.Rendering;

namespace General
{
    [System.Serializable]
    public class LightingSetting
    {
        public Color _directionalLightColor = Color.white;
        public AmbientMode _ambientLightingMode;

        [Header("Only used in Gradient Mode")]
        public Color _skyColour = Color.white;
        public Color _equatorColour = Color.white;
        public Color _groundColour = Color.white;

        public void Apply(Light directionalLight)
        {
            directionalLight.color = _directionalLightColor;
            // The three gradient colours below are written whatever the mode, because
            // RenderSettings only uses them in Trilight (gradient) mode.
            RenderSettings.ambientMode = _ambientLightingMode;
            RenderSettings.ambientSkyColor = _skyColour;
            RenderSettings.ambientEquatorColor = _equatorColour;
            RenderSettings.ambientGroundColor = _groundColour;
        }
    }
    
    public class PlatformLightingController : ValvotixMonoBehaviour
    {
        [Header("NOTE: Gradient Mode is called Trilight in-engine")]
        [SerializeField] Light _directionalLight;
        [SerializeField] LightingSetting _windowsSetting;
        [SerializeField] LightingSetting _iosSetting;
        
        protected override void Awake()
        {
            // Base Awake runs before the lighting is applied.
            base.Awake();

            if (Platform.Is_iOS)
            {
                _iosSetting.Apply(_directionalLight);
            }
            else
            {
                // Every non-iOS platform, including macOS and Android, gets this preset.
                _windowsSetting.Apply(_directionalLight);
            }
        }
    }
}

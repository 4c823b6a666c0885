// Stand-in for the ParticleImage UI library (AssetKits.ParticleImage.ParticleImage): a UI particle
// emitter that the callers play and stop; it draws nothing.
using UnityEngine.UI;

namespace AssetKits.ParticleImage.Enumerations
{
    public enum PlayMode
    {
        None,
        OnAwake
    }
}

namespace AssetKits.ParticleImage
{
    public class ParticleImage : MaskableGraphic
    {
        public Enumerations.PlayMode PlayMode = Enumerations.PlayMode.OnAwake;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop(bool stopAndClear = false)
        {
            isPlaying = false;
        }
    }
}

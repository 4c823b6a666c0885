/*
 * Base for components that adjust UI once on mobile: Awake runs the base setup, then calls Scale
 * when the app reports a mobile platform.
 */
using General;

namespace UI.General.Scalers
{
    public abstract class MobileScaler : ValvotixMonoBehaviour
    {
        protected override void Awake()
        {
            base.Awake();
            // Scale runs once per object lifetime, so additive subclasses apply their deltas
            // exactly once.
            if (ApplicationValvotix.IsMobile)
            {
                Scale();
            }
        }

        protected abstract void Scale();
    }
}

/*
 * Base for activity UI pieces where every method is an empty virtual hook, so a subclass overrides
 * only the state transitions it needs; UpdateComponent and RoundCompleteState_InHook also receive
 * the BaseActivityController as context.
 */
using General;

namespace Activity
{
    public abstract class ActivityUIComponent : ValvotixMonoBehaviour
    {
        public virtual void ResetAll()
        {
        }

        public virtual void UpdateComponent(BaseActivityController context)
        {
        }

        public virtual void InGameState_OutHook()
        {
        }

        public virtual void FadeInState_InHook()
        {
        }

        public virtual void FadeOutState_OutHook()
        {
        }

        public virtual void CountdownState_InHook()
        {
        }

        public virtual void CountdownState_OutHook()
        {
        }

        public virtual void RoundCompleteState_InHook(BaseActivityController context)
        {
        }
    }
}

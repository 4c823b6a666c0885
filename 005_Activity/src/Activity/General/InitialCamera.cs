/*
 * Base for intro cameras: subclasses implement showing and skipping the intro and call
 * EstablishingShotComplete to raise OnEstablishingShotComplete for listeners.
 */
using System;
using General;

namespace Activity.General
{
    public abstract class InitialCamera : ValvotixMonoBehaviour
    {
        protected const float EstablishingShotLength = 7f;

        public abstract void ShowIntro();
        public abstract void SkipIntro();

        public event Action OnEstablishingShotComplete;

        protected void EstablishingShotComplete()
        {
            OnEstablishingShotComplete?.Invoke();
        }
    }
}

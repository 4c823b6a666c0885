using System;

namespace AIAgent
{
    public class AIAgentCapability
    {
        public readonly string ActionKey;
        public string AIHint;
        public Action<string> Callback;
        public bool Enabled = true;

        public bool HideWhenPopupOpen;

        public bool SuppressTextResponse;

        public bool ContextChanging;

        // The object that currently owns this capability.
        public object CurrentOwner { get; private set; }

        // Returns true while 'owner' holds the capability.
        public bool IsCurrentOwner(object owner)
        {
            // A null owner never counts as owner, even while no owner is set.
            return owner != null && CurrentOwner == owner;
        }

        // Claims ownership. No-op for null.
        public void Claim(object owner)
        {
            // Claiming replaces the existing owner; there is no release, so ownership moves only
            // to another non-null claimant.
            if (owner != null)
            {
                CurrentOwner = owner;
            }
        }

        public AIAgentCapability(string actionKey)
        {
            ActionKey = actionKey;
        }
    }
}

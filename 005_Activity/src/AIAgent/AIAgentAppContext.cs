using UnityEngine;

namespace AIAgent
{
    /// <summary>
    /// Record of a pushed app-context entry. It may be tied to an owning behaviour; such an
    /// entry is live only while the owner exists, is enabled and is active in the hierarchy.
    /// Entries without an owner are always live.
    /// </summary>
    public class AIAgentAppContext
    {
        public string ContextDescription { get; internal set; }
        internal Behaviour Owner;
        internal bool HasOwner;

        /// <summary>
        /// When true, this context keeps the screens below it valid as back-navigation
        /// destinations. Defaults to false.
        /// </summary>
        public bool CoversScreensBeneath { get; internal set; }

        /// <summary>
        /// True only for an owned entry whose owner Unity object has been destroyed. An entry
        /// without an owner never counts as destroyed.
        /// </summary>
        internal bool IsOwnerDestroyed => HasOwner && Owner == null;

        internal bool IsLive => !HasOwner || (Owner != null && Owner.enabled && Owner.gameObject.activeInHierarchy);

        /// <summary>
        /// Starts true. The flag is kept separately from IsLive so a change between the two can be
        /// detected.
        /// </summary>
        internal bool WasLive = true;
    }
}

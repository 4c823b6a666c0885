using System;
using General;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Base for one panel's tile view - says what the panel has to say about itself.
    /// </summary>
    /// <remarks>
    /// It does <i>not</i> own scheduling: <see cref="HomeStoryDirector"/> runs the round.
    /// </remarks>
    public abstract class HomeScreenTileView : ValvotixMonoBehaviour, IPanelStorySource
    {
        /// <summary>
        /// The panel this view speaks for.
        /// </summary>
        public abstract HomePanelId Panel { get; }

        /// <summary>
        /// What the view is saying now, as the round reads it.
        /// </summary>
        public abstract IPanelStory CurrentStory { get; }

        /// <summary>
        /// Re-says what this panel has to say, in answer to <paramref name="told"/>.
        /// </summary>
        public abstract void Refresh(Action<IPanelStory> told);

        /// <summary>
        /// Re-says this view's <i>own</i> story as a replay of the last round, rather than drawing it anew.
        /// </summary>
        public abstract void Replay(Action<IPanelStory> told);

        /// <summary>
        /// The subject a round reads from now. The default is <c>null</c>.
        /// </summary>
        public virtual string Subject => null;

        /// <summary>
        /// Whether this view's story was drawn during the current visit - set by <see cref="MarkDrawn"/>, cleared by <see cref="ForgetVisit"/>.
        /// </summary>
        protected bool DrawnThisVisit { get; private set; }

        /// <summary>
        /// Remembers that the story was drawn this visit.
        /// </summary>
        protected void MarkDrawn() => DrawnThisVisit = true;

        /// <summary>
        /// Clears the drawn mark ready for a new visit.
        /// </summary>
        protected void ForgetVisit() => DrawnThisVisit = false;

        /// <summary>
        /// Plays this tile's arrival animation once a round has landed. The default does nothing.
        /// </summary>
        public virtual void PlayArrival() { }
    }
}

/*
 * Wraps a term string in a read-only value whose ToString returns the string unchanged.
 */
namespace UI.HomeScreen.Panels
{
    public readonly struct StoryTerm
    {
        public string Term { get; }

        public StoryTerm(string term)
        {
            Term = term;
        }

        public override string ToString() => Term;
    }
}

/*
 * Forwards narrator keys to the current activity's voice channel; with no current activity,
 * Enqueue does nothing and TryPlay returns false.
 */
namespace Activity.General.Sound
{
public static class ActivityVoice
{
    private static ActivityVoiceChannel Channel =>
        BaseActivityController.Current?.VoiceChannel;

    public static void Enqueue(string narratorKey)
    {
        Channel?.Enqueue(narratorKey);
    }

    public static bool TryPlay(string narratorKey)
    {
        return Channel?.TryPlay(narratorKey) ?? false;
    }
}
}

namespace GlobalBehaviours
{
    /// <summary>
    /// How the voice agent is told what the home button's "go_home" function does.
    /// </summary>
    public static class HomeAndExitButtonIntent
    {
        public const string Name = "Go home";

        public const string Description =
            "Leaves the current screen or activity and returns to the home screen. Use ONLY when the user clearly asks to go home or back to the menu.";
    }
}

namespace UI.PositionHelperUI
{
    /// <summary>
    /// Shared measures of the in-position rules (<see cref="Conditions.InPositionLogic"/>).
    /// </summary>
    public static class InPositionManager
    {
        /// <summary>
        /// How far the head may sit lower when the player is seated than when standing, in the
        /// same body-relative units as the rules' head heights (0 at the top of the hips, -0.1 at
        /// the top of the knees).
        /// </summary>
        public const float HipMaxDeltaY = 0.2f;
    }
}

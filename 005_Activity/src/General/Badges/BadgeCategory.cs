using System;

namespace General.Badges
{
    /// <summary>
    /// Mirrors OBTENEX.Portal.Lib.BadgeCategory value for value.
    /// </summary>
    [Serializable]
    public enum BadgeCategory
    {
        None = 0,
        Legs,
        Arms,
        Core,
        Cognitive
    }
}

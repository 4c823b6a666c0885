/*
 * Serializable avatar body type; None comes first, so it is the default value.
 */
using System;

namespace General.Avatars
{
    [Serializable]
    public enum AvatarBodyType
    {
        None,
        Male,
        Female
    }
}

namespace Activity.Configs
{
    /// <summary>
    /// InvalidRPE is -1 and scale values run from 1 to 5, so no member is zero.
    /// </summary>
    public enum RPEValue
    {
        InvalidRPE = -1,
        VeryEasy = 1,
        Easy = 2,
        JustRight = 3,
        Hard = 4,
        VeryHard = 5
    }
}

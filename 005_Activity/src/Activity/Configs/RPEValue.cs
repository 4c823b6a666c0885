namespace Activity.Configs
{
    /// <summary>
    /// InvalidRPE is -1, Unintialized is 0 (the value of an RPE never set) and scale values run
    /// from 1 to 5.
    /// </summary>
    public enum RPEValue
    {
        InvalidRPE = -1,
        Unintialized = 0,
        VeryEasy = 1,
        Easy = 2,
        JustRight = 3,
        Hard = 4,
        VeryHard = 5
    }
}

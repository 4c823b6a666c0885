/*
 * How slalom spline segments connect: left, right, center or forced.
 */
namespace Activity.SlalomEasy
{
    public enum SplineConnectionDirection
    {
        Left, 
        Right, 

        Center,

        Forced
    }
}

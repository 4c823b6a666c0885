/*
 * Fixed smoothing times for the rafting avatar forearm, the camera, the shoulder centre and the
 * trunk angle.
 */
namespace Activity.Rafting
{
  public static class SmoothingConstants
  {
    public const float AvatarForearmMinSmoothTime = 0.01f;
    public const float AvatarForearmMaxSmoothTime = 0.2f;

    public const float CameraSmoothTime = 0.05f;

    public const float ShoulderCenterXSmoothTime = 0.1f;

    public const float LateralTrunkAngleSmoothTime = 0.2f;
  }
}

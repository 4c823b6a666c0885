/*
 * Fades a character mesh to 40% opacity whenever a sphere cast from this object toward the ball
 * first strikes something belonging to the player, and back to full opacity otherwise, once per
 * frame after movement. Also adds an extension that treats Entering and Inside alike as the ball
 * being in a zone.
 */
using Activity.General;
using General;
using UnityEngine;
using UnityEngine.Serialization;

namespace Activity.Pickleball {
  public static class BallTriggerStateHelper {
    public static bool IsEnteringOrInside(this BallTriggerState state) {
      return state == BallTriggerState.Entering || state == BallTriggerState.Inside;
    }
  }

  public class BallVisibilityChecker : MonoBehaviour {
    [SerializeField] private Ball _ball;
    [FormerlySerializedAs("_characterAlphaControl")]
    [SerializeField] private MeshAlphaControl _meshAlphaControl;
  
    private const float HitRange = 0.25f;
    private const float FadedAlpha = 0.4f;
  
    private void LateUpdate() {
      Vector3 dir = _ball.transform.position - transform.position;
  
      // Raycast to see if hitting player collider
      Ray ray = new Ray(transform.position, dir);
  
      bool shouldFade = false;
      // The cast has no length limit, so a player collider even beyond the ball makes the mesh
      // fade.
      if (Physics.SphereCast(ray, HitRange, out RaycastHit hit)) {
        shouldFade = hit.transform.gameObject.GetComponentInParent<PickleballPlayerController>();
      }
  
      float alpha = shouldFade ? FadedAlpha : 1f;
      _meshAlphaControl.UpdateFade(alpha, 2);
    }
  }
}

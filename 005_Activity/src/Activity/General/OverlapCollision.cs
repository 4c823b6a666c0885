/*
 * Carries one overlap event: the sending object, the collider touched and the hit point.
 */
using UnityEngine;

namespace Activity.General {
   public struct OverlapCollision {
      public GameObject sender;
      public Collider collider;
      public Vector3 hitPoint;
   }
}

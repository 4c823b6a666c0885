/*
 * Watches a box volume for a RockClimberController below it and registers its target ledge as
 * reachable for that climber. LateUpdate overlaps the mesh box each frame and registers a climber
 * that is at least 0.2 below the box origin and close to it on x. It withdraws the registration
 * when the climber leaves the overlap, drifts sideways or reaches the ledge's height. RCC and
 * _registeredToClimber hold that single registration. The box helpers also serve outside callers:
 * an inside test for the mesh box and a clamp into the climb box.
 */
using UnityEngine;

namespace Activity.RockClimb
{
    public class ClimbRegion : MonoBehaviour
    {
        [SerializeField] private Ledge _targetLedge;
        [SerializeField] private BoxCollider _meshCollider;
        [SerializeField] private BoxCollider _climbCollider;
        
        public Transform DebugTrans;

        public Ledge TargetLedge => _targetLedge;

        private RockClimberController RCC;
        private bool _registeredToClimber = false;
        
        private void LateUpdate()
        {
            var overlaps = Physics.OverlapBox(_meshCollider.bounds.center, _meshCollider.bounds.extents, _meshCollider.transform.rotation);
            // Despite its name, this stays true only when no overlap belongs to a climber; it is
            // cleared as soon as one is found.
            var climberFound = true;
            
            RockClimberController climberController;
            foreach (var overlap in overlaps)
            {
                climberController = overlap.gameObject.GetComponentInParent<RockClimberController>();
                if (climberController)
                {
                    climberFound = false;
                    
                    if(_registeredToClimber == false && climberController.CurrentLedge != _targetLedge)
                    {
                        var posOnCollider = GetPositionOnCollider(climberController.Position);
                        var diff = posOnCollider - climberController.Position;
                        
                        // ClosestPoint gives back the position itself when it lies inside the box,
                        // so diff.x is 0 for a climber inside it.
                        if ((climberController.Position - _meshCollider.transform.position).y <= -0.2f && Mathf.Abs(diff.x) < 0.1f)
                        {
                            RCC = climberController;
                            // The registration is kept only if the climber accepts it, and the
                            // return skips this frame's release checks.
                            _registeredToClimber = RCC.RegisterLedgeForReaching(this, _targetLedge);
                            
                            return;
                        }
                    }
                }
            }

            if (climberFound && _registeredToClimber && RCC)
            {
                RCC.UnRegisterLedgeForReaching(this, _targetLedge);
                _registeredToClimber = false;
                RCC = null;
                
                return;
            }

            if (_registeredToClimber && RCC)
            {
                var posOnCollider = GetPositionOnCollider(RCC.Position);
                var diff = posOnCollider - RCC.Position;

                var diff2 = RCC.Position - _targetLedge.GetClosestPoint(RCC.Position);
                
                // Releasing at 0.11, against the 0.1 used to register, leaves a small band: a
                // climber at 0.105 stays registered instead of flickering between the two states.
                if(Mathf.Abs(diff.x) > 0.11f)
                {
                    RCC.UnRegisterLedgeForReaching(this, _targetLedge);
                    _registeredToClimber = false;
                    RCC = null;
                    
                    return;
                }

                // Releases once the climber is level with or above the nearest ledge point, with
                // near-zero differences counted as level.
                if (Mathf.Approximately(diff2.y, 0) || diff2.y > 0)
                {
                    RCC.UnRegisterLedgeForReaching(this, _targetLedge);
                    _registeredToClimber = false;
                    RCC = null;
                }
            }
        }
    
        public bool PointWithinMeshBounds(Vector3 pos)
        {
            return PointInOABB(pos, _meshCollider);
        }

        private Vector3 GetPositionOnCollider(Vector3 pos) => _meshCollider.ClosestPoint(pos);

        bool PointInOABB(Vector3 point, BoxCollider box) 
        {
            // Works in the box's local space, so rotation and scale are undone and size can be
            // compared directly. The strict comparisons count a point exactly on a face as
            // outside, e.g. local x 1.0 with size x 2.
            point = box.transform.InverseTransformPoint(point) - box.center;
 
            float halfX = (box.size.x * 0.5f);
            float halfY = (box.size.y * 0.5f);
            float halfZ = (box.size.z * 0.5f);
            if (point.x < halfX && point.x > -halfX &&
                point.y < halfY && point.y > -halfY &&
                point.z < halfZ && point.z > -halfZ)
                return true;
            else
                return false;
        }

        bool PointWithinCollider(Vector3 point, Collider c)
        {
            // Unity's Vector3 equality tolerates tiny differences, and ClosestPoint returns the
            // point itself when it is inside, so this acts as an inside test.
            if (c.ClosestPoint(point) == point)
                return true;
 
            return false;
        }

        // Useful for box colliders which always return bounds.min/max and not the actual minima/maxima
        bool IsInsideBounds( Vector3 worldPos, BoxCollider bc)
        {
            Vector3 p = bc.transform.InverseTransformPoint(worldPos) - bc.center + bc.size * 0.5f;
 
            // After the shift the box spans 0 to size on each axis. Max and Min agree only when
            // every component lies in that range: size (2,2,2) and p (1,3,1) give (1,3,1) against
            // (1,2,1), so the point is outside.
            return Vector3.Max(Vector3.zero, p) == Vector3.Min(p, bc.size);
        }
    
        public Vector3 ClampPosToClimbCollider(Vector3 pos)
        {
            var posOnCollider = _climbCollider.transform.InverseTransformPoint(pos);
            
            posOnCollider -= _climbCollider.center;
            
            // Each axis is clamped to plus or minus half the box size around its center. With size
            // x 4, a local x of 3 becomes 2 before the point goes back to world space.
            posOnCollider.x = Mathf.Clamp(posOnCollider.x, (-_climbCollider.size.x / 2f) * 1, (_climbCollider.size.x / 2f) * 1);
            posOnCollider.y = Mathf.Clamp(posOnCollider.y, (-_climbCollider.size.y / 2f) * 1, (_climbCollider.size.y / 2f) * 1);
            posOnCollider.z = Mathf.Clamp(posOnCollider.z, (-_climbCollider.size.z / 2f) * 1, (_climbCollider.size.z / 2f) * 1);

            posOnCollider += _climbCollider.center; 
            
            return _climbCollider.transform.TransformPoint(posOnCollider);
        }
    
    }
}

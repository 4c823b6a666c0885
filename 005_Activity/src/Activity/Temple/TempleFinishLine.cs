/*
 * Places a finish trigger on a spline at a given distance and clears obstacles around it; the
 * first time the temple player's collision object, or anything under it, enters, the activity is
 * finished.
 */
using System.Collections;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;
using General;
using General.Attributes;

namespace Activity.Temple
{
    public class TempleFinishLine : ValvotixMonoBehaviour
    {
        [SerializeField] private SplineController _splineController;
        [FindInScene] private TempleActivityController _activityController;

        private bool _isTriggered;
        
        public void Initialize(CurvySpline spline, float targetDist)
        {
            _splineController.Spline = spline;
            // Set before AbsolutePosition so targetDist is read as world units along the spline.
            _splineController.PositionMode = CurvyPositionMode.WorldUnits;
            _splineController.AbsolutePosition = targetDist;
            StartCoroutine(DisableNearby());
        }

        private IEnumerator DisableNearby()
        {
            yield return null; // wait a frame for the object to be initialized and transformed
            
            // Sweeps a 10-unit sphere 20 units forward over every layer, including trigger
            // colliders, so trigger-only obstacles and spacers are found.
            var hits = Physics.SphereCastAll(transform.position, 10, transform.forward, 20, ~0, QueryTriggerInteraction.Collide);
            var spacers = hits.Select(col => col.transform.GetComponent<TempleObstacleSpacer>()).Where(d => d);
            foreach (var spacer in spacers)
            {
                if (spacer.ParentToDisable)
                {
                    // A spacer turns off its assigned parent object rather than itself.
                    spacer.ParentToDisable.gameObject.SetActive(false);
                }
            }
            
            var hitColliders = hits.Where(col => col.transform.GetComponent<TempleObstacle>());
            foreach (var collider in hitColliders)
            {
                // A hit's transform can belong to a rigidbody, so the object owning the collider
                // itself is the one turned off.
                collider.collider.gameObject.SetActive(false);
            }
        }

        private void OnTriggerEnter(Collider coll)
        {
            if (_isTriggered)
            {
                return;
            }
            if (!coll.GetComponentInParent<TemplePlayerCollisionManager>())
            {
                return;
            }

            _isTriggered = true;
            _activityController.FinishActivity();
        }
    }
}

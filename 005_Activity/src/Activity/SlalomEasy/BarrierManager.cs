/*
 * Turns off and clears the fence and barrier-tree generators that build along track splines. Each
 * generator under the two roots is tied to a spline through the InputSplinePath in its children.
 * DisableUnusedBarriers deactivates each generator whose spline is not in the given list. Start
 * hooks BeforeSplineChanged, so when a spline is about to change, that spline's generated objects
 * are destroyed one per frame after a one-second delay.
 */
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using General;
using General.Attributes;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class BarrierManager : ValvotixMonoBehaviour
    {
        [SerializeField]
        private Transform _fencesRoot;
        [SerializeField]
        private Transform _barrierTreesRoot;

        [FindInScene]
        private SplineKnower _splineKnower;

        protected override void Start()
        {
            base.Start();
            _splineKnower.BeforeSplineChanged += DisableBarriersIncrementally;
        }

        public void DisableUnusedBarriers(List<FluffyUnderware.Curvy.CurvySpline> possibleSplines)
        {
            // The true argument includes inactive children, so generators that are already
            // switched off are still checked. A generator whose spline is in the list is left as
            // it is and is never re-enabled.
            foreach (var g in _fencesRoot.GetComponentsInChildren<CurvyGenerator>(true)
                .Where((g) => (!possibleSplines.Contains(g.GetComponentInChildren<InputSplinePath>().Spline))))
            {
                g.gameObject.SetActive(false);
            }

            foreach (var g in _barrierTreesRoot.GetComponentsInChildren<CurvyGenerator>(true)
                .Where((g) => (!possibleSplines.Contains(g.GetComponentInChildren<InputSplinePath>().Spline))))
            {
                g.gameObject.SetActive(false);
            }
        }

        private void DisableBarriersIncrementally(FluffyUnderware.Curvy.CurvySpline disabledSpline)
        {
            List<CurvyGenerator> generators = new List<CurvyGenerator>();
            // Generators from both roots are matched by reference to the spline that is about to
            // change, then handed to a single coroutine.
            generators.AddRange(_fencesRoot.GetComponentsInChildren<CurvyGenerator>(true)
                .Where((g) => (g.GetComponentInChildren<InputSplinePath>().Spline == disabledSpline)));
            generators.AddRange(_barrierTreesRoot.GetComponentsInChildren<CurvyGenerator>(true)
                .Where((g) => (g.GetComponentInChildren<InputSplinePath>().Spline == disabledSpline)));

            StartCoroutine(DestroyGeneratedObjects(generators, 1f));
        }

        private IEnumerator DestroyGeneratedObjects(List<CurvyGenerator> generators, float initialDelay = 1f)
        {
            yield return new WaitForSeconds(initialDelay);
            // Each generator's CreateGameObject child is treated as the parent of its spawned
            // objects. Destroy only takes effect at the end of the frame, so childCount drops only
            // after the yield. Without that yield the while loop would never end.
            foreach(CreateGameObject root in generators.Select((g) => g.GetComponentInChildren<CreateGameObject>()))
            {
                while (root.transform.childCount > 0)
                {
                    Destroy(root.transform.GetChild(0).gameObject);
                    yield return null;
                }
            }
        }
    }
}

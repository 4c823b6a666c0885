/*
 * Builds a mountain under the parent and gets it ready to climb. It creates an empty object with a
 * Mountain component, generates its named start chunk, attaches the climber, and then generates
 * one more chunk. After that it wires the conquer events and invokes the callback. The order
 * matters: the climber can only attach once a chunk exists.
 */
using General;
using General.Attributes;
using General.Extensions;
using UnityEngine;
using System.Collections;

namespace Activity.RockClimb {
    public class MountainGenerator : ValvotixMonoBehaviour {
        [SerializeField] private Transform _mountainParent;

        [FindInScene] private RockClimberController _rockClimber;
        [FindInScene] private LevelChunkGenerator _levelGenerator;
        [FindInScene] private MountainConquerController _mountainConquer;
        [FindInScene] private NameGenerator _nameGenerator;


        private Mountain _mountain;
        private Zipline[] _previousZiplines;


        public IEnumerator Initialize(System.Action onGenerated) {
            yield return GenerateMountain();
            // Waits one frame after the start chunk is generated, before the climber attaches.
            yield return null;
            _mountain.AttachClimberToMountain(_rockClimber);
            yield return _mountain.GenerateMoreMountain();
            _mountainConquer.ConqueredEvent += ConqueredMountain;

            onGenerated?.Invoke();
        }

        private IEnumerator GenerateMountain() {
            var mountainGO = new GameObject();
            mountainGO.transform.SetParent(_mountainParent);
            mountainGO.transform.ResetLocal();

            _mountain = mountainGO.AddComponent<Mountain>();

            yield return _mountain.GenerateMountainStart(_nameGenerator.GetRandomLastName(), _levelGenerator);
            // Reaching the top hands the mountain to MountainConquerController.
            _mountain.MountainScaledEvent += FinishMountain;
        }

        private void FinishMountain(Mountain m) {
            _mountainConquer.ConquerMountain(m);
        }


        private void ConqueredMountain(Mountain m) {
            // When the conquer sequence raises ConqueredEvent, climber input is turned back on.
            _rockClimber.InputOn = true;
        }
    }
}

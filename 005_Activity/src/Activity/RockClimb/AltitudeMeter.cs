/*
 * Shows the climber's current height and the best height reached so far, both as rounded whole
 * metres; the current value refreshes every frame and the best value only when it is beaten.
 */
using General;
using General.Attributes;
using TMPro;
using UnityEngine;

namespace Activity.RockClimb
{
    public class AltitudeMeter : ValvotixMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _altitude;
        [SerializeField]
        private TextMeshProUGUI _highest;
        
        [FindInScene]
        private RockClimberController _character;

        /// <summary>
        /// Starts at 0, so the best-height text is first written only once the climber rises above
        /// y = 0.
        /// </summary>
        private float _highestAltitude;

        private void Update() {
            float altitude = _character.transform.position.y;
            _altitude.text = "Altitude: " + Mathf.RoundToInt(altitude) + "m";
            if (altitude > _highestAltitude) {
                NewHighScore(altitude);
            }
        }

        private void NewHighScore(float altitude) {
            _highestAltitude = altitude;
            _highest.text = "Highest: " + Mathf.RoundToInt(_highestAltitude) + "m";
        }
    }
}

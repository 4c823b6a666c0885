/*
 * Shows the cyclist's current velocity as a whole number, refreshed every frame.
 */
using General;
using General.Attributes;
using TMPro;
using UnityEngine;

namespace Activity.Cycling.Controllers
{
    public class SpeedUIController : ValvotixMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _speedText;
        
        [FindInScene]
        private PlayerCycleInputController _cyclistPlayer;
        private CyclistController _cyclist;
        
        protected override void Start()
        {
            base.Start();
            // The cyclist component is taken from the same object as the input controller; Update
            // relies on this having run.
            _cyclist = _cyclistPlayer.GetComponent<CyclistController>();
        }

        private void Update()
        {
            float speed = _cyclist.Velocity;
            // The "0" format rounds to no decimals, so 12.6 shows "13".
            _speedText.text = speed.ToString("0");
        }
    }
}

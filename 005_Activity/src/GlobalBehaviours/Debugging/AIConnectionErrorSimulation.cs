/*
 * Debug control that maps a whole-number UI slider onto a fixed table of failure probabilities,
 * writes the chosen one into AIHttp's static simulation chance and logs each change.
 */
using AIAgent;
using UnityEngine;
using UnityEngine.UI;

namespace GlobalBehaviours.Debugging
{
    public class AIConnectionErrorSimulation : MonoBehaviour
    {
        [SerializeField] private Slider _slider;

        /// <summary>
        /// The slider step indexes this table, so step 2 gives a 25% chance.
        /// </summary>
        private static readonly float[] ChanceByStep =
        {
            0f, 0.1f, 0.25f, 0.5f, 1f
        };

        private void Awake()
        {
            _slider.wholeNumbers = true;
            _slider.minValue = 0;
            _slider.maxValue = ChanceByStep.Length - 1;
            // Starts at step 0 without firing the listener, so the static chance is not written at
            // startup.
            _slider.SetValueWithoutNotify(0);
            _slider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        private void OnSliderValueChanged(float value)
        {
            ApplyStep(Mathf.RoundToInt(value));
        }

        private static void ApplyStep(int step)
        {
            float chance = ChanceByStep[Mathf.Clamp(step, 0, ChanceByStep.Length - 1)];

            AIHttp.DebugFailureSimulationChance = chance;

            Debug.LogWarning($"[AIConnectionErrorSimulation] Failure chance set to {chance:P0}");
        }
    }
}

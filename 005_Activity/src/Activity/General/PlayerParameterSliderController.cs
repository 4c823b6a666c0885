/*
 * Copies the reflex slider's value into the global Reflex setting on every change, and once at
 * Awake so the initial value also takes effect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Activity.General
{
  public class PlayerParameterSliderController : MonoBehaviour
  {
    [SerializeField] private Slider _reflexSlider;

    private void Awake()
    {
      _reflexSlider.onValueChanged.AddListener(ReflexChanged);
      ReflexChanged(_reflexSlider.value);
    }

    private void ReflexChanged(float reflex)
    {
      GlobalPlayerParameters.Reflex = reflex;
    }
  }
}

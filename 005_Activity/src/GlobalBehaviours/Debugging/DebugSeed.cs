/*
 * Binds a seed panel to the random-seed state. The toggle mirrors DebugHelper.RandomizeSeed and
 * locks the seed field while on. Typed integers go to RandomSeedInitializer.Seed, and external
 * seed changes are written back into the field. A button reloads the scene. Every listener added
 * in OnEnable is removed in OnDisable.
 */
using General;
using SceneControllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace GlobalBehaviours.Debugging
{
    public class DebugSeed : MonoBehaviour
    {
        [SerializeField] private Toggle _randomizeSeed;
        [SerializeField] private TMP_InputField _seedInput;
        [SerializeField] private Button _reloadScene;
        private void OnEnable()
        {
            _randomizeSeed.onValueChanged.AddListener(HandleToggle);
            _randomizeSeed.isOn = Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.RandomizeSeed;
            // Called directly because assigning isOn an unchanged value raises no onValueChanged,
            // yet the field's interactable state still needs setting.
            HandleToggle(Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.RandomizeSeed);

            _seedInput.onValueChanged.AddListener(HandleSeedInput);
            // Set before subscribing to OnSeedChanged, so the write-back through HandleSeedInput
            // cannot reach HandleSeedChanged during this assignment.
            _seedInput.text = RandomSeedInitializer.Seed.ToString();
            RandomSeedInitializer.OnSeedChanged += HandleSeedChanged;

            _reloadScene.onClick.AddListener(ReloadScene);
        }
        private void OnDisable()
        {
            _randomizeSeed.onValueChanged.RemoveListener(HandleToggle);
            _seedInput.onValueChanged.RemoveListener(HandleSeedInput);
            RandomSeedInitializer.OnSeedChanged -= HandleSeedChanged;
            _reloadScene.onClick.RemoveListener(ReloadScene);
        }
        private void HandleToggle(bool isOn)
        {
            Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.RandomizeSeed = isOn;
            _seedInput.interactable = !isOn;
        }
        private void HandleSeedInput(string value)
        {
            // Empty or non-numeric text is ignored, leaving the previous seed in place; "-12"
            // parses and is accepted.
            if (int.TryParse(value, out int seed))
            {
                RandomSeedInitializer.Seed = seed;
            }
        }
        private void HandleSeedChanged(int value)
        {
            _seedInput.text = value.ToString();
        }
        private void ReloadScene()
        {
            Globals.Singleton<SceneFlowManager>.Instance.RefreshScene();
        }
    }
}

/*
 * Serializable pair of a module type and a chosen submodule, both read-only from outside; the
 * parameterless constructor sets the module to None and leaves the submodule at the enum's default
 * value.
 */
using General.Configuration;
using UnityEngine;

namespace Jaltador.Serializable
{
    [System.Serializable]
    public class GameModeContainer
    {
        [SerializeField] private ModuleType _moduleType;
        public ModuleType ModuleType => _moduleType;
        
        [SerializeField] private ModuleType _selectedSubmodule;
        public ModuleType SelectedSubmodule => _selectedSubmodule;

        public GameModeContainer()
        {
            _moduleType = ModuleType.None;
        }
        
        public GameModeContainer(ModuleType moduleType, ModuleType selectedSubmodule)
        {
            _moduleType = moduleType;
            _selectedSubmodule = selectedSubmodule;
        }
    }
}

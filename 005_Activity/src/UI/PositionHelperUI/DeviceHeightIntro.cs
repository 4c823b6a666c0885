using General;
using General.Configuration;
using General.Globals;
using General.ProgramLoader;
using JetBrains.Annotations;
using UI.PositionHelperUI.Conditions;

namespace UI.PositionHelperUI
{
    /// <summary>
    /// Checks if a device height intro is necessary to play.
    /// Device heights decide the instruction on how to position your device to play the game.
    /// E.g. for iPad players playing the ball maze the instruction is to position it down,
    /// whereas for the cycling scene it's desirable to position it normally.
    /// </summary>
    public class DeviceHeightIntro
    {
        private readonly bool _isLaptop;
        private readonly string _currentScene;
        private readonly Module _currentModule;

        [CanBeNull]
        private readonly Module _previousModule;

        /// <remarks>Defaults providing very simple access to Singletons when used.</remarks>
        public DeviceHeightIntro() : this
        (
            ApplicationValvotix.IsLaptop,
            UnityEngine.SceneManagement.SceneManager.GetActiveScene().name,
            Singleton<ProgramManager>.Instance.CurrentModule,
            Singleton<ProgramManager>.Instance.PreviousModule
        )
        {
        }

        /// <summary>
        /// Allows the class to be used in tests where the needed singletons are manually set.
        /// </summary>
        public DeviceHeightIntro(bool isLaptop, string currentScene, Module currentModule, [CanBeNull] Module previousModule)
        {
            _isLaptop = isLaptop;
            _currentScene = currentScene;
            _currentModule = currentModule;
            _previousModule = previousModule;
        }

        /// <summary>
        /// Checks if a device height intro is necessary to play.
        /// </summary>
        /// <param name="instruction">Instruction determined for the game.</param>
        /// <returns>True if a device height intro is necessary to play.</returns>
        public bool ShouldShowIntro(out Instruction instruction)
        {
            if (!ShouldShowIntro())
            {
                instruction = Instruction.Invalid;
                return false;
            }

            instruction = GetInstruction();
            return true;
        }

        private bool ShouldShowIntro()
        {
            // Laptops never get a device height instruction.
            if (_isLaptop)
            {
                return false;
            }

            if (_currentModule == null)
            {
                UnityEngine.Debug.LogError("No current module");
                return false;
            }

            bool currentIsLow = IsLowHeight(GetInstruction());

            // With no previous module the intro plays only if the current one needs the low
            // position.
            if (_previousModule == null)
            {
                return currentIsLow;
            }

            bool previousIsLow = IsLowHeight(GetInstruction(_previousModule.ModuleScene, _previousModule.Stance));
            // The intro plays only when the required height changes between modules, e.g. from a
            // normal scene into the cycling scene, but not between two low ones.
            return currentIsLow != previousIsLow;
        }

        private static bool IsLowHeight(Instruction instruction)
        {
            return instruction == Instruction.IpadLowHeight || instruction == Instruction.IpadLowHeightToMarch;
        }

        private Instruction GetInstruction()
        {
            return GetInstruction(_currentScene, _currentModule.Stance);
        }

        private static Instruction GetInstruction(string scene, SimpleStance stance)
        {
            // The ball maze only needs the low height when played sitting; standing falls through
            // to normal height.
            if (scene == "BallMazeScene" && stance.IsSitting())
            {
                return Instruction.IpadLowHeight;
            }
            else if (scene == "CyclingScene")
            {
                return Instruction.IpadLowHeightToMarch;
            }
            else
            {
                return Instruction.IpadNormalHeight;
            }
        }
    }
}

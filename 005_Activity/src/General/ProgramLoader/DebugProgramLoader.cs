using System.Collections.Generic;
using System.Linq;
using General.Configuration;
using General.Globals;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace General.ProgramLoader
{
    /// <summary>
    /// Component that (at runtime in Editor) loads in and attaches a <see cref="Program"/> to
    /// <see cref="ProgramManager"/> if no program is found and a program component is in main scene.
    /// 
    /// Note: This pattern allows <see cref="Program"/> instance to survive scene changes, and provides programs
    /// with flexibility in definitions.
    /// </summary>
    public class DebugProgramLoader : MonoBehaviour
    {
        // Public ---------------------------------------------------------------------------------------------------------

        /// <summary>
        /// If true, the debugging program (the program component found in the scene whose IsAttachedToProgramManager is false)
        /// will be loaded into <see cref="ProgramManager"/>.
        /// </summary>
        public static bool UseLocalDebugProgram => Application.isEditor;

        // Mono -----------------------------------------------------------------------------------------------------------

        void Awake() {
            // Only added in the Editor; the assert catches being attached anywhere else.
            Assert.IsTrue(UseLocalDebugProgram);
            LoadDebugProgramFoundInScene();
            // The scene's debug programs are destroyed after loading; the loaded module is already
            // held by ProgramManager.
            DestroyDebugProgramsInScene();
        }

        void OnEnable() {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        void OnDisable() {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>
        /// Each newly loaded scene can supply a debug program only while no program data is loaded;
        /// otherwise its debug programs are just removed.
        /// </summary>
        void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode) {
            if (!Singleton<ProgramManager>.Instance.HasData) {
                LoadDebugProgramFoundInScene();
            }
            DestroyDebugProgramsInSceneIfDataAlreadyLoaded();
        }

        // Private --------------------------------------------------------------------------------------------------------

        void LoadDebugProgramFoundInScene() {
            Assert.IsFalse(Singleton<ProgramManager>.Instance.HasData);
            
            // When several debug programs are present, which one loads is arbitrary, because the
            // search is unsorted.
            var program = FindEditorProgramsInScene().FirstOrDefault();
            if (program != null) {
                Debug.Log($"=== NOTE: LOADING LOCAL DEBUG PROGRAM === ");
                Singleton<ProgramManager>.Instance.LoadData(module: program.Module);
            } else {
                Debug.Log("Not loading program, No debug program found in scene");
            }
        }
        
        List<Program> FindEditorProgramsInScene()
        {
            var programsInScene = Object.FindObjectsByType<Program>(FindObjectsSortMode.None);
            // Excludes the Program on ProgramManager itself, so only components placed in the
            // scene count as debug programs.
            return programsInScene?.Where(p => p.IsAttachedToProgramManager == false).ToList() 
                   ?? new List<Program>();
        }

        void DestroyDebugProgramsInSceneIfDataAlreadyLoaded() {
            if (!Singleton<ProgramManager>.Instance.HasData) { return; }
            DestroyDebugProgramsInScene();
        }

        void DestroyDebugProgramsInScene() {
            var debugPrograms = FindEditorProgramsInScene();
            foreach (var debugProgram in debugPrograms) {
                debugProgram.DestroyGameObject();
            }
        }
    }
}

using System;
using General.Configuration;
using General.Extensions;
using General.Globals;
using GlobalBehaviours;
using JetBrains.Annotations;
using UnityEngine;

namespace General.ProgramLoader
{
    /// <summary>
    /// Holds the current <see cref="Program"/> and loads new module data into it.
    /// In the Editor it also attaches a <see cref="DebugProgramLoader"/>.
    /// </summary>
    public class ProgramManager : Singleton<ProgramManager>, ICurrentModule
    {
        // Public -----------------------------------------------------------------------------------------------------

        /// <summary>
        /// The hold-all data class where both non-changing module information, 
        /// and changeable session information resides.
        /// </summary>
        public Program Program { get; private set; }
        /// <summary>
        /// With no data, logs an error and returns a fresh empty Module instead of null.
        /// </summary>
        public Module CurrentModule {
            get {
                if (!HasData) {
                    Debug.LogError("No Module Found");
                    return new Module();
                }
                return Program.Module;
            }
        }
        
        /// <summary>
        /// The Module that was loaded through <see cref="LoadData"/> before this one.
        /// Null if no earlier module was loaded.
        /// </summary>
        [CanBeNull]
        public Module PreviousModule { get; private set; }
        public bool HasData => Program != null && Program.HasData;
        
        // Mono --------------------------------------------------------------------------------------------------------

        protected override void Awake()
        {
            base.Awake();

            if (Program == null) {
                // Program lives on this object, so it survives scene changes along with the
                // singleton.
                Program = gameObject.AddComponent<Program>(true);
            }

            if (DebugProgramLoader.UseLocalDebugProgram) {
                gameObject.AddComponent<DebugProgramLoader>();
            }
        }

        // Public --------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Load the newly received data into the program
        /// </summary>
        public void LoadData(Module module, TimeSpan? duration = null) {
            // The current module becomes PreviousModule only when one exists, so a first load
            // leaves PreviousModule null.
            if (Program.Module != null) {
                PreviousModule = Program.Module;
            }

            Program.SetData(module, duration);
        }
    }
}

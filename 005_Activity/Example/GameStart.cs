// The host's part: a stand-in for the engine's player loop at launch, not part of the game. It does what the engine
// does when the player starts: the build's resources are put in the player's data folder; each scene the game loads
// creates its scene controller on a new object; the first scene (SceneList.EntryPoint) is loaded, and frames run
// (Awake, OnEnable, Start, Update, coroutines) while the game's own code moves from scene to scene through
// SceneManager. Everything else (singletons, prefabs, the references a scene would have set) is left to the game's
// code and the engine stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using SceneControllers;
using SceneControllers.Startup;
using UI.Login;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class GameStart
    {
        // The scenes the start can reach, each with the scene controller the scene holds.
        private static readonly (string scene, Type controller)[] Scenes =
        {
            (SceneList.EntryPoint, typeof(EntryPoint)),
            (SceneList.StartupScene, typeof(StartupScript)),
            (SceneList.LoginScene, typeof(LoginSceneController)),
            (SceneList.LoginScene_SYRIVIO, typeof(LoginSceneController)),
        };

        // Where the start ends: the login step.
        private static bool AtLogin(string scene) => scene == SceneList.LoginScene || scene == SceneList.LoginScene_SYRIVIO;

        /// <summary>Loads the first scene and runs frames until the login step has run a frame, the game quits,
        /// or maxFrames pass. Returns the scenes loaded, in order.</summary>
        public static List<string> Run(int maxFrames = 600)
        {
            var loaded = new List<string>();
            InstallResources();
            foreach (var (scene, controller) in Scenes)
                EngineLoop.RegisterScene(scene, () => new GameObject(controller.Name).AddComponent(controller));

            void OnLoaded(Scene scene, LoadSceneMode mode)
            {
                loaded.Add(scene.name);
                Console.WriteLine($"[host] Scene loaded: {scene.name}");
            }

            SceneManager.sceneLoaded += OnLoaded;
            try
            {
                SceneManager.LoadScene(SceneList.EntryPoint);
                var framesAtLogin = 0;
                EngineLoop.RunUntil(() => Application.QuitRequested
                                          || (AtLogin(SceneManager.GetActiveScene().name) && framesAtLogin++ > 0), maxFrames);
            }
            finally { SceneManager.sceneLoaded -= OnLoaded; }
            Console.WriteLine($"[host] Stopped in scene: {SceneManager.GetActiveScene().name}");
            return loaded;
        }

        // The game's resources (005_Activity/Resources, copied beside this program) go into the player's data folder,
        // where the engine stand-in's Resources.Load reads them: a file that is missing there or older than the shipped
        // one, as the build copies, so that a deployment's edit of the copy in the data folder stays.
        public static void InstallResources()
        {
            var from = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(from)) return;
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(Application.dataPath, "Resources", Path.GetRelativePath(from, file));
                if (File.Exists(to) && File.GetLastWriteTimeUtc(to) >= File.GetLastWriteTimeUtc(file)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to, true);
            }
        }
    }
}

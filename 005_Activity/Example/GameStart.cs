// The host's part: a stand-in for the engine's player loop at launch, not part of the game. It does what the engine
// does when the player starts: the build's resources are put in the player's data folder; each scene the game loads
// creates its scene controller on a placeholder (the engine stand-in's Placeholder: a blank object for each reference
// the scene would have set); the first scene (SceneList.EntryPoint) is loaded, and frames run at the player's rate
// (Awake, OnEnable, Start, Update, coroutines) while the game's own code moves from scene to scene through
// SceneManager. Everything else (singletons, prefabs) is left to the game's code and the engine stand-in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using General.Attributes;
using System.Threading;
using Activity.BallMaze;
using Activity.Cycling.Controllers;
using Activity.Pickleball;
using Activity.Rafting;
using Activity.RockClimbing.Controllers;
using Activity.SlalomEasy;
using Activity.Temple;
using Assessment.FirstTimeAssessment;
using SceneControllers;
using SceneControllers.Startup;
using Test.WalkInputTest;
using UI.ActivitySelection;
using UI.Admin;
using UI.DebugUI;
using UI.Login;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class GameStart
    {
        // The scenes the game loads, each with the scene controller the scene holds (and the login and admin scenes their panel).
        private static readonly (string scene, Type script)[] Scenes =
        {
            (SceneList.EntryPoint, typeof(EntryPoint)),
            (SceneList.StartupScene, typeof(StartupScript)),
            (SceneList.LoginScene, typeof(LoginSceneController)),
            (SceneList.LoginScene, typeof(LoginFlow)),
            (SceneList.LoginScene_SYRIVIO, typeof(LoginSceneController)),
            (SceneList.LoginScene_SYRIVIO, typeof(LoginFlowSyrivio)),
            (SceneList.ActivitySelect, typeof(ActivitySelectController)),
            (SceneList.AdminScene, typeof(AdminActivityController)),
            (SceneList.AdminScene, typeof(AdminController)),
            (SceneList.FirstTimeAssessment, typeof(FirstTimeAssessmentController)),
            (SceneList.DebugSelect, typeof(DebugSelectSceneController)),
            (SceneList.MoveNetPerformanceDebug, typeof(MoveNetDebugSceneController)),
            (SceneList.WalkInputTestScene, typeof(WalkInputTestController)),
            (SceneList.BallMazeScene, typeof(BallMazeActivityController)),
            (SceneList.CyclingScene, typeof(CyclingActivityController)),
            (SceneList.PickleballScene, typeof(PickleballController)),
            (SceneList.RaftingScene, typeof(RaftingActivityController)),
            (SceneList.RockClimbingScene, typeof(RockClimbActivityController)),
            (SceneList.SlalomEasyScene, typeof(SlalomEasyGameControl)),
            (SceneList.TempleScene, typeof(TempleActivityController)),
        };

        // Where the start ends: the login step.
        private static bool AtLogin(string scene) => scene == SceneList.LoginScene || scene == SceneList.LoginScene_SYRIVIO;

        /// <summary>Loads the first scene and runs frames until the login step has run for a second, the game quits,
        /// or maxFrames pass. Returns the scenes loaded, in order.</summary>
        public static List<string> Run(int maxFrames = 600)
        {
            var loaded = new List<string>();
            InstallResources();
            foreach (var scene in Scenes.Select(s => s.scene).Distinct())
                EngineLoop.RegisterScene(scene, () =>
                {
                    // The scene's content is a placeholder: its UI's event system and canvas, an object on the canvas for
                    // each script it holds (first those that its scripts find in the scene, [FindInScene]), and a blank
                    // object for each reference.
                    new GameObject("EventSystem", typeof(EventSystem));
                    var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                    var scripts = Scenes.Where(s => s.scene == scene).Select(s => s.script).ToList();
                    var objects = scripts.SelectMany(FoundInScene).Except(scripts).Concat(scripts).Select(script =>
                    {
                        var go = new GameObject(script.Name);
                        go.SetActive(false);
                        go.transform.SetParent(canvas.transform);
                        Placeholder.Fill(go.AddComponent(script));
                        return go;
                    }).ToList();
                    foreach (var go in objects) go.SetActive(true);
                });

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
                RunFrames(() => Application.QuitRequested || (AtLogin(SceneManager.GetActiveScene().name) && framesAtLogin++ >= 60), maxFrames);
            }
            finally { SceneManager.sceneLoaded -= OnLoaded; }
            Console.WriteLine($"[host] Stopped in scene: {SceneManager.GetActiveScene().name}");
            return loaded;
        }

        /// <summary>Runs frames at the player's rate (60 a second, so that replies from servers come in between them)
        /// until the condition holds or maxFrames pass; true when it holds.</summary>
        public static bool RunFrames(Func<bool> condition, int maxFrames)
        {
            var clock = Stopwatch.StartNew();
            for (var frame = 0; frame < maxFrames; frame++)
            {
                if (condition()) return true;
                EngineLoop.Tick();
                var wait = TimeSpan.FromSeconds((frame + 1) / 60.0) - clock.Elapsed;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            }
            return condition();
        }

        // The scripts that a script finds in its scene: its required [FindInScene] references.
        private static IEnumerable<Type> FoundInScene(Type script)
        {
            for (var type = script; type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (field.GetCustomAttribute<FindInSceneAttribute>() is { Mode: FindInSceneAttributeMode.Required } && typeof(Component).IsAssignableFrom(field.FieldType))
                        yield return field.FieldType;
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

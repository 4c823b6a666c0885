// The build's part for the Exclude From Build examples, not part of the component:
//     dotnet run --project 002_ZenvelinExcludeFromBuild/Example
// It makes a scene holding the examples and two marked objects (one with children), hands the scene to every scene
// callback in callbackOrder as a player build does (a build report given), runs a few frames, and prints what
// remains, with where each object has moved and turned.
using System;
using System.Linq;
using UnityEditor.Build;
using UnityEditor.Build.Reporting;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenvelin.ExcludeFromBuild;
using Zenvelin.ExcludeFromBuild.Examples;

namespace BuildExample
{
    public static class Program
    {
        public const string SceneName = "EFBExample";

        public static void Main()
        {
            Build(new BuildReport());
            EngineLoop.RunFrames(30);
            foreach (var go in SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<Transform>(true)))
                Console.WriteLine($"{go.name}: position {go.localPosition}, turned {go.localEulerAngles.y:0}°");
        }

        /// <summary>Loads the example scene and processes it as a build does (report given) or as the editor's play
        /// mode does (null).</summary>
        public static void Build(BuildReport report)
        {
            EngineLoop.RegisterScene(SceneName, MakeScene);
            SceneManager.LoadScene(SceneName);
            var callbacks = typeof(ExcludeFromBuildComponent).Assembly.GetTypes()
                .Where(t => typeof(IProcessSceneWithReport).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IProcessSceneWithReport)Activator.CreateInstance(t));
            foreach (var callback in callbacks.OrderBy(c => c.callbackOrder))
                callback.OnProcessScene(SceneManager.GetActiveScene(), report);
        }

        private static void MakeScene()
        {
            new GameObject("Main").AddComponent<EFBMain>();
            new GameObject("Rotator").AddComponent<EFBRotator>();
            new GameObject("Translator").AddComponent<EFBTranslator>();
            new GameObject("TranslatorExtended").AddComponent<EFBTranslatorExtended>();
            new GameObject("EditorNote").AddComponent<ExcludeFromBuildComponent>();
            var rig = new GameObject("DebugRig");
            rig.AddComponent<ExcludeFromBuildComponent>();
            new GameObject("DebugCamera").transform.SetParent(rig.transform);
            new GameObject("DebugLight").transform.SetParent(rig.transform);
        }
    }
}

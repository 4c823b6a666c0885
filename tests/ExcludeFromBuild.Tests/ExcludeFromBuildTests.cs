/*
 * Checks that building the example scene drops objects marked for exclusion along with their
 * children. Building with no report keeps all eight objects, as in play mode. With a report only
 * the four examples remain.
 */
using System.Linq;
using UnityEditor.Build.Reporting;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ExcludeFromBuild.Tests
{
    public class ExcludeFromBuildTests
    {
        private static string[] SceneObjects() => SceneManager.GetActiveScene().GetRootGameObjects()
            .SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.name).ToArray();

        [Fact]
        public void A_build_leaves_out_marked_objects_with_their_children_and_play_mode_keeps_them()
        {
            BuildExample.Program.Build(null);
            Assert.Equal(8, SceneObjects().Length); // the four examples, the two marked objects and the one's two children
            EngineLoop.Reset();

            BuildExample.Program.Build(new BuildReport());
            EngineLoop.RunFrames(10);

            Assert.Equal(new[] { "Main", "Rotator", "Translator", "TranslatorExtended" }, SceneObjects());
            // After ten frames the rotator and translator have moved, so their components still
            // run once the marked objects are gone.
            Assert.NotEqual(0f, GameObject.Find("Rotator").transform.localEulerAngles.y);
            Assert.NotEqual(0f, GameObject.Find("Translator").transform.localPosition.y);
        }
    }
}

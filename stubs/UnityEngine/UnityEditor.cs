// Stand-in for the Unity editor's build callbacks (UnityEditor.Build, UnityEditor.Build.Reporting): written from the
// callers in this repository, not the editor itself. No editor runs here: a host that does a build's part hands each
// scene to the callbacks itself, with a BuildReport while a player is built and null in the editor's play mode.
using UnityEngine.SceneManagement;

namespace UnityEditor.Build.Reporting
{
    /// <summary>The report of the player build under way; it carries nothing here.</summary>
    public sealed class BuildReport { }
}

namespace UnityEditor.Build
{
    public interface IOrderedCallback
    {
        int callbackOrder { get; }
    }

    public interface IProcessSceneWithReport : IOrderedCallback
    {
        void OnProcessScene(Scene scene, Reporting.BuildReport report);
    }
}

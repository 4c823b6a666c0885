using UnityEditor.Build;
using UnityEditor.Build.Reporting;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenvelin.ExcludeFromBuild.Editor
{
	/// <summary>
	/// Leaves every object marked with <see cref="ExcludeFromBuildComponent"/>, children included, out of each scene
	/// of a player build. In the editor's play mode (no build report) marked objects stay.
	/// </summary>
	public class ExcludeFromBuildProcessor : IProcessSceneWithReport
	{
		public int callbackOrder => 0;

		public void OnProcessScene(Scene scene, BuildReport report)
		{
			if (report == null) return;

			foreach (var root in scene.GetRootGameObjects())
			{
				foreach (var marker in root.GetComponentsInChildren<ExcludeFromBuildComponent>(true))
				{
					// A marker under a marked parent has already gone with it.
					if (marker != null) Object.DestroyImmediate(marker.gameObject);
				}
			}
		}
	}
}

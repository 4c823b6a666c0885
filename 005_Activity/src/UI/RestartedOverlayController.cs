/*
 * A singleton overlay that, on Show, fades its canvas group in over half a second, waits 1.5
 * seconds through GameTimeHelper, and then fades back out.
 */
using General;
using General.Attributes;
using General.Globals;
using UnityEngine;

namespace UI
{
    [ResourceDetails(PrefabToInstantiate = ResourceList.Prefab.Prefabs_UI_Configuration_RestartedOverlay)]
    [RequireComponent(typeof(CanvasGroupController))]
    public class RestartedOverlayController : Singleton<RestartedOverlayController>
    {
        public void Show()
        {
            GetComponent<CanvasGroupController>().FadeTo(1, 0.5f);
            StartCoroutine(FadeOut());
        }

        System.Collections.IEnumerator FadeOut()
        {
            // The wait starts at Show, so after the 0.5 s fade-in the overlay stays fully visible
            // for about one second.
            yield return GameTimeHelper.Instance.WaitForRealSeconds(1.5f);
            GetComponent<CanvasGroupController>().FadeTo(0f, 0.5f);
        }
    }
}

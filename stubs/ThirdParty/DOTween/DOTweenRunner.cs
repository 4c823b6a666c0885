// Stand-in for DOTween's update component: a hidden object kept across scenes whose Update, run by the
// engine stand-in's frame loop, advances every tween (scaled or unscaled time as each tween is set).
using UnityEngine;

namespace DG.Tweening
{
    internal sealed class DOTweenRunner : MonoBehaviour
    {
        private static DOTweenRunner _instance;

        internal static void Ensure()
        {
            if (_instance != null) return;
            var go = new GameObject("[DOTween]");
            Object.DontDestroyOnLoad(go);
            _instance = go.AddComponent<DOTweenRunner>();
        }

        private void Update()
        {
            DOTween.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }
    }
}

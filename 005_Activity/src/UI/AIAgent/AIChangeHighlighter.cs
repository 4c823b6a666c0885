/*
 * Briefly outlines a UI graphic in a fixed highlight colour, then fades the outline away. The
 * Selectable overload resolves a Graphic and hands it to the Graphic overload, which runs the
 * coroutine on the caller's host MonoBehaviour. The outline is held for HoldSeconds of scaled
 * time, and its alpha then drops to zero over FadeSeconds of unscaled time. At the end, an Outline
 * it added is destroyed, or an existing Outline gets its colour and distance back.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.AIAgent
{
    /// <summary>
    /// Tints a UI element's outline and fades back over ~1.5s.
    /// </summary>
    public static class AIChangeHighlighter
    {
        private static readonly Color HighlightColor = new Color(0.176f, 0.831f, 0.812f, 1.0f);
        private const float HoldSeconds = 0.9f;
        private const float FadeSeconds = 0.6f;
        private const float OutlineDistance = 3f;

        /// <summary>Highlights one graphic.</summary>
        public static void Flash(MonoBehaviour host, Graphic target)
        {
            // StartCoroutine cannot run on an inactive host, so the request is dropped silently
            // instead.
            if (host == null || !host.isActiveAndEnabled || target == null) return;
            host.StartCoroutine(FlashRoutine(target));
        }

        /// <summary>
        /// Highlights a Selectable by its targetGraphic, falling back to its own Graphic.
        /// </summary>
        public static void Flash(MonoBehaviour host, Selectable target)
        {
            if (target == null) return;
            Flash(host, target.targetGraphic != null ? target.targetGraphic : target.GetComponent<Graphic>());
        }

        private static IEnumerator FlashRoutine(Graphic target)
        {
            var outline = target.GetComponent<Outline>();
            // Records ownership: only an Outline created here is destroyed afterwards, and one
            // that already existed is restored.
            var addedOutline = outline == null;
            if (addedOutline) outline = target.gameObject.AddComponent<Outline>();

            // Captured before being overwritten so the finally block can put them back.
            var originalColor = outline.effectColor;
            var originalDistance = outline.effectDistance;
            outline.effectColor = HighlightColor;
            outline.effectDistance = new Vector2(OutlineDistance, OutlineDistance);

            try
            {
                yield return new WaitForSeconds(HoldSeconds);

                var elapsed = 0f;
                // The null check uses Unity's overloaded equality and stops the fade if the
                // outline or its object is destroyed mid-fade.
                while (elapsed < FadeSeconds && outline != null)
                {
                    elapsed += Time.unscaledDeltaTime;
                    var tint = HighlightColor;
                    // For example, elapsed 0.3 gives 0.3 / 0.6 = 0.5 alpha; Lerp clamps, so an
                    // overshoot past 0.6 gives 0.
                    tint.a = Mathf.Lerp(1f, 0f, elapsed / FadeSeconds);
                    outline.effectColor = tint;
                    yield return null;
                }
            }
            finally
            {
                if (outline != null)
                {
                    if (addedOutline) Object.Destroy(outline);
                    else
                    {
                        outline.effectColor = originalColor;
                        outline.effectDistance = originalDistance;
                    }
                }
            }
        }
    }
}

/*
 * Shows one countdown word with a tint and a sound, then animates it in three phases: swell in,
 * settle, and shrink out. When the sequence is done it raises IsFinished, which CountdownManager
 * polls before destroying the item.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Activity
{
    [RequireComponent(typeof (TextMeshProUGUI))]
    public class CountdownItemController : MonoBehaviour
    {
        public bool IsFinished { get; private set; }
        public void Begin(string message, Color color, float time, AudioClip sound)
        {
            var text = this.GetComponent<TextMeshProUGUI>();
            text.text = message;
            text.color = color;
            
            // Needs an AudioSource and an Image on the same object, even though only
            // TextMeshProUGUI is required by the attribute.
            this.GetComponent<AudioSource>().clip = sound;
            // A pitch of 0.5 plays the clip an octave lower and at half speed.
            this.GetComponent<AudioSource>().pitch = 0.5f;
            this.GetComponent<AudioSource>().Play();
            
            // The display phase takes 87.5% of the time and the two transitions split the rest.
            // For example, with time 0.9 the display lasts 0.7875 s and each transition lasts
            // 0.05625 s, which adds back up to 0.9 s.
            float displayTime = time * 0.875f;
            float transitionTime =  ((time-displayTime)/2f);
            
            StartCoroutine(DisplayCountDownItem(displayTime, transitionTime));
        }

        private IEnumerator DisplayCountDownItem(float delayTime, float transitionTime)
        {
            var image = this.GetComponent<Image>();
            var baseScale = this.transform.localScale;
            // Fade In and swell
            this.transform.DOScale(baseScale * 1.75f, transitionTime);
            image.DOFade(1f, transitionTime);
            yield return new WaitForSeconds(transitionTime);
            // Delay
            this.transform.DOScale(baseScale * 1f, delayTime);
            yield return new WaitForSeconds(delayTime);
            // Fade Out and shrink
            this.transform.DOScale(baseScale * 0.9f, transitionTime);
            image.DOFade(0f, transitionTime);
            yield return new WaitForSeconds(transitionTime);
            // Set only after all three waits finish, so CountdownManager can safely destroy the
            // item.
            IsFinished = true;
        }
    }
}

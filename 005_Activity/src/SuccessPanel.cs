/*
 * Plays a success message as one DOTween sequence: a fade in, a frame-by-frame sprite animation,
 * and a fade out. Update drives the sprite frames from elapsed time while the image is enabled.
 * The sequence is killed when the panel is disabled or shown again.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SuccessPanel : MonoBehaviour
{
    [SerializeField] float fps = 10f;
    [SerializeField] private float showHideDuration = 0.3f;
    [SerializeField] private float messageDuration = 2f;    
    [SerializeField] private Sprite[] frames;
    [SerializeField] private Image successGif;

    private float _spriteAnimStartTime;
    private Sequence _showSequence;

    private void OnDisable()
    {
        if (_showSequence != null)
        {
            // Killing the sequence skips its final callback, so the image is hidden here instead.
            _showSequence.Kill();
            _showSequence = null;
        }
        
        successGif.enabled = false;
    }

    public void ShowUI()
    {
        // Calling ShowUI again restarts the whole timeline rather than stacking a second one.
        if (_showSequence != null)
        {
            _showSequence.Kill();
            _showSequence = null;
        }

        successGif.enabled = false;
        
        _showSequence = DOTween.Sequence();
        _showSequence.Insert(0, gameObject.GetComponent<CanvasGroup>().DOFade(1, showHideDuration).SetUpdate(true));
        
        
        // With the defaults the fade-in ends at 0.3 seconds, so the animation starts at that
        // point.
        _showSequence.InsertCallback(showHideDuration, () =>
        {
            successGif.sprite = frames[0];
            _spriteAnimStartTime = Time.time;

            successGif.enabled = true;
        });
        
        
        
        // With the defaults the fade-out runs from 2.3 to 2.6 seconds.
        _showSequence.Insert(messageDuration + showHideDuration, gameObject.GetComponent<CanvasGroup>().DOFade(0, showHideDuration).SetUpdate(true));
        
        // This runs after the last fade ends and clears the reference so the next show starts
        // fresh.
        _showSequence.AppendCallback(() => { successGif.enabled = false; _showSequence = null; });
    }

    private void Update()
    {
        if (successGif.enabled)
        {
            // At 10 fps, 0.25 seconds after the start the index is floor(2.5), which is 2.
            var currentFrame = Mathf.FloorToInt(((Time.time - _spriteAnimStartTime) * fps));
            // Once the elapsed time passes the last frame, the clamp holds that frame until the
            // image is hidden.
            currentFrame = Mathf.Clamp(currentFrame, 0, frames.Length - 1);
            successGif.sprite = frames[currentFrame];
        }
    }
    
    public void SetText(string text)
    {
        GetComponentInChildren<TextMeshProUGUI>().text = text;
    }


    private void CloseUI()
    {
        gameObject.GetComponent<CanvasGroup>().DOFade(0, 1).SetUpdate(true);
    }
}

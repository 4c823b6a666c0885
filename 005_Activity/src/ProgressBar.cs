/*
 * Base progress bar storing the last immediately set value; its timed overload does nothing, not
 * even updating Progress.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
    public float Progress { get; private set; }
    
    public virtual void SetProgress(float progress)
    {
        Progress = progress;
    }

    public virtual void SetProgress(float progress, float duration)
    {
        
    }
}

/*
 * Shows or hides a blocker by toggling its GameObject, and sets its text, even while it is hidden.
 */
using TMPro;
using UnityEngine;

public class LoadingBlocker : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _loadingText;

    public void SetLoadingText(string text)
    {
        _loadingText.text = text;
    }
    
    public void Show(bool visible)
    {
        gameObject.SetActive(visible);
    }
}

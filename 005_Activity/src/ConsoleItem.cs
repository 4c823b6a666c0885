/*
 * Shows one line of text in a TextMeshPro UI label.
 */
using TMPro;
using UnityEngine;

public class ConsoleItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _text;

    public void SetText(string text)
    {
        _text.text = text;
    }
}

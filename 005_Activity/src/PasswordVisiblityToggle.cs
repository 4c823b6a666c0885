/*
 * Switches a TMP input field between plain and masked text as a child toggle changes: on shows the
 * text and off masks it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PasswordVisiblityToggle : MonoBehaviour
{
    [SerializeField] private TMP_InputField _passwordField;

    /// <summary>
    /// This searches the children on every read, so each use pays for the lookup.
    /// </summary>
    public Toggle Toggle => GetComponentInChildren<Toggle>();

    private void Awake()
    {
        Toggle.onValueChanged.AddListener(ToggleValueChanged);
    }

    private void ToggleValueChanged(bool show)
    {
        if (show) SetContentType(TMP_InputField.ContentType.Standard);
        else SetContentType(TMP_InputField.ContentType.Password);
    }

    public void SetContentType(TMP_InputField.ContentType contentType)
    {
        _passwordField.contentType = contentType;
        // Forces the label to redraw so the new content type shows at once.
        _passwordField.ForceLabelUpdate();
    }
}

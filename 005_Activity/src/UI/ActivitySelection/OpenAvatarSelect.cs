/*
 * Opens the assigned avatar selection menu when its button is clicked, with the listener added
 * once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using General;
using General.Avatars;

namespace UI.ActivitySelection
{
    public class OpenAvatarSelect : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private AvatarSelectMenu _selectMenu;
        private void Awake()
        {
            _button.onClick.AddListener(OpenAvatarSelectMenu);
        }

        private void OpenAvatarSelectMenu()
        {
            _selectMenu.Open();
        }
    }
}

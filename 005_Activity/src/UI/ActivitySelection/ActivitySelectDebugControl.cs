/*
 * Debug shortcut that loads the ScubaTopDown scene on any frame where the S key is pressed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI.ActivitySelection
{
    public class ActivitySelectDebugControl : MonoBehaviour
    {
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.S))
            {
                SceneManager.LoadScene("ScubaTopDown");
            }
        }        
    }    
}

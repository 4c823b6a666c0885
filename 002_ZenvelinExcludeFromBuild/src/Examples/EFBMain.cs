/*
 * Caps the application's frame rate at 60 once, when the object wakes.
 */
using UnityEngine;

namespace Zenvelin.ExcludeFromBuild.Examples
{
    public class EFBMain : MonoBehaviour
    {
        void Awake()
        {
            Application.targetFrameRate = 60;
        }
    }
}

/*
 * Holds the serializable subtitle records that VideoManager parses from JSON, each pairing a
 * whole-second key with a line. Also holds a pointer-exit handler that asks the VideoManager to
 * slide its nav bar out, hiding it, once the pointer has fully left this object; outside full
 * screen that call does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Agenda.SimpleVideoPlayer
{

    [Serializable]
    public class Subtitle
    {
        public int key;
        public string line;
    }

    [Serializable]
    public class SubtitleArray
    {
        public Subtitle[] lines;
    }

    public class CustomOnPointerExit : MonoBehaviour, IPointerExitHandler
    {
        [SerializeField] private VideoManager videoManager;

        public void OnPointerExit(PointerEventData eventData)
        {
            //OnPointerExit trigger due to blocked raycasts by 
            //another object preventing of triggering intended
            //SlideNavBarOut
            if (!eventData.fullyExited)
            {
                return;
            }
            if (videoManager == null)
            {
                return;
            }
            videoManager.SlideNavBarOut(false);
        }
    }
}

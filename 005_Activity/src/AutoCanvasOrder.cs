using UnityEngine;

// This script is used on organizational objects in the scene
public class AutoCanvasOrder : MonoBehaviour
{
    /// <summary>
    /// Sorting order follows sibling order among children that have a Canvas, so children without
    /// one leave no gaps in the numbering.
    /// </summary>
    void Awake()
    {
        // Lists canvases in order of GameObjects under this object
        int sortingOrder = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Canvas foundCanvas = transform.GetChild(i).GetComponent<Canvas>();

            if (foundCanvas != null)
            {
                foundCanvas.sortingOrder = sortingOrder;
                sortingOrder++;
            }
        }
    }
}

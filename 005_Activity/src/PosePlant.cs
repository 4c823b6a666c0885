/*
 * Holds the pose name sent to the coach animator as a trigger.
 */
using UnityEngine;

public class PosePlant : MonoBehaviour
{
    public string PoseString = "Superman";
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}

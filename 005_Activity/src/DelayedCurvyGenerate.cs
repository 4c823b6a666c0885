/*
 * Turns on the CurvyGenerator on this object when the scene starts.
 */
using UnityEngine;
using FluffyUnderware.Curvy.Generator;

public class DelayedCurvyGenerate : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
        GetComponent<CurvyGenerator>().enabled = true;
    }
}

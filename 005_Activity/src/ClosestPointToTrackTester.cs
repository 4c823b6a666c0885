/*
 * Editor debug aid that draws a red line each frame from a reference transform to its nearest
 * point on a Cinemachine path.
 */
using UnityEngine;
using Cinemachine;

[ExecuteInEditMode]
public class ClosestPointToTrackTester : MonoBehaviour {

    public CinemachinePath path;
    public Transform refTrans;
    public int stepsPerSegment = 10;

    // Update is called once per frame
    void Update () {
        if(path != null && refTrans != null)
        {
            // A negative search radius searches the whole path.
            float pivotPoint = path.FindClosestPoint(refTrans.position,0,-1, stepsPerSegment);
            Vector3 pointOnPath = path.EvaluatePosition(pivotPoint);

            Debug.DrawLine(refTrans.position, pointOnPath, Color.red);
        }
    }

}

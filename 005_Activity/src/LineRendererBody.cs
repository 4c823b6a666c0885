/*
 * Draws the player's tracked limbs as line segments and scores how closely each limb's direction
 * matches a reference pose built from scene transforms. Each frame, every entry in Limbs takes its
 * direction from the input skeleton and its length from its reference transforms. It starts where
 * an earlier segment for its top body part ended, recorded in LimbFinalPos, so the list order
 * decides how limbs chain together. Each segment's alignment score colours its line and feeds an
 * average, TotalPoseConfidence. Changes in that average raise the pose aligned and pose broken
 * events, while each limb raises LimbAlignedEvent once per snap.
 */
using General;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using Malee.List;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// One limb to match: TopLimb and BottomLimb give the player's tracked direction, and ReferenceTop
/// and ReferenceBottom give the target segment's start, direction and length.
/// </summary>
[Serializable]
public class LimbControl
{
    public Transform ReferenceTop;
    public Transform ReferenceBottom;

    public BodyPart TopLimb;
    public BodyPart BottomLimb;

    [HideInInspector] public LineRenderer LimbLine;

    /// <summary>
    /// A locked limb is drawn as the exact reference vector from its start point, scores 1, and is
    /// left out of the confidence average.
    /// </summary>
    public bool Locked;
    /// <summary>
    /// Set on the frame the limb first snaps and cleared once its score falls to the threshold or
    /// below, so LimbAlignedEvent fires only once per snap.
    /// </summary>
    internal bool Aligned;
}

[Serializable]
public class ReorderableLimbArray : ReorderableArray<LimbControl> { }

public class LineRendererBody : ValvotixMonoBehaviour
{
    //INSPECTOR VARIABLES
    public Transform RigParent;
    public LineRenderer LimbLinePrefab;
    public Gradient PoseAlignmentGradient;

    [Header("Pose Detection Settings")]
    [Range(0f, 1f)] public float PoseSnapThreshold = .85f;
    public float Smoothing = 5f;

    [Header("Limb Info")]
    [Reorderable]
    public ReorderableLimbArray Limbs;

    [Header("Mono Limbs")]
    public Transform ShoulderCenterRef;
    public Transform ShoulderLeftRef;
    public Transform ShoulderRightRef;

    [Header("Body Lines")]
    public LineRenderer ShoulderLine;

    //CODE VARIABLES
    private Vector2 ShoulderLeftPrevious = Vector2.zero;
    private Vector2 ShoulderRightPrevious = Vector2.zero;

    public Dictionary<BodyPart, LimbControl> LimbDic = new Dictionary<BodyPart, LimbControl>();
    /// <summary>
    /// Last drawn endpoints keyed by body part, kept across limbs and frames. A limb whose TopLimb
    /// was written by an earlier entry this frame starts there; otherwise it starts from last
    /// frame's value or from ReferenceTop.
    /// </summary>
    public Dictionary<BodyPart, Vector2> LimbFinalPos = new Dictionary<BodyPart, Vector2>();

    /// <summary>
    /// Starting each event with an empty delegate lets Update call Invoke without checking for
    /// null.
    /// </summary>
    public Action PoseAlignmentBrokenEvent = delegate { };
    public Action PoseAlignedEvent = delegate { };

    public Action<Vector2, Vector2, BodyPart> LimbAlignedEvent = delegate { };

    protected override void Awake()
    {
        base.Awake();

        // Creates one line per limb under this object with zeroed local position, unit scale and
        // identity rotation, so points set through SetPosition follow this object's placement.
        foreach (LimbControl control in Limbs)
        {
            control.LimbLine = Instantiate(LimbLinePrefab);
            Debug.Log("Creating limb for: " + control.TopLimb.ToString() + " line: " + control.LimbLine, control.LimbLine);
            control.LimbLine.transform.SetParent(this.transform);
            control.LimbLine.transform.localPosition = Vector3.zero;
            control.LimbLine.transform.localScale = Vector3.one;
            control.LimbLine.transform.rotation = Quaternion.identity;
        }
    }

    private void UpdateLimbPositionDictionary(BodyPart part, Vector2 newPos)
    {
        if (LimbFinalPos.ContainsKey(part))
        {
            LimbFinalPos[part] = newPos;
        }
        else
        {
            LimbFinalPos.Add(part, newPos);
        }
    }

    void Update()
    {
        if (General.Globals.Singleton<InputManager>.Instance.Sensor.IsConnected)
        {
            int count = 0;
            float totalConfidence = 0;

            foreach (LimbControl control in Limbs)
            {
                //START POSITION DATA
                Vector2 Start = General.Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(control.TopLimb);

                Vector2 limbVector = ((General.Globals.Singleton<InputManager>.Instance.Skeleton.GetPosition(control.BottomLimb) - Start));
                Vector2 normilized = limbVector.normalized;

                Vector2 UpperReferenceTopPos = control.ReferenceTop.position;
                Vector2 BottomReferenceTopPos = control.ReferenceBottom.position;

                Vector2 UpperReferenceMagin = BottomReferenceTopPos - UpperReferenceTopPos;
                // The player's direction at the reference length: a tracked vector of (3,4)
                // normalizes to (0.6,0.8), and a reference length of 2 gives (1.2,1.6).
                Vector2 augmentMagnitude = normilized * UpperReferenceMagin.magnitude;

                Vector2 EndPoint = UpperReferenceTopPos;

                //END POSITION DATA
                if (LimbFinalPos.ContainsKey(control.TopLimb))
                {
                    // Chains this segment onto wherever the last segment ending at this body part
                    // was drawn.
                    EndPoint = LimbFinalPos[control.TopLimb];
                }
                Vector2 Finish = BottomReferenceTopPos;

                float dotProduct = 1;
                if (!control.Locked)
                {
                    Finish = EndPoint + augmentMagnitude;

                    // For example, a tracked direction of (0.6,0.8) against a reference direction
                    // of (0,1) gives 0.8, which is below 0.85, so the limb stays unsnapped. A
                    // negative dot, meaning a limb pointing away from the reference, clamps to 0.
                    dotProduct = Mathf.Clamp(Vector2.Dot(normilized, UpperReferenceMagin.normalized), 0f, 1f);

                    if (dotProduct > PoseSnapThreshold)
                    {
                        dotProduct = 1;
                        // Snapping replaces both ends with the reference points, not just the
                        // direction, so a snapped limb sits exactly on its reference segment.
                        EndPoint = UpperReferenceTopPos;
                        Finish = BottomReferenceTopPos;

                        if (!control.Aligned)
                        {
                            LimbAlignedEvent.Invoke(EndPoint, Finish, control.TopLimb);
                            control.Aligned = true;
                        }
                    }
                    else
                    {
                        control.Aligned = false;
                    }
                }
                else
                {
                    Finish = EndPoint + UpperReferenceMagin;
                }

                Debug.Log(control.TopLimb.ToString() + " " + EndPoint.ToString() + " Line: " + control.LimbLine);
                control.LimbLine.SetPosition(0, EndPoint);
                control.LimbLine.SetPosition(1, Finish);

                //keep track of previous positions for alignment tracking
                UpdateLimbPositionDictionary(control.TopLimb, EndPoint);
                // Records the segment's end under BottomLimb so that any later entry starting at
                // that body part continues from here.
                UpdateLimbPositionDictionary(control.BottomLimb, Finish);

                Color prevColor = control.LimbLine.startColor;

                Color gradientWithAlpha = PoseAlignmentGradient.Evaluate(dotProduct);
                // Only the colour follows the gradient; the line keeps its existing alpha.
                gradientWithAlpha.a = prevColor.a;

                control.LimbLine.startColor = gradientWithAlpha;
                control.LimbLine.endColor = gradientWithAlpha;

                if (!control.Locked)
                {
                    count++;
                    totalConfidence += dotProduct;
                }
            }

            // With every limb locked, count stays 0 and TotalPoseConfidence keeps its previous
            // value instead of being divided by zero.
            if (count > 0)
            {
                Debug.Log("Total Limb " + totalConfidence);
                TotalPoseConfidence = totalConfidence / count;
            }

            // Snapped and locked limbs score exactly 1, so the average equals 1 only when every
            // unlocked limb scores 1. Broken fires when the average drops from exactly 1; aligned
            // fires when it rises to 1 from below. For example, unlocked scores of 1, 1 and 0.7
            // average to 0.9.
            if (TotalPoseConfidence < lastTotalConfidence && lastTotalConfidence == 1)
            {
                if (PoseIsAligned)
                {
                    this.PoseAlignmentBrokenEvent.Invoke();
                }
                PoseIsAligned = false;
            }
            else if (TotalPoseConfidence >= 1 && lastTotalConfidence < 1)
            {
                if (PoseIsAligned == false)
                {
                    this.PoseAlignedEvent.Invoke();
                }
                PoseIsAligned = true;
            }
            lastTotalConfidence = TotalPoseConfidence;
        }
    }

    /// <summary>
    /// The mean alignment score of the unlocked limbs, from 0 to 1, updated only while the sensor
    /// is connected.
    /// </summary>
    public float TotalPoseConfidence;
    public bool PoseIsAligned;
    float lastTotalConfidence;
}

/*
 * Draws one input skeleton four times per frame into four panels: once raw and once through each
 * of three smoothing filters, so their outputs sit side by side. Awake builds a single
 * PoseSkeleton over the input manager's joint feeder, binds all three filter objects to it, and
 * gives each panel its own line skin over that same skeleton. Update then swaps Skeleton.Filtering
 * before each Render, so each skin must be rendered right after its filter is assigned and before
 * the next one is set.
 */
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;

public class FilterDemoController : MonoBehaviour
{
    //INSPECTOR ITEMS
    public LineRenderer LimbLinePrefab;
    public RectTransform RawPanel;
    public RectTransform LerpFilterPanel;
    public RectTransform KalmanFilterPanel;
    public RectTransform DoubleExponentialPanel;

    //CODE ITEMS
    PoseSkeleton Skeleton;
    /// <summary>
    /// The three filters all wrap the same Skeleton instance, and only the one currently assigned
    /// to Skeleton.Filtering is active.
    /// </summary>
    KalmanSkeletonFiltering KalmanFiltering;
    LerpSkeletonFiltering LerpFiltering;
    DoubleExpSkeletonFiltering DoubleExpFiltering;

    SkeletonLineSkin RawSkin;
    SkeletonLineSkin LerpSkin;
    SkeletonLineSkin KalmanSkin;
    SkeletonLineSkin DoubleExponentialSkin;

    void Awake()
    {
        //Create our skeleton with our filters
        Skeleton = new PoseSkeleton(General.Globals.Singleton<InputManager>.Instance.SkeletonJointFeeder);
        LerpFiltering = new LerpSkeletonFiltering(Skeleton);
        KalmanFiltering = new KalmanSkeletonFiltering(Skeleton, .001f, .01f);
        DoubleExpFiltering = new DoubleExpSkeletonFiltering(Skeleton, 2f, .25f, .25f, .03f, .05f);

        //Create our skins
        RawSkin = new SkeletonLineSkin(Skeleton, LimbLinePrefab, RawPanel);
        LerpSkin = new SkeletonLineSkin(Skeleton, LimbLinePrefab, LerpFilterPanel);
        KalmanSkin = new SkeletonLineSkin(Skeleton, LimbLinePrefab, KalmanFilterPanel);
        DoubleExponentialSkin = new SkeletonLineSkin(Skeleton, LimbLinePrefab, DoubleExponentialPanel);
    }

    void Update()
    {
        // While the sensor is disconnected, none of the four skins is rendered that frame.
        if (!General.Globals.Singleton<InputManager>.Instance.Sensor.IsConnected) { return; }

        //Render Raw
        Skeleton.Filtering = null;
        RawSkin.Render();

        //Render Lerp
        Skeleton.Filtering = LerpFiltering;
        LerpSkin.Render();

        //Render Kalman
        Skeleton.Filtering = KalmanFiltering;
        KalmanSkin.Render();

        //Render Double Exp Filtering
        Skeleton.Filtering = DoubleExpFiltering;
        // Only this filter is stepped explicitly here, and that happens before its skin renders.
        DoubleExpFiltering.FilterSkeleton();
        DoubleExponentialSkin.Render();
    }
}

/*
 * Builds the input pipeline once, in Awake: it picks one sensor (the spoof sensor, the browser
 * sensor, or MoveNet), adds it to this object as a component, and creates the joint data feeder
 * that goes with it. It then builds a raw skeleton and a Kalman-filtered skeleton, both on that
 * same feeder, plus tracking improvements driven by the raw skeleton. The browser path is taken
 * only on Windows when the MoveNet flag is off. Keyboard and mouse polling runs separately through
 * StandardInput, which is ticked every frame from Update.
 */
using General;
using General.Utilities;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;

using UI.BrowserSensorUI;
using UI.iPadSensorUI;

using UnityEngine;
using UnityEngine.UI;
using Globals = General.Globals;

namespace InputValvotix
{
    /// <summary>
    /// This class handles the input of a sensor, abstracting it using a skeleton-like structure.
    /// </summary>
    public class InputManager : Globals.Singleton<InputManager>
    {
        /// <summary>
        /// Never assigned after declaration, so it keeps its default unless the declaration
        /// changes; when set, it takes priority over both real sensor paths.
        /// </summary>
        private readonly bool _useSpoofSensor;
        private readonly bool _useTensorflowMoveNetOnWindows = true;

        public MoveNet.Sensor Sensor { get; private set; }
        
        public BrowserSensorManager BrowserSensorManager { get; private set; }

        public StandardInput StandardInput { get; private set; }

        public Skeleton.SkeletonJointDataFeeder SkeletonJointFeeder { get; private set; }

        /// <summary>
        /// The skeleton that is used for tracking
        /// </summary>
        public PoseSkeleton Skeleton { get; private set; }

        /// <summary>
        /// A clone of the Skeleton object, but filtered using Kalman predictive filtering
        /// </summary>
        public PoseSkeleton SkeletonFiltered { get; private set; }

        public TrackingImprovements TrackingImprovements { get; private set; }


        protected override void Awake()
        {
            base.Awake();

            StandardInput = new StandardInput();

            // Both parts must hold: with the flag at its declared value of true, this is false on
            // every platform and the MoveNet branch runs.
            var useBrowserSensor = General.Utilities.Platform.IsWindows && !_useTensorflowMoveNetOnWindows;

            if (_useSpoofSensor)
            {
                Sensor = gameObject.AddComponent<SpoofSensor>();
                SkeletonJointFeeder = new EmptyJointDataFeeder();
                
                // The spoof path gets a feeder that supplies no joint data, but SetupSkeleton
                // still runs so the skeleton properties are never null.
                SetupSkeleton();
            }
            else if (useBrowserSensor)
            {
                Sensor = gameObject.AddComponent<BrowserSensor>();

                SetupBrowserSkeletonSystem();
                // The skeleton system is built before the manager prefab is created, so Skeleton
                // and the feeder already exist when the manager is instantiated.
                InitBrowserSensorManager();
            }
            else
            {
                //  MoveNet Sensor
                var moveNetSensor = gameObject.AddComponent<MoveNetSensor>();
                Sensor = moveNetSensor;
                SetupMoveNetSkeletonSystem();

                //  Setup UI Related to TfLite functionality
                var prompt = Instantiate(ResourceList.Load<CameraPermissionPrompt>(ResourceList.Prefab.Prefabs_UI_MoveNetSensor_CameraPermissionPrompt), transform);
                // The permission prompt is bound to the concrete MoveNet sensor, not the abstract
                // Sensor property, and is parented under this object together with the error
                // panel.
                prompt.Initialize(moveNetSensor);
                
                Instantiate(ResourceList.Load<Object>(ResourceList.Prefab.Prefabs_UI_MoveNetSensor_MoveNetErrorPanel), transform);
            }
        }

        private void Update()
        {
            // StandardInput is not a component, so it only polls when this Update forwards the
            // call.
            StandardInput.Update();
        }


        /// <summary>
        /// Sets up the skeletons and the prediction system.
        /// </summary>
        private void SetupSkeleton()
        {
            // Precondition: a feeder must be assigned first, which is why both
            // Setup*SkeletonSystem methods set SkeletonJointFeeder before calling in here.
            if (SkeletonJointFeeder == null)
            {
                throw new System.Exception("Must set SkeletonJointFeeder before calling SetupSkeleton");
            }

            Skeleton = new PoseSkeleton(SkeletonJointFeeder);
            // Both skeletons read from the same feeder instance; only the second gets a filter, so
            // they differ only in the smoothing applied.
            SkeletonFiltered = new PoseSkeleton(SkeletonJointFeeder);
            SkeletonFiltered.Filtering = new KalmanSkeletonFiltering(SkeletonFiltered, 1e-3f, 1e-2f);
            TrackingImprovements = new TrackingImprovements(Skeleton);
        }

        private void SetupMoveNetSkeletonSystem()
        {
            SkeletonJointFeeder = new MoveNetJointDataFeeder();
            SetupSkeleton();
        }

        private void SetupBrowserSkeletonSystem()
        {
            SkeletonJointFeeder = new BrowserSensorJointDataFeeder();
            SetupSkeleton();
        }

        private void InitBrowserSensorManager()
        {
            // An existing manager is kept only while the sensor is healthy; a manager left over
            // from an errored sensor is destroyed and cleared so the null check below creates a
            // fresh one.
            if ((BrowserSensorManager != null) && Sensor.IsActiveOrErrored)
            {
                if (Sensor.IsErrored)
                {
                    Debug.Log("Destroying BrowserSensorManager due to MoveNet Error! ");
                    Destroy(BrowserSensorManager.gameObject);
                    BrowserSensorManager = null;
                }
                else
                {
                    Debug.Log("MoveNet Already Enabled, continuing");
                }
            }

            // Reached with null both on first use and after the errored case above, so at most one
            // manager exists at a time.
            if (BrowserSensorManager == null)
            {
                Debug.Log("Creating BrowserSensorManager");

                var prefab = ResourceList.Load<BrowserSensorManager>(ResourceList.Prefab.Prefabs_UI_BrowserSensor_BrowserSensorManager);
                BrowserSensorManager = Instantiate(prefab, transform);
            }
        }
    }
}

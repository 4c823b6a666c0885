/*
 * Prototype scene controller that, after the base Start, creates the skeleton overlay helper's
 * video feed under the RGB feed mask's transform, placing it under that UI Mask.
 */
using SceneControllers;
using UI.SkeletonDisplay;
using UnityEngine;
using UnityEngine.UI;

namespace Test.BallMazeInputPrototype
{
    public class BallMazeInputPrototypeSceneController : MonoBehaviourSceneController
    {
        [SerializeField]
        private SkeletonOverlayPosHelperOwner _posHelperOwner;
        
        [SerializeField]
        private Mask _rgbFeedMask;

        protected override void Start()
        {
            base.Start();
            
            _posHelperOwner.InstantiateVideoFeed(_rgbFeedMask.transform);
        }
    }
}

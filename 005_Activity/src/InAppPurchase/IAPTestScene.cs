/*
 * Empty scene controller subclass that adds nothing to MonoBehaviourSceneController.
 */
using SceneControllers;

namespace InAppPurchase
{
    public class IAPTestScene : MonoBehaviourSceneController
    {
    }
}

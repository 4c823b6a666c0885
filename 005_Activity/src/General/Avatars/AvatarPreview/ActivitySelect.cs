/*
 * Button handlers that forward a chosen activity to AvatarPreview. Each handler passes one
 * ModuleType, which switches the preview to that module's avatar manager.
 */
using General.Configuration;
using UnityEngine;

namespace General.Avatars.AvatarPreview
{
    public class ActivitySelect : MonoBehaviour
    {
        [SerializeField] private AvatarPreview _avatarPreview;

        public void OnSelectCycling()
        {
            _avatarPreview.SetActivity(ModuleType.Cycling);
        }

        public void OnSelectRockClimbing()
        {
            _avatarPreview.SetActivity(ModuleType.RockClimb);
        }

        public void OnSelectSlalom()
        {
            _avatarPreview.SetActivity(ModuleType.Slalom);
        }

        public void OnSelectBallMaze()
        {
            _avatarPreview.SetActivity(ModuleType.BallMaze);
        }
    }
}

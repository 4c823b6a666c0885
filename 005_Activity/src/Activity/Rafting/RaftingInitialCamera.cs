/*
 * Before enabling the initial camera, shifts it by the player mover's position, so its scene
 * position acts as an offset from the player.
 */
using Activity.General;
using General.Attributes;

namespace Activity.Rafting
{
    public class RaftingInitialCamera : InitialCameraStandard
    {
        [FindInScene]
        private PlayerMover _player = null!;
        
        protected override void SetInitialCameraActive(bool active)
        {
            if (active)
            {
                transform.position += _player.transform.position;
            }

            base.SetInitialCameraActive(active);
        }
    }
}

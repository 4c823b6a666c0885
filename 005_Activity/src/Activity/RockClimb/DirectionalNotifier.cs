using General;
using General.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.RockClimb
{
    /// <summary>
    /// Screen indicator showing player which direction they should go to
    /// go towards intended ledge
    /// </summary>
    public class DirectionalNotifier : ValvotixMonoBehaviour
    {
        [FindInScene] private RockClimberController _rockClimber;
        [SerializeField] private Image _arrow;
        [SerializeField] private Gradient _notificationColorGradient;

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// The arrow sits on the ledge 1.5 units to the side of the climber, in the sign of
        /// direction, and is raised 1 unit along the ledge's up. A direction of 0 counts as
        /// positive because Mathf.Sign(0) returns 1.
        /// </summary>
        public void Notify(Ledge ledge, float direction, float strength)
        {
            if (!_arrow.gameObject.activeSelf)
            {
                _arrow.gameObject.SetActive(true);
            }
            _arrow.transform.position = ledge.GetClosestPoint(_rockClimber.Position + 
                                                              (ledge.transform.right * 1.5f * Mathf.Sign(direction))) + 
                                        ledge.transform.up * 1f;
            // Moving the arrow one unit toward the camera (negative Z) keeps it drawn in front of
            // the ledge.
            _arrow.transform.position += Vector3.back;

            float ledgeAngle = ledge.GetAngle();
            
            // Align the arrow with the ledge's angle
            _arrow.transform.rotation = Quaternion.Euler(0, 0, ledgeAngle);

            // Flip the arrow's parent horizontally so the arrow points in the given direction
            Vector3 parentScale = _arrow.transform.parent.localScale;
            // Only the sign of the parent's X scale changes, so its magnitude is preserved.
            parentScale.x = Mathf.Sign(direction) * Mathf.Abs(parentScale.x);
            _arrow.transform.parent.localScale = parentScale;

            // Strength is clamped to 0..1 before the gradient is sampled, so 0 gives the gradient
            // start and 1 its end.
            Color color = _notificationColorGradient.Evaluate(Mathf.Clamp(strength, 0, 1));
            // Make color's alpha carry over to color's transparency script so it doesn't overwrite it
            color.a = _arrow.color.a;
            _arrow.color = color;
        }

        public void Close()
        {
            if (_arrow.gameObject.activeSelf)
            {
                _arrow.gameObject.SetActive(false);
            }
        }
    }
}

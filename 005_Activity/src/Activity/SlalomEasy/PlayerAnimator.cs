using Activity.SlalomNew;
using UnityEngine;

namespace Activity.SlalomEasy
{
	public class PlayerAnimator : MonoBehaviour
	{
		[SerializeField]
		private global::General.Avatars.PlayerAvatarManager _playerAvatar;

		[SerializeField]
		private AnimationCurve _leanCurve;

		private const string AnimatorTurnKey = "Turn";
		private const string AnimatorSquatKey = "Squat";

		private float _lateralAnimationPercentage;
		private float _lateralAnimationVelocity;

		private float _squatAnimationPercentage;
		private float _squatAnimationVelocity;

		private float _prevXPos = 0f;

		// Dampen the animation so the avatar doesn't look so extreme
		private const float AnimationDampen = 0.75f;

		/* Updates the avatar's animation to lean with the player */
		public void UpdateAnimation(float localXPos, float squatValue)
		{
			// This is lateral speed in units per second, and it is 0 on paused frames to avoid
			// dividing by zero.
			float speedFactor = Time.deltaTime > 0 ? ((localXPos - _prevXPos) / Time.deltaTime) : 0;

			// Since we're looking at the delta, scale separately for the side and turning animations
			float desiredLateralAnimationPercentage = speedFactor * 1/7.5f;
			
			// Damping over 0.1 seconds smooths out per-frame jitter in the tracked position.
			_lateralAnimationPercentage = Mathf.SmoothDamp(
				_lateralAnimationPercentage,
				desiredLateralAnimationPercentage,
				ref _lateralAnimationVelocity,
				0.1f
			);

			_lateralAnimationPercentage = Mathf.Clamp(_lateralAnimationPercentage, -1f, 1f);
			
			float animationMultiplier = _leanCurve.Evaluate(Mathf.Abs(_lateralAnimationPercentage));
			// The curve is evaluated on the magnitude, so the sign is restored here to lean the
			// right way.
			if (_lateralAnimationPercentage < 0)
				animationMultiplier *= -1;
			
			_playerAvatar.AvatarAnimator.SetFloat(AnimatorTurnKey, animationMultiplier * AnimationDampen);

			_prevXPos = localXPos;

			// Apply same logic to squat animation
			_squatAnimationPercentage = Mathf.SmoothDamp(
				_squatAnimationPercentage,
				squatValue,
				ref _squatAnimationVelocity,
				0.1f
			);

			_squatAnimationPercentage = Mathf.Clamp(_squatAnimationPercentage, -1f, 1f);

			_playerAvatar.AvatarAnimator.SetFloat(AnimatorSquatKey, _squatAnimationPercentage * AnimationDampen);
		}
	}
}

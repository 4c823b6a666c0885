/*
 * A boulder that rolls at a fixed horizontal velocity for a set lifetime. Prepare gives it a
 * direction, speed, size and lifetime and grows it in from zero scale. Each physics step then
 * re-imposes the horizontal velocity, while gravity keeps the vertical part. It breaks apart with
 * sound and particles when it hits checkpoints, doors, other bouncy objects or kill planes, and it
 * freezes when the activity finishes. As a BouncyObstacle, it bounces the ball away.
 */
using DG.Tweening;
using General.Attributes;
using UnityEngine;

namespace Activity.BallMaze
{
	[RequireComponent(typeof(Rigidbody))]
	public class RollingObstacle : BouncyObstacle
	{
		[FindInScene] private BallMazeActivityController _activityController;
		
		[GetComponent] private Rigidbody _myRigidBody;
		[SerializeField] private bool _randomizeStartRotation = true;

		private Vector3 _fixedVelocity;
		/// <summary>
		/// Grow-in time in seconds.
		/// </summary>
		private const float ScaleSpeed = 1f / 1f;
		/// <summary>
		/// Prepare must run right after spawning; if the lifetime is still zero, the first Update
		/// destroys the boulder.
		/// </summary>
		private float _lifeTime;

		private AudioSource _audioSource;
		[SerializeField] float _boulderSoundsVolume = 1f;
		[SerializeField] private AudioClip[] _boulderImpactSounds;
		[SerializeField] private AudioClip _rollingSound;
		[SerializeField] private AudioClip _destroySound;
		[SerializeField] private float _masterVolume = 1f;
		[SerializeField] private ParticleSystem _onDestroyParticles;
		
		
		
		private bool _frozen;

		protected override void Awake()
		{
			base.Awake();
			_audioSource = GetComponent<AudioSource>();
		}

		public void Prepare(Vector3 direction, float speed, float size, float lifeTime)
		{
			// Direction (3, 2, 4) at speed 10 flattens to (3, 0, 4) and becomes (6, 0, 8).
			_fixedVelocity = direction;
			_fixedVelocity.y = 0;
			_fixedVelocity = _fixedVelocity.normalized * speed;
			_lifeTime = lifeTime;
			if (_randomizeStartRotation)
			{
				transform.localEulerAngles = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
			}

			transform.localScale = Vector3.zero;
			// DOTween scales all axes from 0 to size over one second.
			transform.DOScale(size, ScaleSpeed).SetEase(Ease.InOutSine);
		}

		private void Update()
		{
			_lifeTime -= Time.deltaTime;
			if (_lifeTime <= 0f)
			{
				Destroy(gameObject);
			}
		}

		private void FixedUpdate()
		{
			// Freezes only once, on the first step after the activity finishes.
			if (_activityController != null && _activityController.Finished && !_frozen)
			{
				Freeze();
			}
			
			if (_frozen)
			{
				return;
			}
			
			var velocity = _fixedVelocity;
			// The vertical velocity is kept so the boulder can still fall and land. The horizontal
			// part is forced on every step, so hits never deflect it.
			velocity.y = _myRigidBody.linearVelocity.y;
			_myRigidBody.linearVelocity = velocity;
		}

		private void Freeze()
		{
			_frozen = true;
			// Being kinematic stops all movement, and _frozen makes later collisions be ignored.
			_myRigidBody.isKinematic = true;
			if (_audioSource != null)
			{
				_audioSource.Stop();
			}
			
		}

		private void OnCollisionEnter(Collision coll)
		{
			if (_frozen)
			{
				return;
			}
			
			var checkpoint = coll.gameObject.GetComponentInParent<BallMazeConnectorCheckpoint>();
			var door = coll.gameObject.GetComponentInParent<UpDownDoorsObstacle>();
			var bouncer = coll.gameObject.GetComponentInParent<BouncyObstacle>();
			var killPlane = coll.gameObject.GetComponentInParent<KillPlane>();

			// Any of these above the hit object ends the boulder. That includes another rolling
			// boulder, since it is a BouncyObstacle.
			if (checkpoint != null || door != null || bouncer != null || killPlane != null)
			{
				DestroyWithSfx(); // Play destruction sound
				return;
			}

			// Impact sounds only play on floor pieces that carry a BallMazeFloorTextureScaler.
			if (coll.gameObject.GetComponent<BallMazeFloorTextureScaler>() != null && _audioSource != null)
				PlayImpactSound();
		}

		private void PlayImpactSound()
		{
			float volume = _boulderSoundsVolume * _masterVolume;
			_audioSource.PlayOneShot(_boulderImpactSounds[Random.Range(0, _boulderImpactSounds.Length)], volume);
			_audioSource.PlayOneShot(_rollingSound, volume);
		}

		private void PlayDestroySound()
		{
			float volume = _boulderSoundsVolume * _masterVolume;
			if (_destroySound != null)
			{
				// The sound plays on a separate object so it outlives the boulder, and it copies
				// the boulder's 3D falloff settings.
				var tempAudio = new GameObject("TempAudio")
				{
					transform =
					{
						position = transform.position
					}
				};
				var tempSource = tempAudio.AddComponent<AudioSource>();
				tempSource.volume = volume;
				tempSource.spatialBlend = _audioSource.spatialBlend;
				tempSource.minDistance = _audioSource.minDistance;
				tempSource.maxDistance = _audioSource.maxDistance;
				_audioSource.Stop();
				
				tempSource.PlayOneShot(_destroySound);
				// Removed 0.1 s after the clip ends.
				Destroy(tempAudio, _destroySound.length + .1f);
			}
		}

		private void DestroyWithSfx()
		{
			PlayDestroySound();
			if (_onDestroyParticles != null)
			{
				Instantiate(_onDestroyParticles, transform.position, Quaternion.identity);
			}
			Destroy(gameObject);
		}
	}
}

/*
 * A fish pickup that stays hidden under the water until the raft nears. The spawner feeds
 * CheckForActivate the time until player contact, and ripples start within 10 s. Within the jump
 * lead time, a coroutine reveals the fish, hands and shadow and moves them along _jumpCurve from
 * the lowered position up to the spawn position. Scoring or missing stops the jump and reports the
 * fish result to the message manager before the base handling runs.
 */
using System.Collections;
using Activity.General;
using General;
using UnityEngine;

namespace Activity.Rafting.Interactable
{
	public class JumpingFishCollectible : SingleCollectible
	{
		[SerializeField] private ParticleSystem _rippleParticles;
		[SerializeField] private Animator _collectibleFish;
		[SerializeField] private SpriteRenderer _fishRenderer;
		[SerializeField] private Transform _handsRoot;
		[SerializeField] private AnimationCurve _jumpCurve = new AnimationCurve();
		private Vector3 _handsOffset;
		
		public override bool RequiresActivation => true;

		private float _jumpLeadTime = 1.5f;
		private const float FishReactionTimeMultiplier = 0.75f;
		private const float MinJumpLeadTime = 1.5f;
		private const float TimeBeforeRipples = 10f;

		private bool _ripplesStarted;
		private Coroutine _jumpCoroutine;

		private Vector3 _defaultFishPos;
		private Vector3 _jumpPos;

		public override Vector3 LocalRefPosition
		{
			get
			{
				var ownPos = transform.localPosition;
				if (_jumpCoroutine != null) {
					ownPos.y = _collectibleFish.transform.position.y;
				} else {
					// Before the jump the reported height is -100 rather than a real one; while
					// jumping it tracks the fish's world height.
					ownPos.y = -100f;
				}

				return ownPos;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// Hands follow the fish during the jump at the offset they have here.
			_handsOffset = _handsRoot.position - _collectibleFish.transform.position;

			_fishRenderer.flipX = Random.Range(0f, 1f) < 0.5f;
		}

		protected override void Start()
		{
			base.Start();
			_collectibleFish.gameObject.SetActive(false);
			_handsRoot.gameObject.SetActive(false);
			DropShadowRoot.gameObject.SetActive(false);
		}

		public override void SetUp(WorldBlock.SpawnInfo spawnInfo, Vector2 spawnPos, float realArcPos)
		{
			base.SetUp(spawnInfo, spawnPos, realArcPos);
			// Captured while the root is still at the spawn height. The root then drops to y 0, so
			// the jump rises from the lowered fish position back up to this one.
			_jumpPos = _collectibleFish.transform.position;
			var h = transform.localPosition;
			h.y = 0;
			transform.localPosition = h;
			
			_defaultFishPos = _collectibleFish.transform.position;

			_jumpLeadTime = GetJumpLeadTime(spawnInfo.ReactionTime);
		}
		
		public override void SetUp(WorldBlock.SpawnInfo spawnInfo)
		{
			base.SetUp(spawnInfo);
			_jumpPos = _collectibleFish.transform.position;
			var h = transform.localPosition;
			h.y = 0;
			transform.localPosition = h;
			
			_defaultFishPos = _collectibleFish.transform.position;

			_jumpLeadTime = GetJumpLeadTime(spawnInfo.ReactionTime);
		}

		private float GetJumpLeadTime(float reactionTime)
		{
			// Three quarters of the reaction time, never under 1.5 s: 4 s gives 3 s, and 1 s gives
			// 1.5 s.
			return Mathf.Clamp(reactionTime * FishReactionTimeMultiplier, MinJumpLeadTime, float.PositiveInfinity);
		}

		public void CheckForJumpFish(float timeToPlayerContact)
		{
			// _jumpCoroutine is never cleared, so the jump starts at most once.
			if (_jumpCoroutine != null) return;

			if (timeToPlayerContact <= _jumpLeadTime) {
				_jumpCoroutine = StartCoroutine(JumpFishCoroutine());
			}
		}

		public void CheckForRipples(float timeToPlayerContact)
		{
			if (_ripplesStarted) return;
			if (timeToPlayerContact > TimeBeforeRipples) return;

			_ripplesStarted = true;
			_rippleParticles.Play();
		}

		private IEnumerator JumpFishCoroutine()
		{
			_collectibleFish.gameObject.SetActive(true);
			_handsRoot.gameObject.SetActive(true);
			DropShadowRoot.gameObject.SetActive(true);

			const string jumpTrigger = "Jump";

			var jumpTimer = 0f;
			var nextPos = _defaultFishPos;
			_collectibleFish.SetTrigger(jumpTrigger);
			_rippleParticles.Stop();

			// The jump takes half the lead time, e.g. 1.5 s of lead gives 0.75 s, with jumpTimer
			// running from 0 to 1 over it.
			var jumpDuration = _jumpLeadTime / 2f;

			while (jumpTimer <= 1f) {
				_collectibleFish.transform.position = nextPos;
				_handsRoot.position = nextPos + _handsOffset;
				jumpTimer += Time.deltaTime / jumpDuration;
				nextPos = Vector3.Lerp(_defaultFishPos, _jumpPos, _jumpCurve.Evaluate(jumpTimer));
				yield return null;
			}
		}

		protected override void ScoreCollectible(Vector3 particleSpawnPosition)
		{
			if (_jumpCoroutine != null)
				StopCoroutine(_jumpCoroutine);

			FindAnyObjectByType<RaftingActivityController>().MessageManager.RegisterFishResult(true);
			
			// Destroy takes effect at the end of the frame, so the fish's position can still be
			// read for the particle spawn below.
			Destroy(_collectibleFish.gameObject);
			Destroy(_handsRoot.gameObject);

			base.ScoreCollectible(_collectibleFish.transform.position);
		}

		public override void CheckForActivate(float timeUntilPlayerContact)
		{
			CheckForRipples(timeUntilPlayerContact);
			CheckForJumpFish(timeUntilPlayerContact);
		}

		public override void OnCollectibleMissed()
		{
			if (_jumpCoroutine != null)
				StopCoroutine(_jumpCoroutine);
			
			FindAnyObjectByType<RaftingActivityController>().MessageManager.RegisterFishResult(false);
			
			base.OnCollectibleMissed();
		}
	}
}

/*
 * Base behaviour for a rafting pickup. A spawner places it through one of the SetUp overloads,
 * which also drop its shadow to the water, and later shows its hands and outline. Hand trigger
 * states go to the subclass's UpdateHands, which decides CanCollect. CheckScoreCollectible scores
 * only while CanCollect is true, spawning particles, adding PointValue to the score and playing a
 * sound. OnCollectibleMissed skips those steps. Both paths report the ROM metric at most once and
 * then destroy the object.
 */
using DG.Tweening;
using General;
using General.Debugging;
using General.Globals;
using UnityEngine;
using UnityEngine.Rendering;
using Globals = General.Globals;

namespace Activity.Rafting.Interactable
{
	public abstract class CollectibleItem : ValvotixMonoBehaviour
	{
		[SerializeField] private bool _animateOnSpawn = true;

		[SerializeField] protected SpriteRenderer[] HighlightRenderers;
		[SerializeField] private ParticleSystem _particlePrefab;
		[SerializeField] protected Transform DropShadowRoot;
		[SerializeField] protected SpriteRenderer LeftHand, RightHand;

		public Globals.Side HandSide { get; private set; }
		public bool CanCollect { get; protected set; }
		public bool HasBeenScored { get; private set; }

		private const string OutlineKeyword = "_DRAWOUTLINE";

		protected bool IsArmRaise;
		/// <summary>
		/// Tint that subclasses apply to hands and outlines when alignment is correct.
		/// </summary>
		protected readonly Color CorrectColor = new Color(70/255f, 222f/255f, 98f/255f);
		/// <summary>
		/// Guards CheckReportMetrics, so a score followed by a miss, or repeated calls, report only
		/// once.
		/// </summary>
		private bool _metricsReported;
		public virtual bool RequiresActivation => false;

		public virtual Vector3 LocalRefPosition => transform.localPosition;

		public virtual float InRangeDistance => 1.5f;

		protected virtual int PointValue => 1;
		protected virtual int NumArms => 1;

		public Globals.Side Side { get; private set; }
		public float ArcPos { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			// Puts the subclass's hand visuals into the not-aligned state before any input
			// arrives.
			UpdateHands(false, false);

			// In low-ROM debug mode the item is highlighted at once; otherwise its hands stay
			// hidden until the spawner marks it as the current item.
			if (DebugUtils.LowRomEnabled)
			{
				SetHandsVisible(true);
				ReportIsUpcomingCollectible();
			}
			else
			{
				SetHandsVisible(false);
			}
		}

		public void CheckScoreCollectible(out bool scored)
		{
			scored = false;
			if (!CanCollect) return;

			ScoreCollectible(transform.position);
			scored = true;
		}

		public void CheckScoreCollectible()
		{
			CheckScoreCollectible(out _);
		}

		protected virtual void ScoreCollectible(Vector3 particleSpawnPoint)
		{
			Instantiate(_particlePrefab, particleSpawnPoint, Quaternion.identity);
			FindAnyObjectByType<RaftingActivityController>().ScoreManager.IncreaseScore(PointValue);

			PlaySound();
			CheckReportMetrics();

			HasBeenScored = true;
			Destroy(gameObject);
		}

		protected void PlaySound()
		{
			FindAnyObjectByType<RaftingSoundFXController>().PlayRewardSound();
		}

		public virtual void CheckForActivate(float timeUntilPlayerContact)
		{
			
		}

		public abstract void UpdateHands(bool leftHandTrigger, bool rightHandTrigger);

		public virtual void ReportIsUpcomingCollectible()
		{
			// The keyword is built from the first renderer's shader and applied to all of them, so
			// every highlight renderer needs that same shader and the array must not be empty.
			var shader = HighlightRenderers[0].material.shader;
			var lk = new LocalKeyword(shader, OutlineKeyword);

			foreach (var s in HighlightRenderers) {
				s.material.SetKeyword(in lk, true);
			}
		}

		public virtual void OnCollectibleMissed()
		{
			CheckReportMetrics();
			Destroy(gameObject);
		}

		private void CheckReportMetrics()
		{
			if (_metricsReported)
				return;
			_metricsReported = true;

			// Arm raises and lateral extensions go to separate metrics, and each reports how many
			// of the NumArms arms were aligned, e.g. 1 of 2 when only one hand met a double item.
			var metricManager = FindAnyObjectByType<RaftingActivityController>().RaftingMetricManager;
			if (IsArmRaise) {
				metricManager.ReportArmRaise(GetNumSuccess(), NumArms);
			} else {
				metricManager.ReportLateralExtension(GetNumSuccess(), NumArms);
			}
		}

		protected abstract int GetNumSuccess();

		public virtual void SetTargetHand(Globals.Side handSide)
		{
			HandSide = handSide;
		}

		public virtual void SetUp(WorldBlock.SpawnInfo spawnInfo, Vector2 spawnPos, float refArcPos)
		{
			Side = spawnInfo.Side;
			transform.localPosition = spawnPos;

			IsArmRaise = spawnInfo.IsArmRaise;

			ArcPos = refArcPos;

			PlaceShadow();
			AnimateSpawn();
		}
		
		/// <summary>
		/// Unlike the other overload, this one takes the position from the spawn info, leaves
		/// ArcPos unset and skips the spawn animation.
		/// </summary>
		public virtual void SetUp(WorldBlock.SpawnInfo spawnInfo)
		{
			Side = spawnInfo.Side;
			transform.localPosition = spawnInfo.SpawnPos;

			IsArmRaise = spawnInfo.IsArmRaise;

			PlaceShadow();
		}

		public void PlaceShadow()
		{
			var shadowPos = DropShadowRoot.transform.position;
			// Keeps world x and z and pins the shadow just above ground level, whatever height the
			// item floats at.
			shadowPos.y = 0.05f;
			DropShadowRoot.transform.position = shadowPos;
		}

		public void SetHandsVisible(bool visible)
		{
			if (LeftHand != null)
				LeftHand.enabled = visible;
			if (RightHand != null)
				RightHand.enabled = visible;
		}

		private void AnimateSpawn()
		{
			if (!_animateOnSpawn) return;
			
			var tr = transform;
			var scale = tr.localScale;
			// Grows from zero to the prefab's scale in 0.2 s; OutBack overshoots slightly before
			// settling.
			tr.localScale = Vector3.zero;

			tr.DOScale(scale, 0.2f).SetEase(Ease.OutBack);
		}
	}
}

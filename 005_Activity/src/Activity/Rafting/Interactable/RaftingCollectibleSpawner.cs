/*
 * Holds one group of pickups along the river spline and drives their lifecycle. A caller sets the
 * spline, hands over a prefab and spawn infos in PrepareItems, then calls a SpawnCollectibles
 * overload. That overload instantiates one item per spawn info as a child and assigns target
 * hands. Later calls mark the group current, forward activation times and score items whose hands
 * are aligned. Finally, OnSpawnerPassed reports leftover items as missed and destroys the spawner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Activity.General;
using FluffyUnderware.Curvy;
using General;
using General.Debugging;
using General.Globals;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.Rafting.Interactable
{
	public class RaftingCollectibleSpawner : ValvotixMonoBehaviour
	{
		public CurvySpline Spline { get; private set; }

		/// <summary>
		/// A negative value means the position has not been computed yet.
		/// </summary>
		private float _relativeSplinePos = -1f;

		public float RelativeSplinePos
		{
			get
			{
				// Computed from the position at first read and cached, so later moves are not
				// reflected; Spline must be set by then.
				if (_relativeSplinePos < 0f) {
					_relativeSplinePos = Spline.GetNearestPointTF(transform.position);
				}

				return _relativeSplinePos;
			}
		}

		public List<WorldBlock.SpawnInfo> SpawnInfo { get; protected set; }

		public List<CollectibleItem> SpawnedItems { get; } = new List<CollectibleItem>();

		public bool HasBeenPassed;

		/// <summary>
		/// False once the spawner is passed, even if destroyed items remain in the list.
		/// </summary>
		public bool HasSpawnedItems => !HasBeenPassed && SpawnedItems.Count > 0;

		public bool HasDoneSpawn;

		protected CollectibleItem SpawnedObject;

		public virtual void PrepareItems(CollectibleItem spawnedObject, List<WorldBlock.SpawnInfo> spawnInfo)
		{
			SpawnInfo = spawnInfo;
			SpawnedObject = spawnedObject;
		}

		public virtual void SpawnCollectibles(CollectibleObjectManager objectManager)
		{
			if (SpawnInfo == null || SpawnedObject == null)
				throw new Exception("Trying to spawn items but they have not been defined first");

			foreach (var si in SpawnInfo) {
				var collectible = Instantiate(SpawnedObject, transform);

				var spawnPos = objectManager.GetPositionForItemType(si.ArcPos, si.Side);

				collectible.SetUp(si, spawnPos, si.ArcPos);
				SpawnedItems.Add(collectible);
			}

			SetHandIcons();
			HasDoneSpawn = true;
		}

		public virtual void SpawnCollectibles()
		{
			if (SpawnInfo == null || SpawnedObject == null)
				throw new Exception("Trying to spawn items but they have not been defined first");

			foreach (var si in SpawnInfo) {
				var collectible = Instantiate(SpawnedObject, transform);

				collectible.SetUp(si);
				SpawnedItems.Add(collectible);
			}

			SetHandIcons();
			HasDoneSpawn = true;
		}

		public void CheckForActivate(float timeUntilPlayerContact)
		{
			foreach (var i in SpawnedItems) {
				if (!i.RequiresActivation)
					continue;

				i.CheckForActivate(timeUntilPlayerContact);
			}
		}

		public void SetSpline(CurvySpline spline)
		{
			Spline = spline;
		}

		public void OnSpawnerPassed()
		{
			// Each remaining item reports a miss, which also logs its metric; items already scored
			// destroyed themselves and are skipped.
			foreach (var i in SpawnedItems) {
				if (i == null) continue;
				i.OnCollectibleMissed();
			}

			HasBeenPassed = true;
			Destroy(gameObject);
		}

		private void SetHandIcons()
		{
			if (SpawnedItems.Count == 1) {
				var handSide = GlobalBehaviours.Global.UserSettings.PlayingSide;
				// With one item, a player who plays one side gets that side; otherwise the item's
				// local x decides (x > 0 is Right, anything else Left).
				if (handSide.IsLeftOrRight())
					SpawnedItems[0].SetTargetHand(handSide);
				else
					SpawnedItems[0].SetTargetHand(SpawnedItems[0].transform.localPosition.x > 0
						? Globals.Side.Right
						: Globals.Side.Left);
			} else {
				var itemOne = SpawnedItems[0];
				var itemTwo = SpawnedItems[1];

				// With two or more items, the first two are compared by world x and the one
				// further right gets Right; any further items keep their hand.
				var sideOfItemOne = itemOne.transform.position.x > itemTwo.transform.position.x
					? Globals.Side.Right
					: Globals.Side.Left;
				var sideOfItemTwo = sideOfItemOne == Globals.Side.Left
					? Globals.Side.Right
					: Globals.Side.Left;

				itemOne.SetTargetHand(sideOfItemOne);
				itemTwo.SetTargetHand(sideOfItemTwo);
			}
		}

		public void ScoreValidItems(RomManager romManager)
		{
			// Scored items destroy themselves, so destroyed entries are skipped here.
			foreach (var i in SpawnedItems.Where(i => i != null)) {
				i.CheckScoreCollectible(out var success);
				if (!success) continue;

				// An item on both sides counts as a success on each side at its ArcPos.
				if (i.Side == Globals.Side.Both) {
					romManager.ReportResult(true, i.ArcPos, Globals.Side.Left);
					romManager.ReportResult(true, i.ArcPos, Globals.Side.Right);
				} else {
					romManager.ReportResult(true, i.ArcPos, i.Side);
				}
			}
		}

		public void ScoreValidItems()
		{
			foreach (var i in SpawnedItems.Where(i => i != null)) {
				i.CheckScoreCollectible();
			}
		}

		public void SetAsCurrentItem()
		{
			foreach (var i in SpawnedItems) {
				i.SetHandsVisible(true);
				i.ReportIsUpcomingCollectible();
			}
		}

		private void OnDrawGizmos()
		{
			Gizmos.color = new Color(0, 1, 1, .9f);
			Gizmos.matrix = transform.localToWorldMatrix;

			var maxSmallSideCentre = new Vector3(0,
				CollectibleObjectManager.SideSpawnHeight, 0);

			var smallSize = new Vector3(8.4f,
				CollectibleObjectManager.SideSpawnHeight * 2f, 0.3f);

			var spawnRanged = maxSmallSideCentre;

			Gizmos.DrawCube(spawnRanged, smallSize);
		}
	}
}

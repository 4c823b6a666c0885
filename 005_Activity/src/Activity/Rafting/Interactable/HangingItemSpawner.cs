/*
 * Spawner for one hanging item, snapped to the nearest point of its spline at ground height. Start
 * picks the target side from the player's settings. SpawnCollectibles turns a two-hand item into a
 * one-hand standard item on a random side when either side's recorded reach is below 0.95. The arc
 * position then sets the item's height: full arc for two-hand items, otherwise that side's clamped
 * maximum.
 */
using System.Collections.Generic;
using Activity.General;
using FluffyUnderware.Curvy;
using General;
using General.Configuration;
using General.Debugging;
using General.Globals;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.Rafting.Interactable
{
	public class HangingItemSpawner : RaftingCollectibleSpawner
	{
		[SerializeField] private bool _isTwoHand;

		/// <summary>
		/// True only when the serialized flag is set and the player plays both sides.
		/// </summary>
		public bool IsTwoHand => _isTwoHand && GlobalBehaviours.Global.UserSettings.PlayingSide == Globals.Side.Both;
		public Globals.Side Side { get; private set; }

		protected override void Start()
		{
			base.Start();

			if (GlobalBehaviours.Global.UserSettings.PlayingSide == Globals.Side.Both && !IsTwoHand) {
				// Players who play both sides get a one-hand item on a random side, each side
				// roughly half the time.
				Side = Random.Range(0, 1f) > 0.5f ? Globals.Side.Left : Globals.Side.Right;
			} else if (IsTwoHand) {
				Side = Globals.Side.Both;
			} else {
				Side = GlobalBehaviours.Global.UserSettings.PlayingSide;
			}
		}

		public override void PrepareItems(CollectibleItem spawnedObject, List<WorldBlock.SpawnInfo> spawnInfo)
		{
			SpawnedObject = spawnedObject;
			
			var tr = transform;
			var desiredPos = Spline.GetNearestPoint(tr.position, Space.World);
			desiredPos.y = 0;

			tr.position = desiredPos;

			SpawnInfo = spawnInfo;
		}

		public override void SpawnCollectibles(CollectibleObjectManager objectManager)
		{
			if (IsTwoHand) {
				var raftController = FindAnyObjectByType<RaftingActivityController>();
				var maxArcLeftSide = raftController.RomManager.GetMaxArcPosForSide(Globals.Side.Left);
				var maxArcRightSide = raftController.RomManager.GetMaxArcPosForSide(Globals.Side.Right);
				var isHighRomBothSides = maxArcLeftSide >= 0.95f && maxArcRightSide >= 0.95f;

				if (!isHighRomBothSides) {
					_isTwoHand = false;
					Side = Random.Range(0, 1f) > 0.5f ? Globals.Side.Left : Globals.Side.Right;
					SpawnedObject = objectManager.GetHangingItem(CollectibleObjectType.Standard);
					// Only the first spawn info is used, so its side is rewritten to match the
					// downgrade.
					SpawnInfo[0].Side = Side;
				}
			}

			var collectible = Instantiate(SpawnedObject, transform);
			
			var romManager = FindAnyObjectByType<RaftingActivityController>().RomManager;

			var arcPos = Side == Globals.Side.Both
				? 1f
				: Mathf.Clamp01(romManager.GetMaxArcPosForSide(Side));

			var spawnSide = Side;
			// A two-hand item still needs one side to look up its position, so that side is chosen
			// at random.
			if (spawnSide == Globals.Side.Both)
				spawnSide = Random.Range(0, 1f) > 0.5f ? Globals.Side.Left : Globals.Side.Right;

			var spawnPos = objectManager.GetPositionForItemType(arcPos, spawnSide);

			collectible.SetUp(SpawnInfo[0], spawnPos, arcPos);
			collectible.PlaceShadow();

			SpawnedItems.Add(collectible);
			collectible.SetTargetHand(Side);
			
			HasDoneSpawn = true;
		}

		public override void SpawnCollectibles()
		{
			var collectible = Instantiate(SpawnedObject, transform);
			// This overload skips SetUp and the arc lookup: the item sits straight above the
			// spawner at the spawn info's height. It is aimed at the right hand unless the player
			// plays left.
			collectible.transform.localPosition = Vector3.up * SpawnInfo[0].SpawnPos.y;
			
			collectible.PlaceShadow();

			SpawnedItems.Add(collectible);
			collectible.SetTargetHand((GlobalBehaviours.Global.UserSettings.PlayingSide == Globals.Side.Left)
				? Globals.Side.Left
				: Globals.Side.Right);

			HasDoneSpawn = true;
		}

		private void OnDrawGizmos()
		{
			Gizmos.color = new Color(1, 0, 0, 0.8f);
			Gizmos.DrawSphere(base.transform.position, 2f);
		}
	}
}

/*
 * A single hanging pickup with range 1.65 that picks a random fruit sprite on Start and counts as
 * an arm raise.
 */
using General.Globals;
using UnityEngine;

namespace Activity.Rafting.Interactable
{
	public class HangingCollectible : SingleCollectible
	{
		[SerializeField] private SpriteRenderer _fruitRenderer;
		[SerializeField] private Sprite[] _possibleSprites;
		
		public override float InRangeDistance => 1.65f;

		protected override void Start()
		{
			base.Start();

			_fruitRenderer.sprite = _possibleSprites[Random.Range(0, _possibleSprites.Length)];

			IsArmRaise = true;
		}
	}
}

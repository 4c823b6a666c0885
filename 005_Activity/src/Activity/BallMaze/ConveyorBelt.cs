/*
 * Terrain that pushes the ball along its forward axis while the ball rests on it, with a scrolling
 * texture to match. SetDifficulty sets the push speed, Start sizes the texture tiling, and Update
 * scrolls the texture each frame. An edit-mode call resizes the belt mesh to the set width and
 * length.
 */
using UnityEngine;

namespace Activity.BallMaze
{
	public class ConveyorBelt : BallReactTerrain
	{
		[SerializeField] private MeshRenderer _conveyorBeltRenderer;
		[SerializeField, Range(5f, 25f)] private float _speed = 15f;
		[SerializeField, Range(3f, 20f)] private float _length = 4f;
		[SerializeField, Range(3f, 6f)] private float _width = 4f;

		// Texture scaling and speed
		private const float SpeedMaterialFactor = -.05f;
		private const float MinSpeedMultiplier = .6f;
		private const float MaxSpeedMultiplier = 1f;

		private float _adjustedSpeed;

		private const string TextureScaleProperty = "_TextureScale";
		private const string TextureOffsetProperty = "_TextureOffset";
		
		private bool CanUpdate()
		{
			// Resizing is for edit mode only; in play mode it does nothing.
			if (Application.isPlaying)
			{
				return false;
			}
			if (_conveyorBeltRenderer == null)
			{
				return false;
			}
			return true;
		}
		
		public void UpdateConveyorBeltDimensions(out bool madeChange)
		{
			madeChange = false;
			
			if (!CanUpdate())
			{
				return;
			}
			
			
			// Returns early when the scale already matches, so madeChange is true only when the
			// scale really changed.
			if (Mathf.Approximately(_conveyorBeltRenderer.transform.localScale.x, _width) &&
			    Mathf.Approximately(_conveyorBeltRenderer.transform.localScale.z, _length))
			{
				return;
			}

			var scale = _conveyorBeltRenderer.transform.localScale;
			scale.x = _width;
			scale.z = _length;

			_conveyorBeltRenderer.transform.localScale = scale;

			madeChange = true;
		}
		
		protected override void Start()
		{
			base.Start();
			// Tiles the texture along the length: length 8 and width 4 give a scale of (1, 2).
			float widthRatio = _length / _width;
			// Renderer.material makes a per-renderer copy, so each belt scrolls on its own.
			_conveyorBeltRenderer.material.SetVector(TextureScaleProperty, new Vector2(1, widthRatio));
		}

		private void Update()
		{
			// Update offset of texture
			Vector2 currentOffset = _conveyorBeltRenderer.material.GetVector(TextureOffsetProperty);
			
			// Scrolls at speed times -0.05 per second, so an adjusted speed of 15 moves the offset
			// by -0.75 per second.
			currentOffset += Vector2.up * (_adjustedSpeed * SpeedMaterialFactor) * Time.deltaTime;
			_conveyorBeltRenderer.material.SetVector(TextureOffsetProperty, currentOffset);
		}

		public override void TerrainEffect(BallMazeSphere ball)
		{
			// Called on each physics step in which the ball stands on the belt.
			ball.Rigidbody.AddForce(transform.forward * _adjustedSpeed);
		}

		public override void SetDifficulty(float difficultyRatio)
		{
			// An easy belt runs at 60% of _speed, and speed 15 at difficulty 0.5 gives 12. Until
			// this is called the speed is 0.
			_adjustedSpeed = _speed * Mathf.Lerp(MinSpeedMultiplier, MaxSpeedMultiplier, difficultyRatio);
		}
	}
}

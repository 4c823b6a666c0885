/*
 * Renders one hand's guide: a ring sprite and a three-control-point spline whose generator builds
 * the line mesh. One highlight colour with fixed alpha tints both mesh material and ring. A timer
 * counts how long the highlight has been held and resets on any unhighlighted call. Start must run
 * before the mesh-based methods, because it finds the mesh renderer even when the child is
 * inactive.
 */
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using UnityEngine;

namespace Activity.Rafting
{
	public class HandPredictorObject : MonoBehaviour
	{
		[SerializeField] private SpriteRenderer _ring;
		[SerializeField] private CurvySpline _predictorSpline;
		[SerializeField] private CurvyGenerator _predictorGenerator;
		private MeshRenderer _predictorMesh;

		private const float MeshAlpha = 0.2f;

		private float _stickTimer;
		private const float MaxStickinessTime = 1.0f;

		public Vector3 RingPos => _ring.transform.position;

		private Color CorrectColor => new Color(0.2745098f, 0.8705882f, 0.3843137f);

		/// <summary>
		/// Not clamped: it reaches 1 after one second of continuous highlight and keeps rising.
		/// </summary>
		public float StickinessRatio => _stickTimer / MaxStickinessTime;
		
		private void Start()
		{
			_predictorMesh = _predictorGenerator.GetComponentInChildren<MeshRenderer>(true);
			UpdateHighlightState(false);
		}

		public void SetVisible(bool visible)
		{
			_ring.enabled = visible;
			// Toggles the generator's GameObject, whereas SetGeneratorActive toggles only the
			// component and its mesh renderer.
			_predictorGenerator.gameObject.SetActive(visible);
		}

		public void SetGeneratorActive(bool active)
		{
			_predictorGenerator.enabled = active;
			_predictorMesh.enabled = active;
		}

		public void SetSplineHandPositions(Vector3 playerHandPos, Vector3 midPointPos, Vector3 endPointPos)
		{
			// The spline needs at least three control points: hand, midpoint and ring.
			var controlPoints = _predictorSpline.ControlPointsList;

			controlPoints[0].transform.position = playerHandPos;
			controlPoints[1].transform.position = midPointPos;
			controlPoints[2].transform.position = endPointPos;
		}

		public void SetRingLocalPosition(Vector3 localPos)
		{
			_ring.transform.localPosition = localPos;
		}
		
		public void UpdateHighlightState(bool highlighted)
		{
			var newColor = highlighted ? CorrectColor : Color.white;
			newColor.a = MeshAlpha;
			// Reading .material gives this renderer its own material instance, so other guides
			// keep their colour.
			_predictorMesh.material.color = newColor;
			_ring.color = newColor;

			if (highlighted)
				_stickTimer += Time.deltaTime;
			else
				_stickTimer = 0f;
		}

		public void ResetConfirmation()
		{
			UpdateHighlightState(false);
		}
	}
}

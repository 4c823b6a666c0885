/*
 * Links a sign's arrow renderer to a connected spline, exposing that spline's name and letting
 * callers swap the arrow material.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

namespace Activity.SlalomEasy
{
	[System.Serializable]
	public class SignDirectionInfo
	{
		[SerializeField]
		private Renderer _arrowRenderer;
		[SerializeField]
		private CurvySpline _connectedPath;

		public string SplineName => _connectedPath.name;

		public void SetArrowMaterial(Material material)
		{
			_arrowRenderer.material = material;
		}
	}
}

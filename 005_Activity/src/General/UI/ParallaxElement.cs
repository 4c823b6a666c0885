/*
 * Serializable inspector data for one parallax layer: the image to move, how far it travels at
 * full parallax, and the resting anchored position it returns to.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace General.UI
{
	[Serializable]
	public class ParallaxElement
	{
		[SerializeField]
		private Image _image;
		[SerializeField]
		private float _maxParallaxPoint;
		[SerializeField]
		private Vector2 _anchorPos;

		public RectTransform ImageRect => _image.rectTransform;
		public float MaxParallaxPoint => _maxParallaxPoint;
		public Vector2 AnchorPos => _anchorPos;
		
		public void SetAnchorPos() => _anchorPos = ImageRect.anchoredPosition;
		public void ResetToAnchor() => ImageRect.anchoredPosition = AnchorPos;
	}
}

/*
 * On mobile, sets a ProceduralImage's border width to a fixed value once.
 */
using General.Attributes;
using UnityEngine;
using UnityEngine.UI.ProceduralImage;

namespace UI.General.Scalers
{
    [RequireComponent(typeof(ProceduralImage))]
	public class MobileOutlineScaler : MobileScaler
	{
		[GetComponent] private ProceduralImage _image;

		[SerializeField] private float TargetOutlineThickness = 2f;
		
		protected override void Scale()
		{
			// Assigns an absolute width rather than adding to the existing value, unlike the other
			// adjusters.
			_image.BorderWidth = TargetOutlineThickness;
		}
	}
}

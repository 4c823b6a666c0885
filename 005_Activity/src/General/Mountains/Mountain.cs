using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace General.Mountains
{
	// Scriptable object to handle a single mountain definition
	[CreateAssetMenu(fileName = "Mountain", menuName = "Jaltador/Mountains/Mountain")]
	public class Mountain : ScriptableObject
	{
		[SerializeField] MountainID _mountainID;				// Which mountain is this
		[SerializeField] int _elevation;						// The elevation of the mountain in feet (unused currently)
		/// <summary>
		/// The camp spacing calculations divide by this value, so a zero would make FractionPerCamp
		/// undefined.
		/// </summary>
		[SerializeField] int _climbingTime;						// The total time in MINUTES to climb the mountain
		[SerializeField] AssetReference _mountainVisual;		// Reference to the visual to show (if any)

		//
		// Public properties
		//

		// Which mountain is this?
		public MountainID ID { get => _mountainID; }

		// The elevation of the mountain in feet (unused currently)
		public int Elevation { get => _elevation; }

		// The total time in MINUTES to climb the mountain
		public int ClimbingTime { get => _climbingTime; }

		// Reference to the visual to show (if any)
		public AssetReference MountainVisual { get => _mountainVisual; }

		//
		// Calculated Properties
		//

		const string NameKeyFormat = "Mountain/Mountains/{0}";
		const string LocationKeyFormat = "Mountain/Locations/{0}";
		const int MaxNumCamps = 6;				// Once we hit this number, the camp spacing increases
		const int MinTimePerCamp = 20;   		// The minimum amount of time between camps
		const int CampTimeStep = 5;     		// Time to increase the amount of time per camp above 20 minutes because we can't display 7 camps
		
		// Localization key for mountain name
		public string NameKey => string.Format(NameKeyFormat, _mountainID);

		// Localization key for mountain location
		public string LocationKey => string.Format(LocationKeyFormat, _mountainID);
		
		// What percentage is a camp in the mountain?
		public float FractionPerCamp => (float)GetTimePerCamp(_climbingTime) / _climbingTime;

		// Determines how far 1 camp is from the next in a mountain
		public static int GetTimePerCamp(float totalClimbingTime)
		{
			int timePerCamp = MinTimePerCamp;
			// The first count is floored and later ones are rounded. Example: 150 minutes gives 7
			// camps at 20, then 150/25 = 6, so the spacing is 25.
			int numCamps = Mathf.FloorToInt(totalClimbingTime / timePerCamp);
			while (numCamps > MaxNumCamps)
			{
				timePerCamp += CampTimeStep;
				numCamps = Mathf.RoundToInt(totalClimbingTime / timePerCamp);
			}

			return timePerCamp;
		}

		// Each camp's position on the mountain, as a fraction below 1
		public List<float> CampPositionsFractional
		{
			get
			{
				List<float> value = new List<float>();
				// Stops before 1, so the summit is never listed as a camp. Repeated float addition
				// can add or drop a camp when the climb is an exact multiple of the spacing.
				for (float amt = FractionPerCamp; amt < 1f; amt += FractionPerCamp)
					value.Add(amt);
				return value;
			}
		}
	}
}

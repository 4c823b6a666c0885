/*
 * Estimates a starting level from intake answers: the sit-to-stand count, walking frequency,
 * walking hours and how the person gets up from a chair. Each answer is weighted and the results
 * summed. The sum is divided by the same weighted sum taken at each input's maximum, then scaled
 * to 10, rounded and clamped to the range 1 to 8.
 */
using General.Extensions;
using UnityEngine;

namespace Activity.Configs
{
	public class StartingActivityLevelCalculator
	{
		private const int MinLevel = 1;
		private const int MaxLevel = 10;
		private const int ClampMaxLevel = 8;

		private const int SitToStandMin = 0;
		private const int SitToStandMax = 15;
		private const WalkFrequency WalkingDaysMax = WalkFrequency.Often;
		private const WalkAmountPerDay WalkingHoursMax = WalkAmountPerDay.MoreThanFourHours;
		private const HowTheyGetUpFromChair HowTheyGetUpFromChairMax = HowTheyGetUpFromChair.IndependentWithoutHands;

		private const int WeightFactorSitToStand = 8;
		private const int WeightFactorWalkingDays = 3;
		private const int WeightFactorWalkingHours = 3;
		private const int WeightFactorHowTheyGetUpFromChair = 5;
		
		public int CalculateStartingLevel(int numSitToStands, WalkFrequency walkingDays, WalkAmountPerDay walkingHours, HowTheyGetUpFromChair howTheyGetUpFromChair)
		{
			// A count outside 0 to 15 is pulled into that range before weighting. The enum inputs
			// are not clamped.
			var clampedSitToStands = numSitToStands.Clamp(SitToStandMin, SitToStandMax);
			
			var currStrength = GetProductSum(clampedSitToStands, walkingDays, walkingHours, howTheyGetUpFromChair);
			var maxStrength = GetProductSum(SitToStandMax, WalkingDaysMax, WalkingHoursMax, HowTheyGetUpFromChairMax);
			
			// Example: with every input at its maximum the ratio is 1, which gives 10 before the
			// clamp lowers it to 8. With a count of 0 and every enum cast to 0, the ratio is 0 and
			// the clamp raises the result to 1.
			var levelPercentage = (float)currStrength / maxStrength;
			var startingLevel = UnityEngine.Mathf.RoundToInt(levelPercentage * MaxLevel);
			return startingLevel.Clamp(MinLevel, ClampMaxLevel);
		}

		/// <summary>
		/// Each enum adds its underlying integer value, so the order of its members sets its score.
		/// </summary>
		private int GetProductSum(int numSitToStands, WalkFrequency walkingDays, WalkAmountPerDay walkingHours, HowTheyGetUpFromChair howTheyGetUpFromChair)
		{
			return
				(numSitToStands * WeightFactorSitToStand) +
				(((int)walkingDays) * WeightFactorWalkingDays) +
				(((int)walkingHours) * WeightFactorWalkingHours) +
				(((int)howTheyGetUpFromChair) * WeightFactorHowTheyGetUpFromChair);
		}
	}
}

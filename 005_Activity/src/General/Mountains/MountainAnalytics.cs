/*
 * Builds custom analytics events for mountain completion and home-screen mountain views, and hands
 * each one to Record. Record drops an event with a logged warning when Unity Services are not
 * initialized, so that exception never reaches the caller.
 */
using System;
using UnityEngine;
using Unity.Services.Analytics;
using Unity.Services.Core;

namespace General.Mountains
{
	public class MountainAnalytics
	{
		// Helper that swallows analytics errors when services are unavailable
		private static void Record(CustomEvent customEvent)
		{
			try
			{
				Unity.Services.Analytics.AnalyticsService.Instance.RecordEvent(customEvent);
			}
			catch (ServicesInitializationException e)
			{
				Debug.LogWarning($"Skipping mountain analytics event - services unavailable: {e.Message}");
			}
		}

		public void ReportMountainComplete(MountainID mountainID, DateTime startTime, DateTime endTime)
		{
			TimeSpan diff = endTime - startTime;
			CustomEvent customEvent = new CustomEvent("mountainCompleted");
			customEvent.Add("mountainID", mountainID.ToString());
			// Only the short date in the current culture is sent and the time of day is lost, so
			// the duration is carried separately in completionTime.
			customEvent.Add("startTime", startTime.ToShortDateString());
			customEvent.Add("endTime", endTime.ToShortDateString());
			// The duration is in fractional days; for example, 36 hours gives 1.5.
			customEvent.Add("completionTime", (float)diff.TotalDays);
			Record(customEvent);
		}
		
		public void ReportHomeScreenMountainViewed(MountainID mountainID, float fractionComplete, bool previouslyCompleted)
		{
			CustomEvent customEvent = new CustomEvent("homeScreenMountainViewed");
			customEvent.Add("mountainID", mountainID.ToString());
			customEvent.Add("fractionComplete", fractionComplete);
			customEvent.Add("dateViewed", DateTime.Now.ToShortDateString());
			customEvent.Add("previouslyCompleted", previouslyCompleted);
			Record(customEvent);
		}
	}
}

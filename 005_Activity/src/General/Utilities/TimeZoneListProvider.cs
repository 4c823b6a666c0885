/*
 * Keeps one time zone list for the whole app in a static field, fetched through PortalService.
 * InitializeAndCacheTimeZoneList requests the list only while nothing is cached, and the callback
 * stores the response. Until then the instance methods report the list as unavailable and return
 * empty results. Each entry maps a key to a tuple whose Item1 is the display text.
 */
using WCF;
using System.Collections.Generic;
using OBTENEX.Portal.Contract.WCFModels;
using TMPro;
using UnityEngine;

namespace General.Utilities
{
	public class TimeZoneListProvider
	{
		/// <summary>
		/// Static, so every instance reads the same cache; null means the list has not been stored
		/// yet.
		/// </summary>
		private static Dictionary<string, System.Tuple<string, System.TimeSpan>> _cachedTimeZoneList = null;
		
		public static void InitializeAndCacheTimeZoneList()
		{
			if (_cachedTimeZoneList == null)
				Globals.Singleton<PortalService>.Instance.GetTimeZoneList(OnGetTimeZoneListComplete);
		}

		private static void OnGetTimeZoneListComplete(Status status, WCFTimeZoneResponse response)
		{
			if (response == null)
			{
				Debug.LogWarning(
					$"TimeZoneListProvider: failed to get time zones (status: {status}); will retry on next initialize");
				return;
			}

			_cachedTimeZoneList = response.TimeZones;
		}

		public bool GetTimeZoneListFromPortal(out Dictionary<string, System.Tuple<string, System.TimeSpan>> timeZoneList)
		{
			if (_cachedTimeZoneList == null)
			{
				Debug.LogWarning("Time zone list is not available");
				timeZoneList = new Dictionary<string, System.Tuple<string, System.TimeSpan>>();
				return false;
			}

			// The cached dictionary itself is handed out, so changes the caller makes alter the
			// shared list.
			timeZoneList = _cachedTimeZoneList;
			return true;
		}


		public string GetTimeZoneValueFromKey(string key)
		{
			if (_cachedTimeZoneList != null && _cachedTimeZoneList.ContainsKey(key))
			{
				return _cachedTimeZoneList[key].Item1;
			}

			return string.Empty;
		}


		public string GetTimeZoneKeyFromValue(string value)
		{
			if (_cachedTimeZoneList == null)
			{
				return string.Empty;
			}

			// Linear scan: if several keys share a display text, the first in enumeration order
			// wins.
			foreach (var pair in _cachedTimeZoneList)
			{
				if (pair.Value.Item1 == value)
				{
					return pair.Key;
				}
			}

			return string.Empty;
		}


		public List<TMP_Dropdown.OptionData> LazyGetTimeZoneOptions(string backupUserTimeZone)
		{
			
			// A fresh instance still reads the static cache.
			TimeZoneListProvider timeUtility = new TimeZoneListProvider();
			bool hasTimeZones = timeUtility.GetTimeZoneListFromPortal(out var timeZoneList);
			List<TMP_Dropdown.OptionData> timeZones = new List<TMP_Dropdown.OptionData>();
			if (hasTimeZones)
			{
				foreach (var timezone in timeZoneList)
				{
					TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(timezone.Value.Item1);
					timeZones.Add(option);
				}
			}
			else
			{
				// Without a cached list, the dropdown holds only the caller's fallback text.
				TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData()
				{
					text = backupUserTimeZone
				};
				timeZones.Add(option);
			}

			return timeZones;
		}
	}
}

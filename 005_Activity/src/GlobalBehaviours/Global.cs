/*
 * Static shortcuts to the user settings held by AppSettings. HasUserSettings checks both levels
 * first, because the other accessors read AppSettings.Instance directly, and Pain tolerates only a
 * null UserSettings.
 */
using General;
using General.Globals;
using UnityEngine;
using General.Localization;
using General.Save;
using General.Pain;

namespace GlobalBehaviours
{
	public class Global : Singleton<Global>
	{
		public static UserSettings UserSettings => AppSettings.Instance.UserSettings;
		public static bool HasUserSettings => AppSettings.Instance != null && AppSettings.Instance.UserSettings != null;
		public static SyncedUserSaveData SyncedUserSaveData => UserSettings.SyncedUserSaveData;
		public static PainManager Pain => UserSettings?.Pain;
	}
}

/*
 * Tells which runtime the app is on by comparing Application.platform with fixed sets of
 * RuntimePlatform values.
 */
using UnityEngine;

namespace General.Utilities
{
	public static class Platform
	{
		public static bool IsWindows => Application.platform == RuntimePlatform.WindowsPlayer ||
		                                Application.platform == RuntimePlatform.WindowsEditor;

		public static bool IsMacOS => Application.platform == RuntimePlatform.OSXEditor ||
		                              Application.platform == RuntimePlatform.OSXPlayer;

		public static bool Is_iOS => Application.platform == RuntimePlatform.IPhonePlayer;

		/// <summary>
		/// Only the Windows and macOS editors count here.
		/// </summary>
		public static bool IsEditor => Application.platform == RuntimePlatform.WindowsEditor ||
		                               Application.platform == RuntimePlatform.OSXEditor;

		public static bool SupportsApplicationQuit => SupportsApplicationQuitOn(Application.platform);

		/// <summary>
		/// True only for the Windows and macOS editors and players; every other platform, mobile
		/// included, returns false.
		/// </summary>
		public static bool SupportsApplicationQuitOn(RuntimePlatform platform)
		{
			return platform == RuntimePlatform.WindowsEditor ||
			       platform == RuntimePlatform.WindowsPlayer ||
			       platform == RuntimePlatform.OSXEditor ||
			       platform == RuntimePlatform.OSXPlayer;
		}
	}
}

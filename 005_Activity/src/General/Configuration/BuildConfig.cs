/*
 * Reads and rewrites a JSON resource that holds a build timestamp and a build number. GetConfig
 * loads it through Resources. SaveBuildConfig and ResetBuildConfigDefault load the current file,
 * overwrite both fields and write the JSON back to the path under Assets/Resources.
 */
using System;
using System.IO;
using UnityEngine;

namespace General.Configuration
{
    [Serializable]
    public class BuildConfig
    {
        /// <summary>
        /// Resources.Load expects a path relative to a Resources folder with no extension, so
        /// FullFilePath adds both the Assets/Resources prefix and ".json".
        /// </summary>
        private static string _buildConfigFilePath = "buildConfig/buildConfig";

        public static string FullFilePath => "Assets/Resources/" + _buildConfigFilePath + ".json";

        public string buildTimeStamp;
        public int buildNumber;

        public static BuildConfig GetConfig()
        {
            TextAsset txt = Resources.Load<TextAsset>(_buildConfigFilePath);
            if (txt != null)
            {
                return JsonUtility.FromJson<BuildConfig>(txt.text);
            }

            Debug.LogError("No buildConfig file found at " + _buildConfigFilePath);
            // When the resource is missing, the error is logged and callers receive null.
            return null;
        }

        public static void SaveBuildConfig(int buildNumber)
        {
            string timestamp = GetTimestamp();
            SetBuildConfig(timestamp, buildNumber);
            Debug.Log("Build config timestamp: " + timestamp);
        }

        public static void ResetBuildConfigDefault()
        {
            SetBuildConfig("NoTimeStamp-Editor", 0);
        }

        private static void SetBuildConfig(string buildTimestamp, int buildNumber)
        {
            // Unlike GetConfig, this method does not check for a missing resource, so in that case
            // resourceTxt is null and reading its text throws.
            TextAsset resourceTxt = Resources.Load<TextAsset>(_buildConfigFilePath);
            BuildConfig buildInfo = JsonUtility.FromJson<BuildConfig>(resourceTxt.text);
            buildInfo.buildTimeStamp = buildTimestamp;
            buildInfo.buildNumber = buildNumber;
            string timeStampJson = JsonUtility.ToJson(buildInfo);
            // The false argument makes the writer truncate the file rather than append to it.
            StreamWriter writer = new StreamWriter("Assets/Resources/" + _buildConfigFilePath + ".json", false);
            writer.WriteLine(timeStampJson);
            writer.Close();
        }

        private static string GetTimestamp()
        {
            DateTime now = System.DateTime.Now;
            // Formats local time as year.month.day-hour:minute and pads every part after the year
            // to two digits, so a month of 3 and a minute of 5 are written as 03 and 05.
            return string.Format("{0}.{1:D2}.{2:D2}-{3:D2}:{4:D2}", new object[]
            {
                now.Date.Year, now.Date.Month, now.Date.Day, now.TimeOfDay.Hours, now.TimeOfDay.Minutes
            });
        }
    }
}

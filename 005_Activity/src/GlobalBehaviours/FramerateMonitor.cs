/*
 * Measures frame rate from unscaled frame times and totals, for each scene, how long it stayed
 * below 25 FPS. Update feeds a half-second averaging window. After a three-second grace period
 * following each load, it also adds the frame time to the level total and the low-FPS total. The
 * sceneLoaded handler reports the finished scene's totals in info mode, then resets them for the
 * new active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GlobalBehaviours
{
	public class FramerateMonitor : MonoBehaviour
	{
		private const float WarningTimeThreshold = 3f;

		private const float FPSUpdateInterval = 0.5f;
		private const float FPSWarningThreshold = 25f;
		private const float StartBufferTime_s = 3f;

		private float _fpsTimeLeftBeforeUpdate = FPSUpdateInterval;
		private float _fps;
		private float _fpsAccumulated;
		private float _fpsFramesCount;
		
		private string _levelName;
		private float _lowFpsTotalTime;
		private float _timeInLevel;

		private void Awake()
		{
			SetDataForNewLevel();
		}
		
		private void OnEnable()
		{
			SceneManager.sceneLoaded += OnSceneLoaded;
		}
		
		private void Update()
		{
			UpdateFPS();
			
			//Buffer to ignore level loading lag spikes 
			if (Time.timeSinceLevelLoad < StartBufferTime_s) 
				return;
				
			_timeInLevel += Time.unscaledDeltaTime;
			// The half-second window closes well inside the three-second grace period, so _fps has
			// already been computed once counting starts.
			if (_fps < FPSWarningThreshold)
				_lowFpsTotalTime += Time.unscaledDeltaTime;
		}

		private void OnDisable()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}
		
		public int FPS => Mathf.RoundToInt(_fps);
		
		private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
		{
			if (GlobalBehaviour.Instance.DebugHelper.EnableInfoMode)
			{
				if(_lowFpsTotalTime > WarningTimeThreshold)
					Debug.LogWarning($"FramerateMonitor - Low FPS in {_levelName} | Low FPS Time: {_lowFpsTotalTime} | Level Time: {_timeInLevel}");
				else
					Debug.Log($"FramerateMonitor - FPS OK in Level {_levelName} | Level Time: {_timeInLevel}");
			}
			
			SetDataForNewLevel();
		}

		private void UpdateFPS()
		{
			_fpsTimeLeftBeforeUpdate -= Time.unscaledDeltaTime;
			// Each frame adds its instantaneous rate, so the window value is a mean of per-frame
			// rates: frames of 0.02 s and 0.04 s give (50 + 25) / 2 = 37.5.
			_fpsAccumulated += 1 / Time.unscaledDeltaTime;
			++_fpsFramesCount;
			
			if (_fpsTimeLeftBeforeUpdate <= 0.0) {
				_fps = _fpsAccumulated / _fpsFramesCount;
				_fpsTimeLeftBeforeUpdate = FPSUpdateInterval;
				_fpsAccumulated = 0f;
				_fpsFramesCount = 0f;
			}
		}

		private void SetDataForNewLevel()
		{
			_levelName = SceneManager.GetActiveScene().name;
			_lowFpsTotalTime = 0f;
			_timeInLevel = 0f;
		}
	}
}

/*
 * Seeds UnityEngine.Random with 42 unless the debug helper asks for randomizing; in that case Day
 * × Month × Year + Hour + Second + Millisecond of local time becomes the seed and OnSeedChanged is
 * raised.
 */
using System;
using UnityEngine;

namespace GlobalBehaviours
{
	public static class RandomSeedInitializer
	{
		public static event Action<int> OnSeedChanged;

		public static int Seed = 42;

		public static void InitRandomState()
		{
			if (General.Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.RandomizeSeed) { 
				DateTime seedTime = DateTime.Now;
				Seed = (seedTime.Day * seedTime.Month * seedTime.Year) +
				       (seedTime.Hour + seedTime.Second + seedTime.Millisecond);
				OnSeedChanged?.Invoke(Seed);
			}
			UnityEngine.Random.InitState(Seed);
			Debug.Log($"Initialized random state with seed {Seed}");
		}
	}
}

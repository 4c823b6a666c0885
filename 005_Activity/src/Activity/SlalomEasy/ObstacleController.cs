/*
 * Configures and drives the obstacle generators that line the ski splines. Prepare first writes
 * spacing and side offsets from a SlalomConfigMapper into each generator's spot groups. It then
 * activates the generators fed by a possible spline, spawns their dodge obstacles and reports
 * progress frame by frame. After that, every spline change turns on obstacles for generators on
 * splines connected to the current one, and after a delay turns off those outside the
 * current-and-connected set; _generatorsEnabled is the shared record of that set, and Reset
 * rebuilds it along with every reward and obstacle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.DevTools;
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.SlalomEasy
{
	public class ObstacleController : ValvotixMonoBehaviour
	{
		[FindInScene]
		private SplineKnower _splineKnower;

		[SerializeField]
		private Transform _obstacleGeneratorRoot;

		[SerializeField]
		private Transform _gateGeneratorsRoot;

		[SerializeField]
		private Transform _slalomGeneratorsRoot;

		[SerializeField]
		private Transform _rockGeneratorsRoot;

		[SerializeField]
		private Transform _treeGeneratorsRoot;

		[SerializeField]
		private Transform _squatGeneratorsRoot;
		
		/// <summary>
		/// Generators listed here get their spacing stretched by EasyGeneratorDistMultiplier and
		/// their side offset shrunk by EasyGeneratorSideMultiplier in SetGeneratorParameters.
		/// </summary>
		[SerializeField]
		private CurvyGenerator[] _easyGenerators;

		private const float EasyGeneratorDistMultiplier = 1.1f;
		private const float EasyGeneratorSideMultiplier = 0.85f;

		/// <summary>
		/// Generators whose obstacles were last switched on; Prepare, DisableUnusedObstacles and
		/// Reset replace it wholesale, and it decides which generators get switched off next.
		/// </summary>
		private List<CurvyGenerator> _generatorsEnabled = new List<CurvyGenerator>();

		/// <summary>
		/// Every distance region spans its lower bound plus this much, so a minimum of 10 becomes a
		/// 10 to 15 region.
		/// </summary>
		private const float DistVariability = 5f;
		private const float MaxAdditionalGateSpacing = 3.5f;
		private const float MaxAdditionalSlalomSpacing = 2f;
		private const float AdditionalSlalomDist = 5f;

		protected override void Awake()
		{
			base.Awake();
			// Each spline change runs the enable and disable pass below.
			_splineKnower.OnSplineChanged += EnableUpcomingObstacles;
		}

		/// <summary>
		/// A coroutine that yields a frame after each heavy step so loading spreads across frames;
		/// isCompletedCallback fires only after the final progress report.
		/// </summary>
		public IEnumerator Prepare(SlalomConfigMapper configs, System.Action<float, bool> progressCallback, System.Action<bool> isCompletedCallback)
		{
			SetObstacleConfigs(configs);
			yield return null;

			// Inactive generators are included so hidden ones are still found; the filter keeps
			// those whose input spline the SplineKnower lists as possible.
			_generatorsEnabled = _obstacleGeneratorRoot.GetComponentsInChildren<CurvyGenerator>(true).Where(g =>
			{
				return _splineKnower.PossibleSplines.Contains(g.GetComponentInChildren<InputSplinePath>().Spline);
			}).ToList();

			// One step per generator plus a final cleanup step: with three generators the callback
			// receives 0.25, 0.5, 0.75, then 1 with the done flag set.
			int numSteps = _generatorsEnabled.Count + 1;
			int stepsComplete = 0;
			foreach (CurvyGenerator generator in _generatorsEnabled)
			{
				generator.gameObject.SetActive(true);
				yield return null;

				foreach (DodgeObstacle dodge in generator.GetComponentsInChildren<DodgeObstacle>())
				{
					dodge.SpawnObstacle();
				}

				stepsComplete++;
				progressCallback?.Invoke(stepsComplete / (float)numSteps, false);
			}
			yield return null;

			// Runs only after every generator has been activated, because GetGeneratorsForSplines
			// skips inactive ones; it narrows the set to the current spline and its connections
			// and switches the rest off with no delay.
			DisableUnusedObstacles();
			yield return null;

			stepsComplete++;
			progressCallback?.Invoke(stepsComplete / (float)numSteps, true);
			isCompletedCallback?.Invoke(true);
		}

		/// <summary>
		/// Without the includeInactive flag only active generators are returned; a generator
		/// matches when the spline of its first InputSplinePath child is in the list.
		/// </summary>
		private List<CurvyGenerator> GetGeneratorsForSplines(List<CurvySpline> splines)
		{
			return _obstacleGeneratorRoot.GetComponentsInChildren<CurvyGenerator>().
				Where(g => splines.Any(s => s == g.GetComponentInChildren<InputSplinePath>().Spline)).ToList();
		}

		/// <summary>
		/// Waits out the delay, then toggles the DisableGameObject components under the generator's
		/// CreateGameObject one per frame; the Where drops entries whose GameObject has been
		/// destroyed.
		/// </summary>
		private IEnumerator SetObstaclesEnabledCoroutine(CurvyGenerator generator, bool enable, float delay = 0f)
		{
			yield return new WaitForSeconds(delay);
			foreach(DisableGameObject d in generator.GetComponentInChildren<CreateGameObject>(true).GetComponentsInChildren<DisableGameObject>(true).
				Where(d => d.gameObject))
			{
				d.SetEnabled(enable);
				yield return null;
			}
		}

		/// <summary>
		/// Disabling uses a 2 second delay while enabling starts at once; both run as coroutines,
		/// so Reset's StopAllCoroutines cancels any still pending.
		/// </summary>
		public void EnableUpcomingObstacles()
		{
			DisableUnusedObstacles(2f);
			foreach (CurvyGenerator g in GetGeneratorsForSplines(_splineKnower.GetConnectedSplines(_splineKnower.CurrentSpline)))
			{
				StartCoroutine(SetObstaclesEnabledCoroutine(g, true, 0f));
			}
		}

		/// <summary>
		/// The record is replaced with the new set straight away, even while the disables are still
		/// waiting on their delay.
		/// </summary>
		private void DisableUnusedObstacles(float delay = 0f)
		{
			List<CurvyGenerator> newGenerators = GetGeneratorsForSplines(_splineKnower.GetSplineAndConnected());
			foreach (CurvyGenerator g in _generatorsEnabled.Where(g => !newGenerators.Contains(g)))
			{
				StartCoroutine(SetObstaclesEnabledCoroutine(g, false, delay));
			}

			_generatorsEnabled = new List<CurvyGenerator>(newGenerators);
		}

		/// <summary>
		/// Gates and slaloms use the weight shift distance and amount, rocks and trees half that
		/// distance, and squat obstacles their own distance.
		/// </summary>
		private void SetObstacleConfigs(SlalomConfigMapper configs)
		{
			SetGateSpacing(configs.DistBetweenWeightShifts, configs.WeightShiftAmt);
			SetSlalomSpacing(configs.DistBetweenWeightShifts, configs.WeightShiftAmt);
			SetRockSpacing(configs.DistBetweenWeightShifts);
			SetTreeSpacing(configs.DistBetweenWeightShifts);
			SetSquatSpacing(configs.DistBetweenSquats);
		}

		private void SetGateSpacing(float minDist, float maxShift)
		{
			// With minDist 10 and maxShift 0.5 the distance is 10 to 15 and the side offset 1 to
			// 2.75; Mathf.Lerp clamps maxShift to 0..1, so the offset tops out at 1 to 4.5.
			FloatRegion distRegion = new FloatRegion(minDist, minDist + DistVariability);
			float shiftDist = Mathf.Lerp(0f, MaxAdditionalGateSpacing, maxShift);
			FloatRegion shiftRegion = new FloatRegion(1f, 1f + shiftDist);
			
			foreach (var generator in _gateGeneratorsRoot.GetComponentsInChildren<CurvyGenerator>(true).Where(g =>
			{
				return _splineKnower.PossibleSplines.Contains(g.GetComponentInChildren<InputSplinePath>().Spline);
			}))
			{
				SetGeneratorParameters(generator, distRegion, shiftRegion);
			}
		}

		private void SetSlalomSpacing(float minDist, float maxShift)
		{
			// Slaloms sit 5 further apart than gates: minDist 10 and maxShift 0.5 give a distance
			// of 15 to 20 and an offset of 0.75 to 1.75.
			FloatRegion distRegion = new FloatRegion(minDist + AdditionalSlalomDist, minDist + AdditionalSlalomDist + DistVariability);

			float shiftDist = Mathf.Lerp(0f, MaxAdditionalSlalomSpacing, maxShift);
			FloatRegion shiftRegion = new FloatRegion(0.75f, 0.75f + shiftDist);
			foreach (var generator in _slalomGeneratorsRoot.GetComponentsInChildren<CurvyGenerator>(true).Where(g =>
			{
				return _splineKnower.PossibleSplines.Contains(g.GetComponentInChildren<InputSplinePath>().Spline);
			}))
			{
				SetGeneratorParameters(generator, distRegion, shiftRegion);
			}
		}

		private void SetRockSpacing(float minDist)
		{
			// Half distance with no side change: minDist 10 gives 5 to 10.
			FloatRegion distRegion = new FloatRegion(minDist / 2, minDist / 2 + DistVariability);
			foreach (var generator in _rockGeneratorsRoot.GetComponentsInChildren<CurvyGenerator>(true).Where(g =>
			{
				return _splineKnower.PossibleSplines.Contains(g.GetComponentInChildren<InputSplinePath>().Spline);
			}))
			{
				SetGeneratorParameters(generator, distRegion);
			}
		}

		private void SetTreeSpacing(float minDist)
		{
			FloatRegion distRegion = new FloatRegion(minDist / 2, minDist / 2 + DistVariability);
			foreach (var generator in _treeGeneratorsRoot.GetComponentsInChildren<CurvyGenerator>(true).Where(g =>
			{
				return _splineKnower.PossibleSplines.Contains(g.GetComponentInChildren<InputSplinePath>().Spline);
			}))
			{
				SetGeneratorParameters(generator, distRegion);
			}
		}

		private void SetSquatSpacing(float minDist)
		{
			FloatRegion distRegion = new FloatRegion(minDist, minDist + DistVariability);
			foreach (var generator in _squatGeneratorsRoot.GetComponentsInChildren<CurvyGenerator>(true).Where(g =>
			{
				return _splineKnower.PossibleSplines.Contains(g.GetComponentInChildren<InputSplinePath>().Spline);
			}))
			{
				SetGeneratorParameters(generator, distRegion);
			}
		}

		public void Reset()
		{
			// Pending coroutines are stopped first so a delayed toggle cannot undo the states set
			// below.
			StopAllCoroutines();

			List<CurvySpline> splines = _splineKnower.GetSplineAndConnected();
			List<CurvyGenerator> generators = GetGeneratorsForSplines(splines);
			// Every DisableGameObject, inactive ones included, ends up enabled exactly when its
			// parent generator is on the current spline or a connected one.
			foreach (DisableGameObject d in _obstacleGeneratorRoot.GetComponentsInChildren<DisableGameObject>(true))
			{
				bool isEnabled = generators.Contains(d.GetComponentInParent<CurvyGenerator>());
				d.SetEnabled(isEnabled);
			}

			_generatorsEnabled = new List<CurvyGenerator>(generators);

			// Rewards and obstacles are found across the whole scene, not just under this
			// controller's roots.
			foreach (Reward reward in FindObjectsByType<Reward>(FindObjectsInactive.Include, FindObjectsSortMode.None))
			{
				reward.Reset();
			}

			foreach (Obstacle obstacle in FindObjectsByType<Obstacle>(FindObjectsInactive.Include, FindObjectsSortMode.None))
			{
				obstacle.Reset();
			}

			// DodgeSuccessTriggers are reset like the other types, including inactive objects.
			foreach (DodgeSuccessTrigger dodge in FindObjectsByType<DodgeSuccessTrigger>(FindObjectsInactive.Include, FindObjectsSortMode.None))
			{
				dodge.Reset();
			}

			foreach (SquatObstacle squatObstacle in FindObjectsByType<SquatObstacle>(FindObjectsInactive.Include, FindObjectsSortMode.None))
			{
				squatObstacle.Reset();
			}
		}

		private bool IsEasyGenerator(CurvyGenerator generator) => _easyGenerators.Contains(generator);

		private void SetGeneratorParameters(CurvyGenerator generator, FloatRegion distBetween, FloatRegion translation = default)
		{
			// Mirrored offset for groups on the other side: 1 to 2.75 becomes -2.75 to -1.
			FloatRegion oppositeTranslation = new FloatRegion(-translation.To, -translation.From);
			foreach (CGBoundsGroup group in generator.GetComponentInChildren<BuildVolumeSpots>(true).Groups)
			{
				// For easy generators a 10 to 15 distance becomes 11 to 16.5, and a 1 to 2.75
				// offset becomes 0.85 to 2.3375.
				if (IsEasyGenerator(generator))
				{
					FloatRegion additionalDist = distBetween;

					additionalDist.From *= EasyGeneratorDistMultiplier;
					additionalDist.To *= EasyGeneratorDistMultiplier;
					group.SpaceAfter = additionalDist;

					// A zero translation, which rocks, trees and squats get by omitting it, leaves
					// each group's existing offset untouched.
					if (!Mathf.Approximately(translation.From, 0f) || !Mathf.Approximately(translation.To, 0f))
					{
						// The group keeps its side: a positive current From takes the positive
						// region, and anything else takes the mirrored one.
						FloatRegion additionalTranslation = group.TranslationX.From > 0f ? translation : oppositeTranslation;
						additionalTranslation.From *= EasyGeneratorSideMultiplier;
						additionalTranslation.To *= EasyGeneratorSideMultiplier;

						group.TranslationX = additionalTranslation;
					}
				}
				else
				{
					group.SpaceAfter = distBetween;

					if (!Mathf.Approximately(translation.From, 0f) || !Mathf.Approximately(translation.To, 0f))
					{
						group.TranslationX = group.TranslationX.From > 0f ? translation : oppositeTranslation;
					}
				}
			}

			// Rebuilds the generator so the new spacing and offsets take effect.
			generator.Refresh(false);
		}
		
		
	}
}

using GlobalBehaviours.Debugging;
using General.Globals;
using InputValvotix;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Sensor = InputValvotix.MoveNet.Sensor;
using Debug = UnityEngine.Debug;

namespace General.Performance
{
    // Dynamically changes the resolution of the screen depending on the current pose-tracking and graphics FPS.
    public class AdaptiveResolution : ValvotixMonoBehaviour
	{
		
		// Laptop version

		// The highest normalized resolution scale that's acceptable on any laptop. It's primarily
		// used to stop the resolution from getting as high as it would if we let it run as high
		// as DPI would allow.
		const float LaptopMaxResScale = 1f;

		// The ratio of resolution to the max resolution at which the game won't be ugly but
		// will still be playable.
		const float LaptopMediumResScale = 0.70f;

		// The minimum resolution. Going below this leads it to being ugly.
		const float LaptopMinResScale = 0.45f;

		// A middle resolution scale at and above which increases are stricter, to prevent constant
		// stuttering.
		const float ResScaleForStricterIncreases = 0.65f;
		
		
		// Mobile version.

		// The maximum resolution scale for any mobile device.
		const float TabletMobileMaxScale = 1f;

		// The resolution scale that's acceptable on mobile devices.
		const float TabletMobileMediumResScale = 0.45f;

		// The minimum resolution scale for any mobile device.
		const float TabletMobileMinResScale = 0.35f;



		// How much the resolution scale changes by, it's very granular.
		const float DecreaseDeltaResScale = 0.05f;
		/// <summary>
		/// Equal step sizes mean a decrease followed by an increase returns to the same scale,
		/// apart from float rounding.
		/// </summary>
		const float IncreaseDeltaResScale = 0.05f;
		
		
		// The range of Move Net FPS that's taken as good when the resolution should be lowered.
		const float LaptopMinPoseFpsTargetForLowRes = 10f;
		const float LaptopMaxPoseFpsTargetForLowRes = 13f;

		// The range of Move Net FPS that's taken as good when the resolution is in medium range.
		const float LaptopMinPoseFpsTargetForMediumRes = 13f;
		const float LaptopMaxPoseFpsTargetForMediumRes = 20f;

		// The range of Move Net FPS that's taken as good when the resolution really doesn't need
		// to be lowered, because FPS isn't too bad in this range.
		const float LaptopMinPoseFpsTargetForHighRes = 20f;
		const float LaptopMaxPoseFpsTargetForHighRes = 25f;

		// Same as above, but for iPad.
		const float IpadMinPoseFpsTargetForLowRes = 25f;
		/// <summary>
		/// On tablets and phones the low and medium bands keep the minimum at 25, while the high
		/// band has no upper limit, so pose FPS alone never triggers an increase at high scale.
		/// </summary>
		const float IpadMaxPoseFpsTargetForLowRes = 25f;
		const float IpadMinPoseFpsTargetForMediumRes = 25f;
		const float IpadMaxPoseFpsTargetForMediumRes = 26f;
		const float IpadMinPoseFpsTargetForHighRes = 25f;
		const float IpadMaxPoseFpsTargetForHighRes = float.MaxValue;

		/// <summary>
		/// Dividing the real DPI by this gives the factor applied on mobile. Example: 264 DPI gives
		/// 0.264, times a scale of 0.45 gives 0.1188.
		/// </summary>
		const float MobileFixedTargetDPI = 1000f; // arbitrary could be any reference. 1000 gives us integer DPI calcs

		private const float MinReasonableMobileDPI = 120f;   // sane lower bound for modern tablets/phones
		private const float MaxReasonableMobileDPI = 600f;   // sane upper bound

		// The graphics FPS range outside of which the resolution is changed.
		const float MinGraphicsFpsTarget = 26;
		const float MaxGraphicsFpsTarget = 28;

		const float FallbackMobileDPI = 132f; // typical iPad DPI baseline
		private float _mobileDPI;
		private bool _savedDPI;

		/// <summary>
		/// In seconds of unscaled time. Decreases react faster than increases, so a slow frame rate
		/// is fixed sooner than a good one is rewarded.
		/// </summary>
		const float DecreaseResTimeRequirement = 2f;
		const float IncreaseResTimeRequirement = 3f;

		/// <summary>
		/// Read once, when the component is created; later changes to InputManager.Sensor are not
		/// picked up.
		/// </summary>
		Sensor Sensor { get; } = Singleton<InputManager>.Instance.Sensor;

		float _resolutionScale = 1f;
		float _increaseResTimer;
		float _decreaseResTimer;

		bool _enabled = true;

		GraphicsMode _graphicsMode;

		float MaxResScale
		{
			get
			{
				if (ApplicationValvotix.IsLaptop)
				{
					return LaptopMaxResScale;
				}

				return TabletMobileMaxScale;
			}
		}

		float MediumResScale
		{
			get
			{
				if (ApplicationValvotix.IsLaptop)
				{
					return LaptopMediumResScale;
				}
				
				return TabletMobileMediumResScale;
			}
		}

		float MinResScale
		{
			get
			{
				if (ApplicationValvotix.IsLaptop)
				{
					return LaptopMinResScale;
				}
				
				return TabletMobileMinResScale;
			}
		}

		private void LateUpdate()
		{
			if (!_enabled)
			{
				return;   
			}

			// Timers are not advanced while unfocused, so background throttling cannot cause a
			// resolution drop.
			if (!Application.isFocused)
			{
				return;
			}

			float actualPoseFPS = Sensor.FPS;
			float graphicsFPS = DebugHelper.UnityFPS;
			
			GetPoseFpsTarget(out float minPoseFpsTarget, out float maxPoseFpsTarget);
			// The pose targets depend on the current scale band, so the same pose FPS can count as
			// low at one scale and acceptable at another.
			bool isLowPoseFps = actualPoseFPS < minPoseFpsTarget;
			bool isHighPoseFps = actualPoseFPS > maxPoseFpsTarget;
			bool isLowGraphicsFps = graphicsFPS < MinGraphicsFpsTarget;
			bool isHighGraphicsFps = graphicsFPS > MaxGraphicsFpsTarget;
			
			// Whether we (in the future) should change the resolution.
			bool shouldDecreaseRes = false;
			bool shouldIncreaseRes = false;
			
			// Prevent constant stuttering.
			if (_resolutionScale < ResScaleForStricterIncreases)
			{
				if (isLowPoseFps)
				{
					shouldDecreaseRes = true;
				}
				else if (isHighPoseFps)
				{
					shouldIncreaseRes = true;
				}
			}
			else if (Mathf.Approximately(_resolutionScale, ResScaleForStricterIncreases))
			{
				if (isLowPoseFps)
				{
					shouldDecreaseRes = true;
				}
				else if (isHighPoseFps && isHighGraphicsFps)
				{
					shouldIncreaseRes = true;
				}
			}
			else if (isLowPoseFps || isLowGraphicsFps)
			{
				shouldDecreaseRes = true;
			}
			else if (isHighPoseFps && isHighGraphicsFps)
			{
				shouldIncreaseRes = true;
			}

			// Keep track of whether we should be lowering the
			// resolution or raising it.
			if (shouldDecreaseRes)
			{
				_decreaseResTimer += Time.unscaledDeltaTime;
				_increaseResTimer = 0;
			}
			else if (shouldIncreaseRes)
			{
				_decreaseResTimer = 0;
				_increaseResTimer += Time.unscaledDeltaTime;
			}
			else
			{
				_decreaseResTimer = 0;
				_increaseResTimer = 0;
			}

			// If the FPS is bad (or good) for long enough, change the resolution.
			bool shouldSetNewResolution = false;
			float newResolutionScale = _resolutionScale;

			// Strictly greater than, so the condition must hold a little over 2 seconds in a row.
			// Any frame that falls into another branch resets the timer.
			if (_decreaseResTimer > DecreaseResTimeRequirement)
			{
				shouldSetNewResolution = true;
				newResolutionScale = _resolutionScale - DecreaseDeltaResScale;
			}
			else if (_increaseResTimer > IncreaseResTimeRequirement)
			{
				shouldSetNewResolution = true;
				newResolutionScale = _resolutionScale + IncreaseDeltaResScale;
			}
			
			if (shouldSetNewResolution)
			{
				// Clamping can leave the scale unchanged at the limit. SetResolutionScale is still
				// called, so the resolution is reapplied about every 2 or 3 seconds while pinned.
				float clampedNewResolutionScale = Mathf.Clamp(newResolutionScale, MinResScale, MaxResScale);
				SetResolutionScale(clampedNewResolutionScale);

				// Begin waiting to see if we should change the resolution
				// again.
				_decreaseResTimer = 0;
				_increaseResTimer = 0;
			}
		}

		void GetPoseFpsTarget(out float minPoseFpsTarget, out float maxPoseFpsTarget)
		{
			bool isLaptop = ApplicationValvotix.IsLaptop;
			
			// Bands around the medium scale. Laptop: below 0.65 is low, below 0.75 is medium, and
			// anything else is high. Mobile uses 0.40 and 0.50.
			if (_resolutionScale < (MediumResScale - DecreaseDeltaResScale))
			{
				if (isLaptop)
				{
					minPoseFpsTarget = LaptopMinPoseFpsTargetForLowRes;
					maxPoseFpsTarget = LaptopMaxPoseFpsTargetForLowRes;
				}
				else
				{
					minPoseFpsTarget = IpadMinPoseFpsTargetForLowRes;
					maxPoseFpsTarget = IpadMaxPoseFpsTargetForLowRes;
				}
			}
			else if (_resolutionScale < (MediumResScale + IncreaseDeltaResScale))
			{
				if (isLaptop)
				{
					minPoseFpsTarget = LaptopMinPoseFpsTargetForMediumRes;
					maxPoseFpsTarget = LaptopMaxPoseFpsTargetForMediumRes;
				}
				else
				{
					minPoseFpsTarget = IpadMinPoseFpsTargetForMediumRes;
					maxPoseFpsTarget = IpadMaxPoseFpsTargetForMediumRes;
				}
			}
			else
			{
				if (isLaptop)
				{
					minPoseFpsTarget = LaptopMinPoseFpsTargetForHighRes;
					maxPoseFpsTarget = LaptopMaxPoseFpsTargetForHighRes;
				}
				else
				{
					minPoseFpsTarget = IpadMinPoseFpsTargetForHighRes;
					maxPoseFpsTarget = IpadMaxPoseFpsTargetForHighRes;
				}
			}
		}

		// The main way to change the resolution.
		public void SetGraphicsMode(GraphicsMode mode)
		{
			_graphicsMode = mode;
			// Off only stops the adaptive loop. The platform setters below throw for Off, so this
			// call throws after _enabled has been set.
			_enabled = mode != GraphicsMode.Off;

			if (ApplicationValvotix.IsLaptop)
			{
				SetGraphicsSettingsForSceneForLaptop(mode);
			}
			else
			{
				SetGraphicsSettingsForIPad(mode);
			}
		}

		void SetResolutionScale(float resScale)
		{
			if (ApplicationValvotix.IsLaptop)
			{
				// Laptop scale is a fraction of the mode's maximum resolution. Example: 1920x1080
				// at 0.7 gives 1344x756, with truncation toward zero.
				Resolution maxRes = GetLaptopMaxResForGraphicsMode(_graphicsMode);
				Resolution resThisScale = new Resolution
				{
					width = (int)(maxRes.width * resScale),
					height = (int)(maxRes.height * resScale)
				};
				SetResolutionForLaptop(resThisScale);
			}
			else if (ApplicationValvotix.IsAndroid || ApplicationValvotix.IsIOS)
			{
				// For some reason just Screen.SetRes doesn't work with render scaling so we use this directly.
				QualitySettings.resolutionScalingFixedDPIFactor = resScale * GetMobileDPIFactor();
			}
			else
			{
				QualitySettings.resolutionScalingFixedDPIFactor = resScale;
			}

			// Stored only after the resolution is applied, so if applying it throws, the stored
			// scale stays as it was.
			_resolutionScale = resScale;
		}

		// Applies a resolution on laptops, in a fullscreen window.
		void SetResolutionForLaptop(Resolution res)
		{
			Screen.SetResolution(res.width, res.height, FullScreenMode.FullScreenWindow);
		}

		void SetGraphicsSettingsForSceneForLaptop(GraphicsMode mode)
		{
			switch (mode)
			{
				case GraphicsMode.High:
					SetResolutionScale(MaxResScale);
					break;
				case GraphicsMode.Low:
					// Low mode starts at the medium scale rather than the minimum, leaving the
					// adaptive loop room to go either way.
					SetResolutionScale(LaptopMediumResScale);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(mode), mode, message: null);
			}
		}
		
		Resolution GetLaptopMaxResForGraphicsMode(GraphicsMode mode)
		{
			Resolution res;

			switch (mode)
			{
				case GraphicsMode.High:
					res = GetLaptopMaxResHighGraphics();
					break;
				
				case GraphicsMode.Low:
					res = GetLaptopMaxResLowGraphics();
					break;
				
				default:
					throw new ArgumentOutOfRangeException(nameof(mode), mode, message: null);
			}

			return res;
		}

		// On mobile, sets the proper resolution for the given graphics mode.
		void SetGraphicsSettingsForIPad(GraphicsMode mode)
		{
			switch (mode)
			{
				case GraphicsMode.High:
					SetResolutionScale(MaxResScale);
					break;
				case GraphicsMode.Low:
					SetResolutionScale(TabletMobileMediumResScale);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(mode), mode, message: null);
			}
		}

		float GetMobileDPIFactor()
		{
			if (!_savedDPI)
			{
				_mobileDPI = Screen.dpi;

				// The first reading is cached for the component's lifetime. Values outside 120 to
				// 600, including 0 when unknown, are replaced by 132.
				if (_mobileDPI <= 0f || _mobileDPI < MinReasonableMobileDPI || _mobileDPI > MaxReasonableMobileDPI)
				{
					Debug.LogWarning($"AdaptiveResolution: unexpected Screen.dpi ({_mobileDPI}). Using fallback.");
					_mobileDPI = FallbackMobileDPI;
				}

				_savedDPI = true;
			}
            
			return _mobileDPI / MobileFixedTargetDPI;
		}

		// Sets the internal rendering resolution for converting to the Output/Screen resolution.
		void SetRenderPipelineRenderScale(float resScale)
		{
			UniversalRenderPipelineAsset renderPipelineAsset = (UniversalRenderPipelineAsset)GraphicsSettings.defaultRenderPipeline;
			renderPipelineAsset.renderScale = resScale;
		}

		static Resolution GetLaptopMaxResHighGraphics()
		{
			Resolution[] resolutions = Screen.resolutions;
			
			if (resolutions.Length == 0)
			{
				int dWidth  = Display.main.systemWidth;
				int dHeight = Display.main.systemHeight;

				if (dWidth > 0 && dHeight > 0)
				{
					Debug.LogWarning($"Screen.resolutions is empty, falling back to Display.main ({dWidth}x{dHeight})");
					return new Resolution { width = dWidth, height = dHeight };
				}

				// Final fallback to mainWindowDisplayInfo
				DisplayInfo info = Screen.mainWindowDisplayInfo;
				if (info.width > 0 && info.height > 0)
				{
					Debug.LogWarning($"Screen.resolutions and Display.main are empty, falling back to " +
					                 $"Screen.mainWindowDisplayInfo ({info.width}x{info.height})");
					return new Resolution { width = info.width, height = info.height };
				}

				// Resort to a sensible res like 1080p.
				// At least on Mac, this situation can happen if our user moves the game window to an external monitor
				// while the game is running, because Unity doesn't actually detect that moving.
				Debug.LogError("Screen.resolutions, Display.main, and Screen.mainWindowDisplayInfo all returned 0 — using backup values");
				return new Resolution { width = 1920, height = 1080 };
			}
			
			// The last entry of Screen.resolutions is used as the largest one.
			Resolution maxRes = resolutions[^1];

			if (ApplicationValvotix.IsMacOS)
			{
				// On Mac, screen resolution isn't circumscribed to native resolution, so we might want higher
				DisplayInfo info = Screen.mainWindowDisplayInfo;

				// Only width and height are overwritten; the refresh rate from the resolutions
				// list is kept.
				maxRes.height = info.height;
				maxRes.width = info.width;
			}

			return maxRes;
		}

		static Resolution GetLaptopMaxResLowGraphics()
		{
			// The low-graphics maximum is 1080 lines tall at the display's aspect ratio. Example:
			// 2560x1600 gives 1.6, so 1728x1080. A systemHeight of 0 makes this division
			// undefined.
			float ar = (float)Display.main.systemWidth / Display.main.systemHeight;

			Resolution lowResMax = new Resolution
			{
				height = 1080,
				width = Mathf.RoundToInt(1080 * ar)
			};

			return lowResMax;
		}
	}
}

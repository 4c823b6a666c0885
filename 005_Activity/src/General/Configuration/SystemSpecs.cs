/*
 * Captures hardware and OS details from Unity's SystemInfo and Screen as strings when constructed,
 * and ToWCF copies them into the portal contract model. GetSystemSpecs builds a separate
 * pipe-separated summary straight from SystemInfo and needs no instance. It adds the graphics API,
 * device type, platform and mobile flag. Both paths share GetHighestResolution.
 */
using System;
using System.Linq;
using General.Extensions;
using OBTENEX.Portal.Contract.WCFModels;
using UnityEngine;

namespace General.Configuration
{
	public class SystemSpecs
	{
		public string GraphicsDevice { get; set; }

		/// <summary>
		/// Except for GraphicsDevice, the captured values can only be set inside this class, so the
		/// constructor snapshot is what ToWCF sends.
		/// </summary>
		private string GraphicsMemorySize { get; set; }

		private string HighestResolution { get; set; }

		private string OperatingSystem { get; set; }

		private string Processor { get; set; }

		private string SystemMemorySize { get; set; }


		/// <summary>
		/// Values are read once here, and the object never rereads SystemInfo or Screen afterwards.
		/// </summary>
		public SystemSpecs()
		{
			GraphicsDevice = SystemInfo.graphicsDeviceName;

			// Unity reports both memory sizes as whole megabytes, which are stored as their
			// decimal text.
			GraphicsMemorySize = SystemInfo.graphicsMemorySize.ToString();

			HighestResolution = GetHighestResolution();

			OperatingSystem = SystemInfo.operatingSystem;

			Processor = SystemInfo.processorType;

			SystemMemorySize = SystemInfo.systemMemorySize.ToString();
		}

		public WCFSystemSpecs ToWCF()
		{
			return new WCFSystemSpecs
			{
				GraphicsDevice = GraphicsDevice,
				GraphicsMemorySize = GraphicsMemorySize,
				HighestResolution = HighestResolution,
				OperatingSystem = OperatingSystem,
				Processor = Processor,
				SystemMemorySize = SystemMemorySize
			};
		}

		public static string GetSystemSpecs()
		{
			return $"{SystemInfo.processorType} | " +
			       $"Mem: {SystemInfo.systemMemorySize} | " +
			       $"{SystemInfo.graphicsDeviceName} | " +
			       $"GraphicsMem: {SystemInfo.graphicsMemorySize} | " +
			       $"GraphicsAPI: {SystemInfo.graphicsDeviceType} | " +
			       $"{SystemInfo.operatingSystem} | " +
			       $"{GetHighestResolution()} | " +
			       $"DeviceType: {SystemInfo.deviceType} | " +
			       $"Platform: {Application.platform} | " +
			       $"IsMobile: {ApplicationValvotix.IsMobile}";
		}

		private static string GetHighestResolution()
		{
			Resolution[] resolutions = Screen.resolutions;
			// A null or empty resolution list yields "N/A" rather than letting Last() throw on an
			// empty array.
			if (resolutions.IsNullOrEmpty())
			{
				return "N/A";
			}

			// Takes the last entry as the highest without comparing sizes. A width of 1920 and a
			// height of 1080 give "1920x1080@" followed by the refresh rate ratio's text.
			Resolution highestResolution = resolutions.Last();
			return $"{highestResolution.width}x{highestResolution.height}@{highestResolution.refreshRateRatio}";
		}
	}
}

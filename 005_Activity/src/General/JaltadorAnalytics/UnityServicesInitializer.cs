using System;
using System.Threading.Tasks;
using General.Debugging;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using UnityEngine;

namespace General.JaltadorAnalytics
{
    public static class UnityServicesInitializer
    {
        /// <summary>
        /// Sets the environment name before initialising. Any call made after initialisation has
        /// started, including while it is still in progress, returns immediately.
        /// </summary>
        public static async Task Initialize()
        {
            //Already started (e.g. AnalyticsManager.InitializeAtAppStartup() during the
            //first loading screen). Repeat calls are safe no-ops so callers can init
            //opportunistically without worrying about ordering with other systems.
            if (UnityServices.State != ServicesInitializationState.Uninitialized)
                return;

            try
            {
                var options = new InitializationOptions();
                // Only the Live environment reports to "production"; every other build goes to
                // "qa".
                var production = DebugUtils.Environment == DebugUtils.EnvironmentType.Live;
                options.SetEnvironmentName(production ? "production" : "qa");
                await UnityServices.InitializeAsync(options);
            }
            catch (Exception e)
            {
                // The failure is logged and not rethrown, so callers carry on as though
                // initialisation completed.
                Debug.LogWarning(e);
            }
        }
    }
}

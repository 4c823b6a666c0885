// Stand-in for Unity Gaming Services' core package (Unity.Services.Core and .Environments), written from
// the callers in this repository: initialisation only records its state and the chosen environment; no
// service is contacted.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized,
    }

    public class InitializationOptions
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public InitializationOptions SetOption(string key, object value)
        {
            Values[key] = value;
            return this;
        }

        public bool TryGetOption<T>(string key, out T value)
        {
            if (Values.TryGetValue(key, out var found) && found is T typed)
            {
                value = typed;
                return true;
            }
            value = default;
            return false;
        }
    }

    public class ServicesInitializationException : Exception
    {
        public ServicesInitializationException() { }
        public ServicesInitializationException(string message) : base(message) { }
        public ServicesInitializationException(string message, Exception inner) : base(message, inner) { }
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; } = ServicesInitializationState.Uninitialized;

        /// <summary>The environment the last initialisation was given ("production" when none was set).</summary>
        public static string EnvironmentName { get; private set; }

        public static Task InitializeAsync() => InitializeAsync(new InitializationOptions());

        public static Task InitializeAsync(InitializationOptions options)
        {
            // State passes through Initializing to Initialized before this method returns and the
            // task is already complete, whereas Unity's initialisation finishes later, when the
            // returned task completes.
            State = ServicesInitializationState.Initializing;
            EnvironmentName = options != null && options.TryGetOption<string>(Environments.EnvironmentsOptionsExtensions.EnvironmentNameKey, out var name)
                ? name
                : "production";
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        internal const string EnvironmentNameKey = "com.unity.services.core.environment-name";

        public static InitializationOptions SetEnvironmentName(this InitializationOptions self, string environmentName)
        {
            if (string.IsNullOrEmpty(environmentName))
                throw new ArgumentException("The environment name cannot be empty.", nameof(environmentName));
            return self.SetOption(EnvironmentNameKey, environmentName);
        }
    }
}

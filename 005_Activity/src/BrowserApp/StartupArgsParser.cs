/*
 * Reads the portal URL, product version and an optional deep link from the command line, on
 * Windows only; elsewhere every property keeps its default of null or false. Each value comes from
 * the first argument that starts with its switch, with the switch text stripped. A missing portal
 * URL gets a placeholder and sets MissingPortalUrl, and a missing version becomes
 * "MissingVersion". URL checks only log errors, so a bad value is still stored.
 */
using System;
using System.Linq;
using General;
using UnityEngine;

namespace BrowserApp
{
    public class StartupArgsParser
    {
        private const string PortalUrlSwitch = "-portalurl=";
        private const string VersionSwitch = "-version=";
        private const string DeepLinkSwitch = "-deeplink=";

        public string PortalEnvironmentURL { get; private set; }
        public string ProductVersion { get; private set; }
        public string DeepLink { get; private set; }
        public bool MissingPortalUrl { get; private set; }

        public StartupArgsParser()
        {            
            if (ApplicationValvotix.IsWindows)
            {
                ParseCommandLineArguments();
            }
        }

        private void CheckPortalURL(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                Debug.LogErrorFormat("Invalid URL: {0}", url);
                return;
            }

            bool valid;
            if (url.Contains("jtxwebtest") || url.Contains("localhost"))
            {
                valid = uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp;
            }
            else
            {
                valid = uri.Scheme == Uri.UriSchemeHttps;
            }

            if (!valid)
            {
                Debug.LogErrorFormat("Protocol requirement not met for URL: {0}", url);
            }
        }

        private void ParseCommandLineArguments()
        {
            CommandLineArgsProvider commandLineArgsProvider = new CommandLineArgsProvider();
            Debug.LogFormat("Command line args ({0}): {1}", commandLineArgsProvider.NumArgs, commandLineArgsProvider.ArgsAsOneString);

            string portalUrlArg = commandLineArgsProvider.Args.FirstOrDefault(a => a.StartsWith(PortalUrlSwitch));
            if (string.IsNullOrEmpty(portalUrlArg))
            {
                Debug.LogError("PortalURL argument is missing");
                PortalEnvironmentURL = "https://portal_url_not_specified/";
                MissingPortalUrl = true;
            }
            else
            {
                // Strips the switch prefix; -version=1.2.3 gives 1.2.3 by the same rule below. A
                // bare -portalurl= yields an empty string, which CheckPortalURL then logs as an
                // invalid URL.
                PortalEnvironmentURL = portalUrlArg.Substring(PortalUrlSwitch.Length);
                CheckPortalURL(PortalEnvironmentURL);
            }

            string productVersionArg = commandLineArgsProvider.Args.FirstOrDefault(a => a.StartsWith(VersionSwitch));
            if (string.IsNullOrEmpty(productVersionArg))
            {
                Debug.LogError("Version argument is missing");
                ProductVersion = "MissingVersion";
            }
            else
            {
                ProductVersion = productVersionArg.Substring(VersionSwitch.Length);
            }

            // Optional: Support deep link passed as command line argument
            string deepLinkArg = commandLineArgsProvider.Args.FirstOrDefault(a => a.StartsWith(DeepLinkSwitch));
            if (!string.IsNullOrEmpty(deepLinkArg))
            {
                DeepLink = deepLinkArg.Substring(DeepLinkSwitch.Length);
                Debug.Log($"DeepLink argument found: {DeepLink}");
            }
        }
    }
}

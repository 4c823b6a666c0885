using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using General.Debugging;
using General.Utilities;

/// <summary>
/// This runtime reads no endpoint configuration file, so a configuration name stands for a plain
/// HTTP binding (HTTPS when the address is), and the address defaults to the portal's service
/// under the portal URL the launcher hands the game.
/// </summary>
public partial class PortalServiceClient
{
    private const string PortalServiceFilename = "Service.svc";

    private static EndpointAddress DefaultAddress => new EndpointAddress(UrlUtils.Combine(DebugUtils.PortalUrl, PortalServiceFilename));

    private static Binding BindingFor(string endpointConfigurationName, EndpointAddress address)
    {
        var secure = address.Uri.Scheme == Uri.UriSchemeHttps;
        return new BasicHttpBinding(secure ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
        {
            Name = endpointConfigurationName
        };
    }
}

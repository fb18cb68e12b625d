/*
 * Applies host network changes: a firewall rule for a port, the LAN adapter's IP settings, and a
 * self-signed SSL certificate bound to a port. Each method hands its work to NetSh or SelfSsl and
 * logs the outcome. Only NetShException or SelfSslException is caught and logged; any other
 * exception reaches the caller. The methods share no state and can be called in any order.
 */
using System.Globalization;
using System.Windows;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.ViewModel;

public static class NetworkHelper
{
    internal static void UpdateFirewall(int port, bool enabled)
    {
        // When the advanced firewall is not available, the method returns without changing
        // anything or logging.
        if (NetSh.IsAdvFirewallAvailable)
        {
            try
            {
                // open port for RJ45 & Wifi connections
                NetSh.SetAdvFirewall(port, enabled);
                Logger.Info(
                    CultureInfo.InvariantCulture,
                    "NetworkSettings: new firewall settings '{0} = {1}'",
                    port,
                    enabled ? "allow" : "deny");
            }
            catch (NetShException e)
            {
                // Only NetShException is absorbed here; other exception types propagate to the
                // caller.
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "NetworkSettings: failed to update firewall: " + e.Message);
            }
        }
    }

    internal static void UpdateIpConfig(bool isDhcp, string staticIpAddress, string staticNetworkMask, string staticDefaultGateway)
    {
        // Without a known LAN adapter name, no address change is attempted and only an error is
        // logged.
        if (NetSh.LanAdapterName != null)
        {
            // set network parameters
            try
            {
                NetSh.SetAddress(
                    NetSh.LanAdapterName,
                    isDhcp,
                    staticIpAddress,
                    staticNetworkMask,
                    staticDefaultGateway);
                // Logs the configuration read back from NetShConfig.Current rather than the
                // requested arguments.
                Logger.Info(
                    CultureInfo.InvariantCulture,
                    "NetworkSettings: new IP settings '{0}'",
                    NetShConfig.Current);
            }
            catch (NetShException e)
            {
                Logger.Error(
                    CultureInfo.InvariantCulture,
                    "NetworkSettings: failed to set network address: " + e.Message);
            }
        }
        else
        {
            Logger.Error("NetworkHelper.UpdateIpConfig: NetSh.LanAdapterName is null");
        }
    }

    internal static void InstallCertificate(int port)
    {
        // install self-signed SSL certificate
        try
        {
            // SelfSslException is logged and swallowed; other exceptions propagate.
            SelfSsl.InstallCertificate(port);
            Logger.Info(
                CultureInfo.InvariantCulture,
                "NetworkSettings: self-signed SSL certificate installed on port '{0}'",
                port);
        }
        catch (SelfSslException e)
        {
            Logger.Error(
                CultureInfo.InvariantCulture,
                "NetworkSettings: failed to install certificate firewall: " + e.Message);
        }
    }
}

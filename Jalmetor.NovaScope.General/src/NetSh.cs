using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// Network and firewall settings of Windows, through its netsh tool.
/// </summary>
public static class NetSh
{
    private static readonly Lazy<bool> AdvFirewall = new(() => TryRun("advfirewall show currentprofile", out _));

    /// <summary>
    /// True when the Windows firewall can be set through netsh.
    /// </summary>
    public static bool IsAdvFirewallAvailable => AdvFirewall.Value;

    /// <summary>
    /// The name of the wired network adapter, null if there is none.
    /// </summary>
    public static string? LanAdapterName => NetShConfig.LanAdapter?.Name;

    /// <summary>
    /// Opens the TCP port for incoming connections, or closes it again.
    /// </summary>
    /// <exception cref="NetShException">netsh refused the rule.</exception>
    public static void SetAdvFirewall(int port, bool enabled)
    {
        var rule = $"name=\"NOVAScope TCP {port}\"";
        // A rule that is not there cannot be deleted; that is no failure.
        TryRun($"advfirewall firewall delete rule {rule} protocol=TCP localport={port}", out _);
        if (enabled)
        {
            Run($"advfirewall firewall add rule {rule} dir=in action=allow protocol=TCP localport={port}");
        }
    }

    /// <summary>
    /// Gives the adapter its address from DHCP, or the static address, mask and gateway.
    /// </summary>
    /// <exception cref="NetShException">netsh refused the address.</exception>
    public static void SetAddress(string adapterName, bool isDhcp, string ipAddress, string networkMask, string defaultGateway)
    {
        Run(isDhcp
            ? $"interface ipv4 set address name=\"{adapterName}\" source=dhcp"
            : $"interface ipv4 set address name=\"{adapterName}\" source=static address={ipAddress} mask={networkMask} gateway={defaultGateway}");
    }

    internal static void Run(string arguments)
    {
        if (!TryRun(arguments, out string output))
        {
            throw new NetShException($"netsh {arguments}: {output.Trim()}");
        }
    }

    internal static bool TryRun(string arguments, out string output)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo("netsh", arguments)
            {
                UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true,
            })!;
            output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode == 0;
        }
        catch (Win32Exception e)
        {
            output = e.Message;
            return false;
        }
    }
}

/// <summary>
/// The current address settings of the wired network adapter.
/// </summary>
public sealed class NetShConfig
{
    private NetShConfig(NetworkInterface? adapter)
    {
        var properties = adapter?.GetIPProperties();
        var address = properties?.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
        IsDhcp = properties?.GetIPv4Properties()?.IsDhcpEnabled ?? false;
        IpAddress = address?.Address.ToString() ?? string.Empty;
        NetworkMask = address?.IPv4Mask.ToString() ?? string.Empty;
        DefaultGateway = properties?.GatewayAddresses.FirstOrDefault()?.Address.ToString() ?? string.Empty;
    }

    public static NetShConfig Current => new(LanAdapter);

    public bool IsDhcp { get; }

    public string IpAddress { get; }

    public string NetworkMask { get; }

    public string DefaultGateway { get; }

    internal static NetworkInterface? LanAdapter =>
        NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet);

    public override string ToString() =>
        $"dhcp={IsDhcp}, address={IpAddress}, mask={NetworkMask}, gateway={DefaultGateway}";
}

/// <summary>
/// netsh could not carry out a setting.
/// </summary>
public class NetShException : Exception
{
    public NetShException(string message)
        : base(message)
    {
    }
}

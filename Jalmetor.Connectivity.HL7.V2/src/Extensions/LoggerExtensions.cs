/*
 * Writes info-level log entries that mark the start and end of an interface call, with optional
 * detail given as alternating key and value strings after the interface name.
 */
using System;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.Connectivity.HL7.V2.Extensions;

internal static class LoggerExtensions
{
    internal static void LogInterfaceCalled(
        string interfaceName,
        params string[] args)
    {
        var message = "Interface: " + interfaceName + " called.";
        // An odd number of args appends no pairs at all, so only the header line is logged.
        if (args.Length % 2 == 0)
        {
            for (int i = 0; i < args.Length / 2; i++)
            {
                string key = args[i * 2];
                string value = args[i * 2 + 1] ?? "null";
                message += $"{Environment.NewLine}- {key}: {value}";
            }
        }
        Logger.Info(message);
    }
    
    internal static void LogInterfaceEnded(
        string interfaceName,
        params string[] args)
    {
        var message = "Interface: " + interfaceName + " ended.";
        if (args.Length % 2 == 0)
        {
            for (var i = 0; i < args.Length / 2; i++)
            {
                // Unlike the call entry, keys and non-null values are quoted here, so the pair
                // ("return", "Unknown") yields - "return": "Unknown".
                string key = "\"" + args[i * 2] + "\"";
                string value = args[i * 2 + 1] == null ? "null" : "\""  + args[i * 2 + 1] + "\"";
                message += $"{Environment.NewLine}- {key}: {value}";
            }
        }
        Logger.Info(message);
    }    
}

/*
 * Declares HL7 connection settings on top of IHisSettings. These cover the enable flag, remote and
 * local endpoints, timeouts, application and facility names, message directory and character set.
 */
using Jalmetor.Connectivity.Enums;
using Jalmetor.Connectivity.Interfaces;

namespace Jalmetor.Connectivity.HL7.V2.Interfaces;

public interface IHl7SettingsInterface : IHisSettings
{
    bool IsHl7Enabled { get; set; }
    string RemoteHostName { get; set; }
    int RemotePortNumber { get; set; }
    int LocalPortNumber { get; set; }
    int TimeoutListener { get; set; }
    int TimeoutSender { get; set; }
    string LocalApplication { get; set; }
    string LocalFacility { get; set; }
    string RemoteApplication { get; set; }
    string RemoteFacility { get; set; }

    string MessagesDirectoryPath { get; }

    ECharacterSet CharacterSet { get; set; }
}

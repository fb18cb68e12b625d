/*
 * System command codes for the expansion board. Each even value is a send and the next odd value
 * its matching receive, from the start/stop request through the self-test data.
 */
namespace Jalmetor.NovaScope.Hardware.ExpansionBoard
{
    public enum ESystemCommand
    {
        SendStartStopRequest = 0,
        ReceiveStartStopRequest = 1,
        SendSystemParameter = 2,
        ReceiveSystemParameter = 3,
        SendStatusRequest = 4,
        ReceiveStatus = 5,
        SendRelativeTimeRequest = 6,
        ReceiveRelativeTime = 7,
        SendVersionInfoRequest = 8,
        ReceiveVersionInfo = 9,
        SendFlashData = 10,
        ReceiveAckForFlashData = 11,
        SendFanControl = 12,
        ReceiveFanSettings = 13,
        SendSpeakerControl = 14,
        ReceiveSpeakerControlAck = 15,
        SendNurseRequest = 16,
        ReceiveNurseCallAck = 17,
        SendSelfTestRequest = 18,
        ReceiveSelfTestData = 19
    }
}

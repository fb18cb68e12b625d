/*
 * Hardware command codes, cast to a byte when a Message is built; most pair a send with the next
 * value's receive, but the resend pair is reversed.
 */
namespace Jalmetor.NovaScope.Hardware;

public enum EHwCommand
{
    SendSampleData = 0,
    ReceiveSampleData = 1,
    SendDeviceParam = 2,
    ReceiveDeviceParameter = 3,
    SendDeviceStateRequest = 4,
    ReceiveDeviceState = 5,
    SendLiteralCommand = 6,
    ReceiveLiteralCommand = 7,
    SendAnalogOutSettings = 16,
    ReceiveAnalogOutSettings = 17,
    SendAnalogInSettings = 18,
    ReceiveAnalogInSettings = 19,
    SendAnalogCalibrationCommand = 20,
    SendAnalogCalibrationData = 22,
    ReceiveAnalogCalibrationData = 23,
    ReceiveMessageResendRequest = 30,
    SendMessageResendRequest = 31
}

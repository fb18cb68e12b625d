namespace Jalmetor.NovaScope.Hardware.Ecg;

/// <summary>
/// Each value is the ASCII code of the letter in its trailing comment, sent as a command byte.
/// </summary>
internal enum EEcgCommand : byte
{
    SetBandwidth = 70, //F
    SetTransmissionFrequency = 83, //S
    SetWaveformAmplification = 65, //A
    BlockQrsDetectionOnInterference = 66, //B
    SetChannelSelection = 67, //C
    SetFilterLineFreq = 53, //5
    SetFilterEmg = 69, //E
    SetCalibration = 75, //K
    UpdateElectrodes = 113, //q
    SetSimulation = 77, //M
    SetPacemakerDetection = 80, //P
    SetPulseTriggerDelay = 84, //T
    RequestIdentification = 73 //I
}

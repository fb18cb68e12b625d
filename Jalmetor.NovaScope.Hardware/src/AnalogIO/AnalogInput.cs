/*
 * Handles one analog input channel. Raw ADC samples are scaled into user units and forwarded, and
 * the last raw sample is kept for direct reads. A sample frequency is turned into a decimation
 * factor, which is queued as settings messages for the device. A device reply is later passed to
 * CheckSettings, which compares its decimation byte with the local one and logs the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Hardware.ExpansionBoard;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.AnalogIO;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware.AnalogIO;

internal class AnalogInput(ESignalIdentifier signalIdentifier, int signalNumber)
    : AnalogSignal(signalIdentifier, signalNumber, AnalogInBitMask), IAnalogInput
{
    /// <summary>
    /// Top bit OR'd into the signal number in every channel byte sent to the device; also passed to
    /// the base class.
    /// </summary>
    private const int AnalogInBitMask = 0x80;
    /// <summary>
    /// Null until the first sample arrives; both read methods then return 0.
    /// </summary>
    private Point? lastRawData;
    /// <summary>
    /// Divider of a base rate of 1000; 0 stands for a frequency of 0.
    /// </summary>
    private int decimation = 1;

    string IAnalogInput.ShortName
    {
        get => base.ShortName;
        set => base.ShortName = value;
    }

    string IAnalogInput.Units
    {
        get => base.Units;
        set => base.Units = value;
    }

    ESignalType IHwSignal.SignalType => base.SignalType;
    EBloodPressureLevel IHwSignal.BloodPressureType => base.BloodPressureType;
    string IHwSignal.Name => base.Name;
    string IHwSignal.Units => base.Units;
    double IHwSignal.MinValue => base.MinValue;
    double IHwSignal.MaxValue => base.MaxValue;
    int IHwSignal.Resolution => base.Resolution;
    string IHwSignal.ShortName => base.ShortName;
    int IHwSignal.SampleRate => base.SampleRate;

    public int SampleFrequency
    {
        get
        {
            if (decimation == 0)
            {
                return 0;
            }

            // Integer division both ways loses precision: setting 300 stores 1000/300 = 3, so this
            // then reports 333.
            return 1000 / decimation;
        }

        set
        {
            // Frequencies 1 to 3 give a decimation above 255, which makes Convert.ToByte below
            // throw OverflowException.
            decimation = value == 0
                             ? 0
                             : 1000 / value;
            Collection<byte> contents =
            [
                Convert.ToByte(SignalNumber | AnalogInBitMask),
                Convert.ToByte(decimation)
            ];

            var messageToSend = new Message(ESignalSourceIdentifier.AnalogIO, (byte)EHwCommand.SendAnalogInSettings, contents);
            // Each add takes the list's lock, serializing it with any other code that locks the
            // same shared list.
            lock (MessagesToBeSentToDevice) MessagesToBeSentToDevice.Add(messageToSend);

            List<byte> queryContents =
            [
                Convert.ToByte(SignalNumber | AnalogInBitMask)
            ];

            // A second message with the same command code but only the channel byte follows the
            // settings message.
            var queryMessage = new Message(ESignalSourceIdentifier.AnalogIO, (byte)EHwCommand.SendAnalogInSettings, new Collection<byte>(queryContents));
            lock (MessagesToBeSentToDevice) MessagesToBeSentToDevice.Add(queryMessage);
        }
    }

    public override void PushUnscaledSignalData(
        double absoluteTime, int yValue)
    {
        lastRawData = new Point(absoluteTime, yValue);
        // The raw value passes three stages, calibration to bits, signal scaling to volts and user
        // scaling to units, and keeps the original timestamp.
        var ypBits = CalibrationScaling.AdcToBits(yValue);
        var ypVolts = SignalScaling.BitsToValue(ypBits);
        var ypUnits = UserScaling.VoltsToUnits(ypVolts);
        PushScaledSignalData(absoluteTime, ypUnits);
    }

    public double ReadCurrentRawValue()
    {
        var rawValue = 0.0;

        if (lastRawData != null)
        {
            rawValue = lastRawData.Value.Y;
        }

        return rawValue;
    }

    public double ReadCurrentCalibratedValue()
    {
        var calibratedValue = 0.0;

        if (lastRawData != null)
        {
            calibratedValue = CalibrationScaling.BitsToValue(lastRawData.Value.Y);
        }

        return calibratedValue;
    }

    /// <summary>
    /// Expects the device's decimation at index 1 of the payload; a difference only produces a log
    /// entry, and nothing is resent.
    /// </summary>
    internal void CheckSettings(Collection<byte> messageData)
    {
        byte pcDecimation = Convert.ToByte(decimation);

        if (messageData[1] != pcDecimation)
        {
            Logger.Info(CultureInfo.InvariantCulture, "AnalogInput[{0}]: setup mismatch! (PC: {1} != uC: {2})", SignalNumber, pcDecimation, messageData[1]);
        }
        else
        {
            Logger.Info(CultureInfo.InvariantCulture, "AnalogInput[{0}]: setup OK!", SignalNumber);
        }
    }
}

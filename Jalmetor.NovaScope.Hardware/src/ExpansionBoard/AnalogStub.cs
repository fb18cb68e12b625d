/*
 * Simulates a connected analog link that returns one ECG and one NIBPM sample message each time
 * ReceiveMessages is called. The constructor fills a table with a sine wave, and each call reads
 * the next entry from it, wrapping back to the start when the table ends. Both messages share the
 * same 24-bit time stamp. The ECG message carries two values and the NIBPM message one, each the
 * same table entry with a different fixed offset. Connecting only sets a flag, and the send
 * methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Hardware.ExpansionBoard;

internal class AnalogStub : ICommunicator
{
    public AnalogStub()
    {
        IsConnected = false;
        // The table holds 8000 entries of a 200 Hz wave sampled at 8000 Hz, so it spans exactly
        // 200 periods of 40 entries and wraps without a jump. For example, i = 10 gives
        // sin(2π·10·200/8000) = sin(π/2) = 1, and the cast stores 20.
        for (int i = 0; i < buffer.Length; i++)
        {
            buffer[i] = (short)(Amp * Math.Sin(2 * Math.PI * i * Freq / Fs));
        }
    }

    #region ICommunicator Members

    public bool IsReceivingValidMsgs => true;

    public bool InError => false;

    public bool IsConnected { get; private set; }

    public void InitConnectStateMachine(int intervalMsParam)
    {
        //  no implementation for stub
    }

    public void DoConnectStateMachine()
    {
        IsConnected = true;
    }

    public void Disconnect()
    {
        IsConnected = false;
    }

    public void BufferMessage(Message message)
    {
        //  no implementation for stub
    }

    public void WriteBuffer(Message heartBeat)
    {
        //  no implementation for stub
    }

    /// <summary>
    /// Index of the next table entry to send; it advances once per ReceiveMessages call, not with
    /// elapsed time.
    /// </summary>
    private int sinusIndex;
    private const int Fs = 8000;
    private const double Freq = 200;
    private const double Amp = 20;
    private readonly short[] buffer = new short[Fs];

    public Queue<Message> ReceiveMessages()
    {
        // DateTime ticks are 100 ns, so dividing by 1000 gives units of 0.1 ms; only the low 24
        // bits are sent, so the stamp wraps about every 1677.7 s.
        long hcuTimestamp = (long)(SettingsManager.Instance
            .GetSettingOnly<RegionalSettings>("RegionalSettings")
            .CurrentTimeZoneNow.Ticks / 1000d);
        Queue<Message> result = new ();
        // The receiver sees one sample per call, so the apparent signal frequency depends on how
        // often the caller polls.
        int sample = buffer[sinusIndex];
        sinusIndex += 1;
        if (sinusIndex >= buffer.Length)
        {
            sinusIndex = 0;
        }

        // Negative values go out as 16-bit two's complement: a sample of -20 minus 15 is -35, sent
        // as 0xFF then 0xDD.
        result.Enqueue(
            new Message(
                ESignalSourceIdentifier.Ecg,
                (byte)EHwCommand.ReceiveSampleData,
                new Collection<byte>
                {
                    // MSB
                    (byte)((hcuTimestamp & 16711680) >> (2 * 8)),
                    // MidB
                    (byte)((hcuTimestamp & 65280) >> (1 * 8)),
                    // LSB
                    (byte)(hcuTimestamp & 255),
                    0, // signal mask MSB
                    (byte)EWaveArrayIndex.Ecg,
                    // MSB
                    (byte)(((sample - 15) & 65280) >> (1 * 8)),
                    // LSB
                    (byte)((sample - 15) & 255),
                    // MSB
                    (byte)(((sample + 30) & 65280) >> (1 * 8)),
                    // LSB
                    (byte)((sample + 30) & 255)
                }
            )
        );
        result.Enqueue(
            new Message(
                ESignalSourceIdentifier.NIBPM,
                (byte)EHwCommand.ReceiveSampleData,
                new Collection<byte>
                {
                    // MSB
                    // MidB
                    // LSB
                    (byte)((hcuTimestamp & 16711680) >> (2 * 8)),
                    (byte)((hcuTimestamp & 65280) >> (1 * 8)),
                    (byte)(hcuTimestamp & 255),
                    0, // signal mask MSB
                    (byte)EWaveArrayIndex.PressureWave,
                    (byte)(((sample + 20) & 65280) >> (1 * 8)),
                    (byte)((sample + 20) & 255)
                }
            )
        );

        return result;
    }

    public void ResetErrors()
    {
    }
    #endregion

    /// <summary>
    /// Signal mask (LSB) of a sample message: ECG leads I and II, or the finger pressure.
    /// </summary>
    private enum EWaveArrayIndex : byte
    {
        /// <summary>
        /// One bit set, matching the single pressure value in the NIBPM message.
        /// </summary>
        PressureWave = 0x01,
        /// <summary>
        /// Two bits set, matching the two ECG values (sample - 15 and sample + 30).
        /// </summary>
        Ecg = 0x03
    }
}

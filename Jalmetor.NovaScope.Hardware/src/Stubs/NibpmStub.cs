// Stand-in for the finger-pressure (NIBPM) module driver. The module's protocol is not in this
// source, so this driver talks to no device: it reports a connected and zeroed height correction
// unit, runs no Physiocal, and while the device is started on the expansion board stand-in (useStub)
// it feeds its signals with a finger pressure wave of 60 beats per minute between 80 and 120 mmHg
// and the beat values of that wave.

using System.Collections.ObjectModel;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.Nibpm;
using Jalmetor.NovaScope.Hardware.NIBPM;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.NIBPM;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware.Stubs;

internal sealed class NibpmStub : Nibpm
{
    /// <summary>
    /// 200 Hz, the rate of the finger waveforms, in absolute time units of 0.1 ms.
    /// </summary>
    private const double SamplePeriod = 50;

    /// <summary>
    /// One beat a second, in absolute time units.
    /// </summary>
    private const double BeatPeriod = 10000;

    private const double Systolic = 120;
    private const double Diastolic = 80;

    private readonly List<IHwStreamSignals> dataStreamsFromHw = [];
    private readonly HwSignal finAp;
    private readonly HwSignal pleth;
    private readonly HwSignal finApLvl;
    private readonly HwSignal[] beatSignals;

    private double nextSampleTime = double.NaN;
    private long lastBeat = -1;
    private int beats;

    public NibpmStub(bool useStub) : base(useStub)
    {
        // Registered in the order of their ids (0x40 to 0x4A).
        foreach (ESignalIdentifier id in new[]
        {
            ESignalIdentifier.FinAP, ESignalIdentifier.SysFinAP, ESignalIdentifier.DiaFinAP, ESignalIdentifier.MapFinAP,
            ESignalIdentifier.HrAP, ESignalIdentifier.IbiAP, ESignalIdentifier.Height, ESignalIdentifier.Pleth,
            ESignalIdentifier.PhysiocalStatus, ESignalIdentifier.BeatArtifact, ESignalIdentifier.FinAPLvl
        })
        {
            ReceivingHwSignals.Add(new HwSignal(id));
        }

        finAp = ReceivingHwSignals[0];
        pleth = ReceivingHwSignals[7];
        finApLvl = ReceivingHwSignals[10];
        beatSignals = [.. ReceivingHwSignals.Skip(1).Take(6), ReceivingHwSignals[8], ReceivingHwSignals[9]];

        HwDataSignals waveform = new("Waveform");
        waveform.AddSignal(finAp);
        waveform.AddSignal(pleth);
        waveform.AddSignal(finApLvl);
        HwDataSignals beatToBeat = new("Beat-to-Beat");
        foreach (HwSignal signal in beatSignals)
        {
            beatToBeat.AddSignal(signal);
        }

        dataStreamsFromHw.Add(waveform);
        dataStreamsFromHw.Add(beatToBeat);
    }

    public override event EventHandler<EventArgs<bool>> OnlineChanged;

    public override event EventHandler<CuffSwitchEventArgs> CuffSwitched;

    public override bool IsOnline => true;

    public override bool PhysiocalEnabled { get; set; }

    public override bool PhysiocalActive => false;

    /// <summary>
    /// No Physiocal is ever due.
    /// </summary>
    public override int BeatsToNextPhysiocal => int.MaxValue;

    public override int BeatsSincePreviousPhysiocal => beats;

    public override ReadOnlyCollection<double> Markers => new(Array.Empty<double>());

    public override bool IsCuffSwitchingEnabled { get; set; }

    public override ECuffUsage CuffUsage { get; set; } = ECuffUsage.Cuff1;

    public override long TimeTillCuffRetryMilliseconds => 0;

    public override bool HcuZeroed => true;

    public override bool HcuValidForMeasurement => true;

    public override bool HcuZeroFailed => false;

    public override bool HcuConnected => true;

    public override NibpmHcuStatus HcuStatus => NibpmHcuStatus.Zeroed;

    public override bool IsNanoCoreDriver => false;

    public override ReadOnlyCollection<IHwStreamSignals> DataStreamsFromHw => new(dataStreamsFromHw);

    public override ReadOnlyCollection<IHwStreamSignals> DataStreamsToHw => new(Array.Empty<IHwStreamSignals>());

    public override void ZeroHcu()
    {
    }

    public override void ResetCuffSwitching()
    {
    }

    public override bool StartingUp()
    {
        CommunicationStatus = EHwCommunicationStatus.Ok;
        return true;
    }

    public override void StartDevice() => Mode = NibpmDeviceMode.Measure;

    public override void StopDevice() => Mode = NibpmDeviceMode.Idle;

    public override bool ShuttingDown()
    {
        Mode = NibpmDeviceMode.Idle;
        return true;
    }

    public override bool Run()
    {
        if (HwTimeConverter == null)
        {
            Logger.Error("NibpmStub.Run: HwTimeConverter was null");
            return false;
        }

        double now = HwTimeConverter.CurrentAbsoluteTime();
        // Only with the board stand-in: samples of a real board are not mixed with the wave.
        if (UseStub && Mode == NibpmDeviceMode.Measure)
        {
            // The first cycle, or one after more than a beat without a cycle, starts at now.
            if (double.IsNaN(nextSampleTime) || now - nextSampleTime > BeatPeriod)
            {
                nextSampleTime = now;
            }

            for (; nextSampleTime <= now; nextSampleTime += SamplePeriod)
            {
                PushSample(nextSampleTime);
            }
        }
        else
        {
            nextSampleTime = double.NaN;
        }

        if (StatusList.LastStatus is not NIBPMStatus status || status.CommunicationStatus != CommunicationStatus || status.Mode != Mode)
        {
            // A negative usage is a fixed cuff; with cuff switching no cuff is chosen.
            ECuff cuff = (int)CuffUsage < 0 ? (ECuff)CuffUsage : ECuff.Unknown;
            StatusList.PushStatusData(new NIBPMStatus(this, now, false, 0, 0, CommunicationStatus, Mode,
                new PhysiocalStatus(0, 0, 0, BeatsToNextPhysiocal, beats),
                new CuffStatus(CuffUsage, cuff, cuff, 0, 0), HcuStatus));
        }

        return true;
    }

    private void PushSample(double time)
    {
        long beat = (long)(time / BeatPeriod);
        if (beat != lastBeat)
        {
            lastBeat = beat;
            beats++;

            // Systolic, diastolic, mean, heart rate, inter-beat interval, height, Physiocal status
            // and artifact of the beat; the wave below has its mean half way.
            double[] values = [Systolic, Diastolic, (Systolic + Diastolic) / 2, 60, 1000, 0, 0, 0];
            for (int i = 0; i < beatSignals.Length; i++)
            {
                beatSignals[i].PushScaledSignalData(time, values[i]);
            }
        }

        double phase = (time % BeatPeriod) / BeatPeriod;
        double pressure = Diastolic + (Systolic - Diastolic) * Math.Pow(Math.Sin(Math.PI * phase), 2);
        finAp.PushScaledSignalData(time, pressure);
        finApLvl.PushScaledSignalData(time, pressure);
        pleth.PushScaledSignalData(time, pressure - Diastolic);
    }
}
